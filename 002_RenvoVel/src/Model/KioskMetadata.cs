using System.Collections.Generic;
using System.Linq;
using RenvoVel.Helpers;

namespace RenvoVel.Model
{
    /// <summary>
    /// The venue's metadata sections, with the lists the kiosk reads built from them.
    /// </summary>
    internal class KioskMetadata
    {
        private List<MetadataDTO> _metadataList;

        /// <summary>
        /// Null is accepted here; the setter turns it into an empty list.
        /// </summary>
        public KioskMetadata(List<MetadataDTO> metadataList)
        {
            MetadataList = metadataList;
        }

        /// <summary>
        /// Setting the sections rebuilds every list below.
        /// </summary>
        public List<MetadataDTO> MetadataList
        {
            get { return _metadataList; }
            set
            {
                // An empty list in place of null lets Section query it without a null check, and
                // every list below then comes out empty.
                _metadataList = value ?? new List<MetadataDTO>();
                // Each property is reassigned, so a reference taken before this set keeps pointing
                // at the old list.
                EmployeeRoles = BaseList(MetadataSections.EmployeeRoles);
                Occasions = BaseList(MetadataSections.OccasionTypes);
                MemberStatuses = BaseList(MetadataSections.MemberStatuses);
                PatronStatuses = BaseList(MetadataSections.PatronStatuses);
                Genders = BaseList(MetadataSections.GenderTypes);
                PartyActivities = BaseList(MetadataSections.PartyActivities);
                PartyStages = BaseList(MetadataSections.PartyStages);
                Flags = BaseList(MetadataSections.Flags);
                NotesTemplates = BaseList(MetadataSections.NotesTemplates);
                EmailTemplates = BaseList(MetadataSections.EmailTemplates);
                // A missing section, or one whose items are null, gives an empty list, never null.
                PartyStatuses = Section(MetadataSections.PartyStatuses)?.ToPartyStatusDTO() ?? new List<PartyStatusDTO>();
                Notifications = Section(MetadataSections.NotificationTemplates)?.ToNotificationDTO() ?? new List<NotificationDTO>();
            }
        }

        /// <summary>
        /// Comma list of the sections requested from the server: every section the kiosk knows.
        /// </summary>
        public string MetadataIds
        {
            get
            {
                // Every public field of MetadataSections must be a static string, or
                // GetValue(null) or the cast throws. Two fields holding "a" and "b" give "a,b".
                return string.Join(",", typeof(MetadataSections).GetFields().Select(x => (string)x.GetValue(null)));
            }
        }

        public List<MetadataBaseDTO> EmployeeRoles { get; private set; }
        public List<MetadataBaseDTO> Occasions { get; private set; }
        public List<MetadataBaseDTO> MemberStatuses { get; private set; }
        public List<MetadataBaseDTO> PatronStatuses { get; private set; }
        public List<MetadataBaseDTO> Genders { get; private set; }
        public List<MetadataBaseDTO> PartyActivities { get; private set; }
        public List<MetadataBaseDTO> PartyStages { get; private set; }
        public List<MetadataBaseDTO> Flags { get; private set; }
        public List<MetadataBaseDTO> NotesTemplates { get; private set; }
        public List<MetadataBaseDTO> EmailTemplates { get; private set; }
        public List<PartyStatusDTO> PartyStatuses { get; private set; }
        public List<NotificationDTO> Notifications { get; private set; }

        private MetadataDTO Section(string metadataId)
        {
            // The first section with this id and non-null items wins; later duplicates are
            // ignored, but a leading duplicate with null items is skipped.
            return _metadataList.FirstOrDefault(x => x.MetadataId == metadataId && x.MetadataItems != null);
        }

        private List<MetadataBaseDTO> BaseList(string metadataId)
        {
            return Section(metadataId)?.ToBaseMetadataDTO() ?? new List<MetadataBaseDTO>();
        }
    }
}
