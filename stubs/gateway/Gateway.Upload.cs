// Stand-in for the kiosk's back-end server: api/upload, the venue's blob store (KioskModel
// GetImageFromStorage, GetFileFromStorage, GetLayoutImage, GetPatronImage, PostFileToStorage).
// Blobs are named "<container>/<file>". GET ?blobname=..&image=true&encode=base64 answers a JSON
// string of base64 (JSON null when there is no such blob; width/height are not applied, the stored
// image is returned whole), GET ?blobname=.. the raw bytes; POST takes multipart/form-data whose
// part names are the blob names.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Newtonsoft.Json.Linq;

namespace RenvoVelGateway
{
    public partial class Gateway
    {
        readonly Dictionary<Guid, Dictionary<string, byte[]>> blobs = new Dictionary<Guid, Dictionary<string, byte[]>>();

        /// <summary>The blobs of a venue by name.</summary>
        internal Dictionary<string, byte[]> Blobs(VenueData venue)
        {
            if (!blobs.TryGetValue(venue.VenueId, out var store))
            {
                blobs[venue.VenueId] = store = new Dictionary<string, byte[]>(StringComparer.Ordinal);
            }
            return store;
        }

        [Area]
        void UploadArea()
        {
            Map("GET", "api/upload", Scope.Venue, c =>
            {
                string name = c.Q("blobname");
                if (string.IsNullOrWhiteSpace(name))
                {
                    throw Error(400, "The blobname is missing.");
                }
                Blobs(c.Venue).TryGetValue(name, out var data);
                if (c.Q("encode") == "base64")
                {
                    return data == null ? JValue.CreateNull() : new JValue(Convert.ToBase64String(data));
                }
                return data ?? throw Error(404, "The blob '" + name + "' does not exist.");
            });

            Map("POST", "api/upload", Scope.Venue, c =>
            {
                var boundary = Regex.Match(c.Request.ContentType ?? "", @"boundary=""?(?<b>[^"";]+)""?");
                if (!boundary.Success)
                {
                    throw Error(415, "The upload must be multipart/form-data.");
                }
                // Latin-1 maps each byte to one char, so the parts can be cut as text and turned back into the same bytes.
                var latin1 = Encoding.GetEncoding(28591);
                var stored = new JArray();
                foreach (var part in latin1.GetString(c.RawBody).Split(new[] { "--" + boundary.Groups["b"].Value }, StringSplitOptions.None))
                {
                    int headerEnd = part.IndexOf("\r\n\r\n", StringComparison.Ordinal);
                    var name = Regex.Match(headerEnd < 0 ? "" : part.Substring(0, headerEnd), @"\bname=""?(?<n>[^"";\r\n]+)""?");
                    if (!name.Success || !part.EndsWith("\r\n"))
                    {
                        continue;
                    }
                    string blob = name.Groups["n"].Value;
                    if (!Regex.IsMatch(blob, @"^[^/]+/.+$"))
                    {
                        throw Error(400, "The part name '" + blob + "' is not <container>/<file>.");
                    }
                    Blobs(c.Venue)[blob] = latin1.GetBytes(part.Substring(headerEnd + 4, part.Length - headerEnd - 6));
                    stored.Add(blob);
                }
                return stored.Count > 0 ? stored : throw Error(400, "The upload holds no file.");
            });
        }
    }
}
