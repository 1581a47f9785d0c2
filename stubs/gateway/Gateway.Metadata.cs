// Stand-in for the kiosk's back-end server: VenueMetadata, the venue's settings lists. The section
// comes in ?metadata= (a comma list when reading), an item's key is its long ItemId within the
// section. Section 3 (SMS approval) posts {MetadataItemId, MetadataItemName, MetadataItemOrder,
// PluginObject} as an upsert; those are stored as ItemId, ItemName, ItemOrder and ItemValue.
using System;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace RenvoVelGateway
{
    public partial class Gateway
    {
        const string MetadataSet = "VenueMetadata";

        [Area]
        void MetadataArea()
        {
            Map("GET", MetadataSet, Scope.Venue, c =>
            {
                var sections = (c.Q("metadata") ?? "").Split(',').Select(s => s.Trim()).Where(s => s.Length > 0).ToList();
                var rows = c.Venue.Rows(MetadataSet).Where(r => sections.Count == 0 || sections.Contains((string)r["MetadataId"]));
                return Collection(c, c.Venue, MetadataSet, rows);
            });

            Map("POST", MetadataSet, Scope.Venue, c =>
            {
                var item = MetadataBody(c);
                long? itemId = (long?)item["ItemId"];
                var stored = itemId > 0 ? MetadataItem(c.Venue, Section(c), itemId.Value) : null;
                if (stored != null)
                {
                    return Read(c.Venue, MetadataSet, Update(c.Venue, MetadataSet, stored, item, c));
                }
                return Created(Read(c.Venue, MetadataSet, InsertMetadata(c.Venue, Section(c), item, c)));
            });

            const string key = MetadataSet + @"\((?<key>[^)]*)\)";
            Map("GET", key, Scope.Venue, c => Shape(c, c.Venue, MetadataSet, Read(c.Venue, MetadataSet, StoredMetadata(c))));
            Map("PUT", key, Scope.Venue, c => Read(c.Venue, MetadataSet, Update(c.Venue, MetadataSet, StoredMetadata(c), MetadataBody(c), c)));
            Map("DELETE", key, Scope.Venue, c =>
            {
                Remove(c.Venue, MetadataSet, StoredMetadata(c), c);
                return NoContent();
            });
        }

        static string Section(Call c)
        {
            string section = c.Q("metadata");
            return string.IsNullOrWhiteSpace(section) ? throw Error(400, "The metadata section (?metadata=) is missing.") : section.Trim();
        }

        static JObject MetadataItem(VenueData venue, string section, long itemId) =>
            venue.Rows(MetadataSet).FirstOrDefault(r => (string)r["MetadataId"] == section && (long?)r["ItemId"] == itemId);

        JObject StoredMetadata(Call c)
        {
            if (!long.TryParse(c["key"], out long itemId))
            {
                throw Error(400, "The metadata item key '" + c["key"] + "' is not a number.");
            }
            return MetadataItem(c.Venue, Section(c), itemId) ?? throw Error(404, "Metadata item " + itemId + " of section " + Section(c) + " not found.");
        }

        /// <summary>The posted item, with the section-3 field names mapped onto the stored ones.</summary>
        static JObject MetadataBody(Call c)
        {
            var body = (JObject)c.Json.DeepClone();
            foreach (var pair in new[] { ("MetadataItemId", "ItemId"), ("MetadataItemName", "ItemName"), ("MetadataItemOrder", "ItemOrder"), ("PluginObject", "ItemValue") })
            {
                if (body.Property(pair.Item1) != null)
                {
                    body[pair.Item2] = body[pair.Item1];
                    body.Remove(pair.Item1);
                }
            }
            body.Remove("MetadataId");
            return body;
        }

        /// <summary>Adds an item to a section; an ItemId that is missing, not positive or taken gets the next free one.</summary>
        JObject InsertMetadata(VenueData venue, string section, JObject item, Call c)
        {
            var row = (JObject)item.DeepClone();
            long? itemId = (long?)row["ItemId"];
            if (!(itemId > 0) || MetadataItem(venue, section, itemId.Value) != null)
            {
                itemId = venue.Rows(MetadataSet).Where(r => (string)r["MetadataId"] == section).Select(r => (long?)r["ItemId"] ?? 0).DefaultIfEmpty(0).Max() + 1;
            }
            row["MetadataId"] = section;
            row["ItemId"] = itemId;
            return Insert(venue, MetadataSet, row, c);
        }
    }
}
