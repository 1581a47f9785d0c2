/*
 * Helpers for a kiosk model: they convert times to the venue's time zone, format venue dates, fill
 * message templates and round times to slot boundaries. They also build cached picker lists as
 * JSON arrays and prepare local files. Time zone and culture both come from venue metadata through
 * GetMetadataValue. ToVenueOffset feeds ToStringVenueDateTime, which ToParsePartyMessage calls
 * once for each date placeholder. The lists are built on first access and kept in backing fields.
 * The file helpers create the app folder, then load local data, then keep a "BCK" copy of each
 * data file.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using RenvoVel.Helpers;
using RenvoVel.ViewModel;
using System.Xml.Serialization;
using System.Net;
using System.Globalization;
using System.Windows.Controls;
using System.Windows.Threading;

namespace RenvoVel.Model
{
    partial class KioskModel : IDisposable
    {
        /// <summary>
        /// Returns null when no metadata section matches the id or the section has no item with
        /// that id. Duplicates resolve to the first match.
        /// </summary>
        internal string GetMetadataValue(string metadataId, long metadataItemId)
        {
            string metadataValue = null;
            MetadataDTO metadata = Data.Metadata.MetadataList.FirstOrDefault(x => x.MetadataId == metadataId);
            if (metadata!=null)
                metadataValue=metadata.MetadataItems.Where(x => x.ItemId == metadataItemId).Select(x => x.ItemValue).FirstOrDefault();

            return metadataValue;
        }


        internal DateTimeOffset? ToVenueOffset(DateTimeOffset? dateTime, bool ignoreOffset = false)
        {
            if (!dateTime.HasValue)
                return null;

            // The time zone id is read from venue metadata, and its UTC offset is taken at the
            // given instant, so daylight saving at that moment applies.
            TimeSpan venueUtc = TimeZoneInfo.FindSystemTimeZoneById(GetMetadataValue(MetadataSections.VenueSettings, MetadataItemsId.TimeZone)).GetUtcOffset((DateTimeOffset)dateTime);

            // Converting keeps the instant and changes the clock, so 10:00+00:00 with a venue
            // offset of +02:00 becomes 12:00+02:00. With ignoreOffset the clock is kept and only
            // the offset is replaced, giving 10:00+02:00.
            return
                ignoreOffset ?
                new DateTimeOffset(dateTime.Value.DateTime, venueUtc)
                :
                dateTime.Value.ToOffset(venueUtc);
        }

        internal DateTimeOffset? ToVenueOffset(DateTime? dateTime)
        {
            if (!dateTime.HasValue)
                return null;

            // A Utc-kind DateTime becomes offset +00:00; local or unspecified kinds take the
            // machine's local offset. The wall-clock time is then kept and relabelled with the
            // venue offset.
            return ToVenueOffset(new DateTimeOffset((DateTime)dateTime), ignoreOffset: true);
        }
        internal DateTimeOffset? ToVenueOffset(string dateTimeoffsetStr)
        {
            if (dateTimeoffsetStr == null)
                return null;

            DateTimeOffset parsedDT;
            // Unparseable text gives null, as null input does, instead of throwing.
            if (DateTimeOffset.TryParse(dateTimeoffsetStr, out parsedDT))
                return ToVenueOffset(parsedDT, ignoreOffset: false);
            else
                return null;
        }

        internal string ToStringVenueDateTime(DateTimeOffset? dateTime, string dateFormat, string culture)
        {
            // dateFormat is a resource key, not a format string. The actual pattern is looked up
            // through ResourcesHelper.
            string format = ResourcesHelper.Get(dateFormat);
            if (culture == null)
                culture = GetMetadataValue(MetadataSections.VenueSettings, MetadataItemsId.Culture);

            CultureInfo cultureInfo = new System.Globalization.CultureInfo(culture);
            // dateTime must have a value, because .Value on the null result throws
            // InvalidOperationException.
            return ToVenueOffset(dateTime, ignoreOffset: false).Value.ToString(format, cultureInfo);
        }

        internal string ToParsePartyMessage(string text, string culture, DateTimeOffset? expectedDateTime, DateTimeOffset? expectedDurationDateTime, string name, int? size, string area, string phoneNumber)
        {
            if (culture == null)
                culture = GetMetadataValue(MetadataSections.VenueSettings, MetadataItemsId.Culture);

            // Every entry is computed before any replacement, so both expectedDateTime and
            // expectedDurationDateTime must have values even if the text lacks those placeholders.
            // %DATEENG% always formats with en-US. A null name, phone number or area removes its
            // placeholder, because string.Replace treats a null new value as empty.
            var replacements = new Dictionary<string, string>()
            {
                { "%NEWLINE%", Environment.NewLine },
                { "%VENUENAME%", Data.System.SelectedVenue.VenueName },
                { "%DATETIME%", ToStringVenueDateTime(expectedDateTime, "Dict_Date_DateTime1", culture) },
                { "%DATE%", ToStringVenueDateTime(expectedDateTime, "Dict_Date_DateTime2", culture) },
                { "%DATEENG%", ToStringVenueDateTime(expectedDateTime, "Dict_Date_DateTime1", "en-US") },
                { "%TIME%", ToStringVenueDateTime(expectedDateTime, "Dict_Date_Hour", culture) },
                { "%NAME%", name },
                { "%SIZE%", size.HasValue ? size.ToString() : "%SIZE%" },
                { "%ENDTIME%", ToStringVenueDateTime(expectedDurationDateTime, "Dict_Date_Hour", culture) },
                { "%PHONENUMBER%", phoneNumber },
                { "%AREA%", area }
            };

            foreach (var replacement in replacements)
                text = text.Replace(replacement.Key, replacement.Value);

            // Replace json confilicting characters
            text = text.Replace("\"", "''");

            return text;
        }

        /// <summary>
        /// Rounds down to the interval within the hour and drops the seconds. Example with interval
        /// 15 and 10:37:42: Floor(37/15)=2, 2*15=30, giving 10:30:00.
        /// </summary>
        internal DateTimeOffset ToNearest(DateTimeOffset dateTime, bool toVenueOffset = true, int interval = 15)
        {
            if (toVenueOffset)
                dateTime = ToVenueOffset(dateTime, ignoreOffset: false).Value;

            // convert minutes to its fraction, get value and convert it back to minutes
            double intervalFraction = TimeSpan.FromMinutes(interval).Minutes;
            double minutes = Math.Floor(dateTime.Minute / intervalFraction) * intervalFraction % 60;
            // Interval 0 truncates to the start of the hour, so 10:37 becomes 10:00.
            if (interval == 0)
                minutes = 0;
            // Interval 60 rounds up to the next hour, because adding 60 minutes to 10:00 gives
            // 11:00.
            if (interval == 60)
                minutes = 60;

            return dateTime
                        .AddMinutes(dateTime.Minute * -1)
                        .AddSeconds(dateTime.Second * -1)
                        .AddMinutes(minutes);
        }

        internal DateTimeOffset Now()
        {
            DateTimeOffset now = DateTimeOffset.Now;
            // Rebuilt from its components so the fractional second is dropped while the local
            // offset is kept.
            return new DateTimeOffset(now.Year, now.Month, now.Day, now.Hour, now.Minute, now.Second, now.Offset);
        }

        internal DateTimeOffset Today(int? addDays = null)
        {
            DateTimeOffset now = DateTimeOffset.Now;
            // Gives midnight of the local date, moved by addDays. Negative values go back, so -1
            // is yesterday's midnight.
            DateTimeOffset midnight = now.Subtract(now.TimeOfDay).AddDays(addDays ?? 0);
            return midnight;
        }

        internal string EncodeUrl(string url)
        {
            return WebUtility.UrlEncode(url);
        }

        /// <summary>
        /// A null argument gives an empty array. Otherwise the string form of the dynamic object's
        /// value member must be a JSON array text, or JArray.Parse throws.
        /// </summary>
        private static JArray ToJArray(dynamic rc)
        {
            if (rc == null)
                return new JArray();

            string jstring = rc.value.ToString();
            return JArray.Parse(jstring);
        }

        public JArray Languages
        {
            get
            {
                if (_languages == null)
                {
                    // Each entry pairs a culture-style code (value) with a display name (text).
                    _languages = new JArray() {
                        JObject.FromObject(new { value = "en-us", text = "English" }),
                        JObject.FromObject(new { value = "he-il", text = "עברית" })
                    };
                }
                return _languages;
            }
        }

        public JArray TableShapes
        {
            get
            {
                if (_tableShapes == null)
                {
                    // Each geometry uses WPF path markup. Three are closed rectangles (60x60,
                    // 30x60 and 60x30 units). The second is a large arc that ends one unit from
                    // its start, drawing a nearly full ellipse.
                    _tableShapes = new JArray() {
                        JObject.FromObject(new { value = ShapesConstants.Shape1, text = ResourcesHelper.Get("Dict_Shapes_1"), geometry = "M 0,0 L 60,0 L 60,60 L 0,60 Z"}),
                        JObject.FromObject(new { value = ShapesConstants.Shape2, text = ResourcesHelper.Get("Dict_Shapes_2"), geometry = "M 0,0 A 180,180 180 1 1 1,1 Z" }),
                        JObject.FromObject(new { value = ShapesConstants.Shape3, text = ResourcesHelper.Get("Dict_Shapes_3"), geometry = "M 0,0 L 30,0 L 30,60 L 0,60 Z" }),
                        JObject.FromObject(new { value = ShapesConstants.Shape4, text = ResourcesHelper.Get("Dict_Shapes_4"), geometry = "M 0,0 L 60,0 L 60,30 L 0,30 Z" }),
                    };
                }
                return _tableShapes;
            }
        }

        public JArray TableShapeSizes
        {
            get
            {
                if (_tableShapeSizes == null)
                {
                    // Display texts are read from resources once, on first access, and then kept
                    // for the life of the instance.
                    _tableShapeSizes = new JArray() {
                        JObject.FromObject(new { value = ShapesConstants.ShapeSizes1, text = ResourcesHelper.Get("Dict_ShapeSizes_1")}),
                        JObject.FromObject(new { value = ShapesConstants.ShapeSizes2, text = ResourcesHelper.Get("Dict_ShapeSizes_2")}),
                        JObject.FromObject(new { value = ShapesConstants.ShapeSizes3, text = ResourcesHelper.Get("Dict_ShapeSizes_3")}),
                        JObject.FromObject(new { value = ShapesConstants.ShapeSizes4, text = ResourcesHelper.Get("Dict_ShapeSizes_4")}),
                        JObject.FromObject(new { value = ShapesConstants.ShapeSizes5, text = ResourcesHelper.Get("Dict_ShapeSizes_5")}),
                    };
                }
                return _tableShapeSizes;
            }
        }

        public JArray HoursList
        {
            get
            {
                if (_hourList == null)
                {
                    _hourList = new JArray();

                    var i = 0;
                    // Quarter-hour steps give 96 entries, where Id is the index (0 → 00:00, 1 →
                    // 00:15, … 95 → 23:45).
                    for (double f = 0d; f < 24d; f += 0.25d)
                    {
                        // The colon must be escaped in a custom TimeSpan format. Because 0.25 is
                        // exact in binary, f reaches 24 exactly and the loop stops after 96
                        // entries.
                        _hourList.Add(JObject.FromObject(new { Id = i++, Hour = TimeSpan.FromHours(f).ToString(@"hh\:mm") }));
                    }
                }

                return _hourList;
            }
        }

        public JArray DataCenters
        {
            get
            {
                if (_dataCenters == null)
                {
                    _dataCenters = JArray.Parse("[ \"West Europe b\", \"West Europe\", \"US\", \"Dev000\" ]");
                }
                return _dataCenters;
            }
        }

        public JArray Cultures
        {
            get
            {
                if (_cultures == null)
                {
                    _cultures = JArray.Parse("[ \"he-il\" , \"en-us\" ]");
                }
                return _cultures;
            }
        }

        public JArray TimeZones
        {
            get
            {
                if (_timeZones == null)
                {
                    // These are Windows time zone ids of the kind ToVenueOffset passes to
                    // TimeZoneInfo.FindSystemTimeZoneById.
                    _timeZones = JArray.Parse("[ \"Israel Standard Time\" , \"Eastern Standard Time\" , \"Pacific Standard Time\" ]");
                }
                return _timeZones;
            }
        }

        public JArray Days
        {
            get
            {
                if (_days == null)
                {
                    // Values are powers of two, so several days can be combined as bit flags; for
                    // example, 1|4 = 5 selects the first and third entries.
                    _days = new JArray() {
                        JObject.FromObject(new { value = 1, text = ResourcesHelper.Get("Dict_Day_1") }),
                        JObject.FromObject(new { value = 2, text = ResourcesHelper.Get("Dict_Day_2") }),
                        JObject.FromObject(new { value = 4, text = ResourcesHelper.Get("Dict_Day_3") }),
                        JObject.FromObject(new { value = 8, text = ResourcesHelper.Get("Dict_Day_4") }),
                        JObject.FromObject(new { value = 16, text = ResourcesHelper.Get("Dict_Day_5") }),
                        JObject.FromObject(new { value = 32, text = ResourcesHelper.Get("Dict_Day_6") }),
                        JObject.FromObject(new { value = 64, text = ResourcesHelper.Get("Dict_Day_7") })
                    };
                }
                return _days;
            }
        }

        public JArray MessageGroups
        {
            get
            {
                if (_messageGroups == null)
                {
                    // These values are distinct powers of two as well, so groups can be OR-ed
                    // together.
                    _messageGroups = new JArray() {
                        JObject.FromObject(new { value = 128, text = ResourcesHelper.Get("Dict_WaitingGrp") }),
                        JObject.FromObject(new { value = 2, text = ResourcesHelper.Get("Dict_ReservationGrp") }),
                        JObject.FromObject(new { value = 256, text = ResourcesHelper.Get("Dict_ArrivedGrp") })
                    };
                }
                return _messageGroups;
            }
        }

        public JArray YesNoList
        {
            get
            {
                if (_yesNoList == null)
                {
                    _yesNoList = new JArray() {
                        JObject.FromObject(new { value = 1, text = ResourcesHelper.Get("Dict_Yes"), isYes=true }),
                        JObject.FromObject(new { value = 2, text = ResourcesHelper.Get("Dict_No"), isYes=false })
                    };
                }
                return _yesNoList;
            }
        }

        private string VenueFolder
        {
            get
            {
                if (_venueFolder == null)
                {
                    // Data.VenueGuid must have a value. The 16 GUID bytes are read as four 32-bit
                    // words, which are XORed into one number.
                    byte[] codeData = Data.VenueGuid.Value.ToByteArray();
                    // The result is upper-case hex without padding, at most eight characters, and
                    // is computed once per instance.
                    _venueFolder = (BitConverter.ToUInt32(codeData, 0) ^
                                 BitConverter.ToUInt32(codeData, 4) ^
                                 BitConverter.ToUInt32(codeData, 8) ^
                                 BitConverter.ToUInt32(codeData, 12)).ToString("X");
                }
                return _venueFolder;
            }
        }

        private void InitFileSystem()
        {
            // The folder is created before LoadLocalData runs, so loading and later writes have a
            // directory to use.
            if (!Directory.Exists(AppFolder))
                Directory.CreateDirectory(AppFolder);

            LoadLocalData<SystemModel>();
            Logger.GetDirectoryFiles();
        }

        /// <summary>
        /// A readable file is copied over its backup. If the file cannot be loaded (null result),
        /// the copy runs the other way and the backup replaces it. For example, "name.top" maps to
        /// "nameBCK.top".
        /// </summary>
        private void BackupFiles<T>() where T : new()
        {
            try
            {
                // CHECK BACKUP FOR CORRUPTION
                string filename = GetFileType<T>();
                var data = LoadFromFile<List<T>>(filename, false);
                string from = filename;
                string to = filename;

                if (data == null)
                {
                    // Every ".top" in the name is replaced. The log line is written only when a
                    // backup actually exists to restore from.
                    from = from.Replace(".top", "BCK.top");
                    if (File.Exists(from))
                        Logger.WriteMessage("Unable to read " + filename + ". Loading backup");
                }
                else
                    to = to.Replace(".top", "BCK.top");

                CopyFile(from, to);
            }
            catch (Exception ex)
            {
                // Failures are logged and swallowed, so a bad backup never stops the caller.
                Logger.WriteMessage("BackupFiles() ", ex);
            }
        }

        private void CopySettingsToVenueFolder()
        {
            // An existing file at the GetPath location is never overwritten, which also keeps
            // File.Copy from failing on an existing target.
            if (File.Exists(GetPath(FileTypes.Settings)))
                return;

            string file = Path.Combine(AppFolder, FileTypes.Settings);
            // The settings file in AppFolder is the source; if it is absent, nothing is copied.
            if (File.Exists(file))
            {
                File.Copy(file, GetPath(FileTypes.Settings));
            }
        }
    }
}
