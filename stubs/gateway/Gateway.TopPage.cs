// Stand-in for the kiosk's back-end server: api/TopPage, the venue's top page (KioskModel.TopPageFile,
// TopPageImage, TopPageBlobs). A venue has at most one page file: {Name, Content: [lines], Images}.
// PageFile {Action: create (with Name) | write (with Content) | read | delete}; PageImage
// {Action: add | delete, File, StorageFileName}: "add" puts the blob filesystem/<StorageFileName>,
// uploaded before through api/upload, on the page under the name File. "read" answers
// {Name, Content, Url, Images: [File names]}, and Url + File downloads an image without a token.
// A create the server refuses answers a Web API error {"Message": ...}, which the kiosk reads.
using System;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace RenvoVelGateway
{
    public partial class Gateway
    {
        const string TopPageSet = "TopPageFiles";

        [Area]
        void TopPageArea()
        {
            Map("POST", "api/TopPage/PageFile", Scope.Venue, c =>
            {
                var body = c.Json;
                var page = c.Venue.Rows(TopPageSet).FirstOrDefault();
                string action = (string)body["Action"];
                if (action == "create")
                {
                    string name = ((string)body["Name"])?.Trim();
                    if (string.IsNullOrEmpty(name) || page != null)
                    {
                        throw new Failure(page != null ? 409 : 400, new JObject(new JProperty("Message",
                            page != null ? "The file '" + page["Name"] + "' already exists." : "The file name is missing.")));
                    }
                    string stamp = Stamp();
                    c.Venue.Rows(TopPageSet).Add(new JObject(new JProperty("Name", name), new JProperty("Content", new JArray()), new JProperty("Images", new JArray()),
                        new JProperty("CreatedDateTime", stamp), new JProperty("ModifiedDateTime", stamp)));
                    return new JValue("ok");
                }
                if (page == null)
                {
                    throw Error(404, "The venue has no top page file.");
                }
                switch (action)
                {
                    case "read":
                        var read = (JObject)page.DeepClone();
                        read["Url"] = c.BaseUrl + "v/" + c.Venue.VenueId + "/api/TopPage/Blob/";
                        read["Images"] = new JArray(page["Images"].Select(i => i["File"]));
                        return read;
                    case "write":
                        page["Content"] = body["Content"] as JArray ?? throw Error(400, "The Content lines are missing.");
                        page["ModifiedDateTime"] = Stamp();
                        return new JObject(new JProperty("Status", "ok"));
                    case "delete":
                        foreach (var image in page["Images"])
                        {
                            Blobs(c.Venue).Remove(StorageContainer + "/" + image["StorageFileName"]);
                        }
                        c.Venue.Rows(TopPageSet).Remove(page);
                        return new JObject(new JProperty("Status", "ok"));
                    default:
                        throw Error(400, "Unknown page file action '" + action + "'.");
                }
            });

            Map("POST", "api/TopPage/PageImage", Scope.Venue, c =>
            {
                var body = c.Json;
                var page = c.Venue.Rows(TopPageSet).FirstOrDefault() ?? throw Error(404, "The venue has no top page file.");
                string file = ((string)body["File"])?.Trim();
                if (string.IsNullOrEmpty(file))
                {
                    throw Error(400, "The image File is missing.");
                }
                var images = (JArray)page["Images"];
                var existing = images.FirstOrDefault(i => (string)i["File"] == file);
                switch ((string)body["Action"])
                {
                    case "add":
                        string storage = StorageContainer + "/" + body["StorageFileName"];
                        if (!Blobs(c.Venue).ContainsKey(storage))
                        {
                            throw Error(404, "The stored file '" + storage + "' does not exist.");
                        }
                        existing?.Remove();
                        images.Add(new JObject(new JProperty("File", file), new JProperty("StorageFileName", (string)body["StorageFileName"])));
                        break;
                    case "delete":
                        if (existing == null)
                        {
                            throw Error(404, "The page has no image '" + file + "'.");
                        }
                        Blobs(c.Venue).Remove(StorageContainer + "/" + existing["StorageFileName"]);
                        existing.Remove();
                        break;
                    default:
                        throw Error(400, "Unknown page image action '" + body["Action"] + "'.");
                }
                page["ModifiedDateTime"] = Stamp();
                return new JObject(new JProperty("Status", "ok"));
            });

            // The download address "read" hands out; KioskServer.DownloadAsync sends no token.
            Map("GET", "api/TopPage/Blob/(?<file>.+)", Scope.Venue, c =>
            {
                var image = c.Venue.Rows(TopPageSet).SelectMany(p => p["Images"]).FirstOrDefault(i => (string)i["File"] == c["file"]);
                return image != null && Blobs(c.Venue).TryGetValue(StorageContainer + "/" + image["StorageFileName"], out var data)
                    ? data : throw Error(404, "The page has no image '" + c["file"] + "'.");
            }, anonymous: true);
        }

        /// <summary>The container the kiosk uploads top-page images to (StorageContainers.FileSystem).</summary>
        const string StorageContainer = "filesystem";
    }
}
