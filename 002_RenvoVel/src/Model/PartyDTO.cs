/*
 * A bindable party model: each setter stores its value and raises change notifications, including
 * for display properties derived from it such as ApprovalImg, MinimumSpendingStr and WithNotes.
 * The object-valued properties copy their Id, and for employees their Name, into the scalar fields
 * that ToServerModel sends. ToServerModel snapshots the editable fields as JSON and returns only
 * the top-level properties that differ from an original party, with Patrons and Tables narrowed to
 * their changed entries. IsValid reports the first failing business rule as a numeric Type.
 * In-place edits to Tables, Patrons or PartyAttributes raise nothing for the derived strings, so
 * RaiseProperties must be called after them.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using RenvoVel.Helpers;
using System;

namespace RenvoVel.Model
{
    public class PartyDTO: BaseDTO
    {
        /// <summary>
        /// The collections start empty rather than null, because ToServerModel enumerates Patrons,
        /// Tables and PartyAttributes without null checks; they must also stay non-null whenever it
        /// is called.
        /// </summary>
        public PartyDTO()
        {
            Tables = new List<PartyTableDTO>();
            Patrons = new ObservableCollection<PartyPatronDTO>();
            PartyAttributes = new List<PartyAttributeDTO>();
        }

        public Guid Id { get; set; }
        public Guid? VenueId { get; set; }
        public Guid? EventId { get; set; }

        private DateTimeOffset? _arrivedDateTime;
        public DateTimeOffset? ArrivedDateTime
        {
            get { return _arrivedDateTime; }
            set
            {
                _arrivedDateTime = value;
                RaisePropertyChanged(() => ArrivedDateTime);
            }
        }

        private DateTimeOffset? _seatDateTime;
        public DateTimeOffset? SeatDateTime
        {
            get { return _seatDateTime; }
            set
            {
                _seatDateTime = value;
                RaisePropertyChanged(() => SeatDateTime);
            }
        }

        private DateTimeOffset? _leaveDateTime;
        public DateTimeOffset? LeaveDateTime
        {
            get { return _leaveDateTime; }
            set
            {
                _leaveDateTime = value;
                RaisePropertyChanged(()=> LeaveDateTime);
            }
        }
        public Guid? ModifiedById { get; set; }
        public DateTimeOffset? ModifiedDateTime { get; set; }
        public DateTimeOffset? StageModifiedDateTime { get; set; }
        private DateTimeOffset? _invitedDateTime;
        public DateTimeOffset? InvitedDateTime
        {
            get { return _invitedDateTime; }
            set
            {
                _invitedDateTime = value;
                RaisePropertyChanged(() => InvitedDateTime);
            }
        }
        public int? InviteTypeId { get; set; }
        private int? _approvedStatusId;
        /// <summary>
        /// ApprovalImg reads this value as a bit mask, so it is re-raised with it.
        /// </summary>
        public int? ApprovedStatusId
        {
            get { return _approvedStatusId; }
            set
            {
                _approvedStatusId = value;
                RaisePropertyChanged(() => ApprovedStatusId);
                RaisePropertyChanged(() => ApprovalImg);
            }
        }
        public string Ticket { get; set; }

        public string _title;
        public string Title
        {
            get { return _title; }
            set
            {
                _title = value;
                RaisePropertyChanged(() => Title);
            }
        }
        public int? InvitationStatusId { get; set; }
        public int? PartyStatusId { get; set; }
        public int? PartyStageId { get; set; }
        public int? OccasionId { get; set; }

        private int? _size;
        public int? Size
        {
            get { return _size; }
            set
            {
                _size = value;
                RaisePropertyChanged(() => Size);
            }
        }

        private double? _minimumSpending;
        /// <summary>
        /// MinimumSpendingStr is derived from this value, so it is re-raised here as well.
        /// </summary>
        public double? MinimumSpending
        {
            get { return _minimumSpending; }
            set
            {
                _minimumSpending = value;
                RaisePropertyChanged(() => MinimumSpending);
                RaisePropertyChanged(() => MinimumSpendingStr);
            }
        }

        public double? MinimumPatronSpending { get; set; }

        private int? _minimumBottles;
        public int? MinimumBottles
        {
            get { return _minimumBottles; }
            set
            {
                _minimumBottles = value;
                RaisePropertyChanged(() => MinimumBottles);
            }
        }

        private string _notes;
        /// <summary>
        /// WithNotes depends on Notes, so both notify together.
        /// </summary>
        public string Notes
        {
            get { return _notes; }
            set
            {
                _notes = value;
                RaisePropertyChanged(() => Notes);
                RaisePropertyChanged(() => WithNotes);
            }
        }
        private DateTimeOffset? _expectedDateTime;
        public DateTimeOffset? ExpectedDateTime
        {
            get { return _expectedDateTime; }
            set
            {
                _expectedDateTime = value;
                RaisePropertyChanged(() => ExpectedDateTime);
            }
        }
        private DateTimeOffset? _expectedDurationDateTime;
        public DateTimeOffset? ExpectedDurationDateTime
        {
            get { return _expectedDurationDateTime; }
            set
            {
                _expectedDurationDateTime = value;
                RaisePropertyChanged(() => ExpectedDurationDateTime);
            }
        }
        public Guid? ReferredById { get; set; }
        public string _referredByName;
        public string ReferredByName
        {
            get { return _referredByName; }
            set
            {
                _referredByName = value;
                RaisePropertyChanged(() => ReferredByName);
            }
        }
        public Guid? BookedById { get; set; }
        public string _bookedByName;
        public string BookedByName
        {
            get { return _bookedByName; }
            set
            {
                _bookedByName = value;
                RaisePropertyChanged(() => BookedByName);
            }
        }
        public bool? IsPromoterParty { get; set; }
        public bool? IsComplimentary { get; set; }
        private bool? _isLockedTables;
        public bool? IsLockedTables
        {
            get { return _isLockedTables; }
            set
            {
                _isLockedTables = value;
                RaisePropertyChanged(() => IsLockedTables);
            }
        }
        public int? Flag { get; set; }
        public int? Count { get; set; }
        public int? MaleCount { get; set; }
        public int? FemaleCount { get; set; }
        public string PartyGrade { get; set; }
        public bool? IsReservation { get; set; }
        public bool? IsGuest { get; set; }

        public Guid? TableServerId { get; set; }
        public string TableServerName { get; set; }
        private double? _spending;
        public double? Spending
        {
            get { return _spending; }
            set
            {
                _spending = value;
                RaisePropertyChanged(() => Spending);
            }
        }
        public Guid? OrderId { get; set; }

        public List<PartyTableDTO> Tables { get; set; }

        private ObservableCollection<PartyPatronDTO> _patrons;

        public ObservableCollection<PartyPatronDTO> Patrons
        {
            get { return _patrons; }
            set
            {
                _patrons = value;
                RaisePropertyChanged(() => Patrons);
            }
        }
        public List<PartyAttributeDTO> PartyAttributes { get; set; }
        public bool? IsNew { get; set; }

        public bool? _isSelected;

        public bool? IsSelected
        {
            get { return _isSelected; }
            set
            {
                // An unchanged value returns early, so repeated selection sets raise no
                // notification.
                if (_isSelected == value)
                    return;
                _isSelected = value;
                RaisePropertyChanged(() => IsSelected);
            }
        }

        private PatronDTO _contactPatron;
        public PatronDTO ContactPatron
        {
            get { return _contactPatron; }
            // ContactPatronId is the value sent to the server, so it is kept in step with the
            // object. Setting ContactPatronId directly does not update ContactPatron.
            set
            {
                _contactPatron = value;
                RaisePropertyChanged(() => ContactPatron);
                if (_contactPatron == null)
                    ContactPatronId = null;
                else
                    ContactPatronId = _contactPatron.Id;
            }
        }
        public Guid? ContactPatronId { get; set; }

        /// <summary>
        /// Null when Tables is null, otherwise true if any table is not deleted; IsDeleted left
        /// null counts as not deleted. IsValid tests HasTables == false, so a null Tables list
        /// never triggers its no-table rules.
        /// </summary>
        public bool? HasTables => Tables?.Any(x => x.IsDeleted != true);

        public string TablesStr
        {
            get
            {
                if (Tables == null)
                    return null;
                // Only non-deleted table names, sorted alphabetically and comma-joined. For
                // example, tables "B", "A" and a deleted "C" give "A, B". The empty setters here
                // and below let two-way bindings write without effect.
                return string.Join(", ", Tables.Where(x => x.IsDeleted != true).Select(x => x.Name).OrderBy(x => x));
            }
            set { }
        }
        public string PatronsStr
        {
            get
            {
                // Unlike TablesStr, patron names keep the collection's order and are not sorted.
                return Patrons == null ? null : string.Join(", ", Patrons.Where(x => x.IsDeleted != true).Select(x => x.Name));
            }
            set { }
        }
        public string TablesAreaStr
        {
            get
            {
                // Null when there is no live table. Otherwise the area of the first live table is
                // taken; if every live table shares its TableAreaId, that area's name is shown.
                // Tables split across areas, or a first table with no area, fall back to the
                // "Dict_General" resource. For example, two tables in area X give X's name, but
                // one in X and one in Y give the general text.
                if (Tables == null || !Tables.Where(x => x.IsDeleted != true).Any())
                    return null;
                var area = Tables.Where(x => x.IsDeleted != true).Select(x => x.TableArea).FirstOrDefault();
                if (area != null)
                {
                    // if all tables are in one area - display the area name
                    if (Tables.Where(x => x.IsDeleted != true).All(x => x.TableAreaId == area.Id))
                        return area.Name;
                }
                return ResourcesHelper.Get("Dict_General");
            }
            set { }
        }

        public bool? WithNotes => !string.IsNullOrEmpty(Notes);

        public bool? IsWarningNoTable
        {
            get
            {
                if (Tables == null)
                    return null;
                // Null when Tables is null. True only for Approved or Invited parties whose tables
                // are all deleted or absent. This value is refreshed through RaiseProperties, not
                // by status changes.
                return (PartyStatusId == (int) EPartyStatus.Approved || PartyStatusId == (int) EPartyStatus.Invited) && !Tables.Any(x => x.IsDeleted != true);
            }
        }

        private PartyStatusDTO _partyStatus;
        public PartyStatusDTO PartyStatus
        {
            get { return _partyStatus; }
            set
            {
                _partyStatus = value;
                RaisePropertyChanged(() => PartyStatus);
                // PartyStatusId is mirrored here and ApprovalImg is re-raised because ApprovalImg
                // checks the status against Reserved. Assigning PartyStatusId directly raises
                // neither.
                if (_partyStatus == null)
                    PartyStatusId = null;
                else
                    PartyStatusId = _partyStatus.Id;
                RaisePropertyChanged(() => ApprovalImg);
            }
        }

        private MetadataBaseDTO _partyFlag;
        public MetadataBaseDTO PartyFlag
        {
            get { return _partyFlag; }
            set
            {
                _partyFlag = value;
                RaisePropertyChanged(() => PartyFlag);
                // Flag, OccasionId and PartyStageId take the metadata Id cast to int?, and become
                // null when the object is cleared.
                if (_partyFlag == null)
                    Flag = null;
                else
                    Flag = (int?)_partyFlag.Id;
            }
        }
        private MetadataBaseDTO _occasion;
        public MetadataBaseDTO Occasion
        {
            get { return _occasion; }
            set
            {
                _occasion = value;
                RaisePropertyChanged(() => Occasion);
                if (_occasion == null)
                    OccasionId = null;
                else
                    OccasionId = (int?)_occasion.Id;
            }
        }
        private MetadataBaseDTO _partyStage;
        public MetadataBaseDTO PartyStage
        {
            get { return _partyStage; }
            set
            {
                _partyStage = value;
                RaisePropertyChanged(() => PartyStage);
                if (_partyStage == null)
                    PartyStageId = null;
                else
                    PartyStageId = (int?)_partyStage.Id;
            }
        }
        private EmployeeDTO _referredBy;
        public EmployeeDTO ReferredBy
        {
            get { return _referredBy; }
            set
            {
                _referredBy = value;
                RaisePropertyChanged(() => ReferredBy);
                // Both the id and the display name are mirrored, so ReferredByName follows the
                // selected employee. BookedBy does the same below.
                if (_referredBy == null)
                {
                    ReferredById = null;
                    ReferredByName = null;
                }
                else
                {
                    ReferredById = _referredBy.Id;
                    ReferredByName = _referredBy.Name;
                }
            }
        }
        private EmployeeDTO _bookedBy;
        public EmployeeDTO BookedBy
        {
            get { return _bookedBy; }
            set
            {
                _bookedBy = value;
                RaisePropertyChanged(() => BookedBy);
                if (_bookedBy == null)
                {
                    BookedById = null;
                    BookedByName = null;
                }
                else
                {
                    BookedById = _bookedBy.Id;
                    BookedByName = _bookedBy.Name;
                }
            }
        }
        private EmployeeDTO _tableServer;
        public EmployeeDTO TableServer
        {
            get { return _tableServer; }
            set
            {
                _tableServer = value;
                RaisePropertyChanged(() => TableServer);
                // Only TableServerId is mirrored; TableServerName is not touched by this setter.
                if (_tableServer == null)
                {
                    TableServerId = null;
                }
                else
                {
                    TableServerId = _tableServer.Id;
                }
            }
        }
        public EmployeeDTO ModifiedBy { get; set; }


        private bool? _noMinimum;
        public bool? NoMinimum
        {
            get { return _noMinimum; }
            set
            {
                // An unchanged value returns early, so the sentinel below is not re-applied.
                // Turning the flag on stores -1 in MinimumSpending; turning it off from true
                // clears MinimumSpending to null. MinimumSpending is updated before _noMinimum
                // changes. For example, false→true sends MinimumSpending = -1 through
                // ToServerModel, since NoMinimum itself is not in that snapshot.
                if (_noMinimum == value)
                    return;
                if (_noMinimum == true)
                {
                    MinimumSpending = null;
                }
                else if (value == true)
                {
                    MinimumSpending = -1;
                }
                _noMinimum = value;
                RaisePropertyChanged(() => NoMinimum);
                RaisePropertyChanged(() => MinimumSpendingStr);
            }
        }

        public string MinimumSpendingStr
        {
            get
            {
                // "NM" takes precedence over the -1 stored by NoMinimum. Otherwise the default
                // double formatting applies, so 500 gives "500". Null means no minimum has been
                // entered.
                if (NoMinimum == true)
                    return "NM";
                if (MinimumSpending != null)
                    return MinimumSpending.ToString();
                return null;
            }
        }

        public string ApprovalImg
        {
            get
            {
                // Reserved parties never show an approval image. The rejection bits are then
                // tested in a fixed priority: bar, hostess, mobile or web services, then manager.
                // The first match wins, so a value with both the hostess and manager bits set
                // returns "2". A null ApprovedStatusId makes every test false and returns null.
                if (PartyStatusId == PartyStatuses.Reserved)
                    return null;
                if ((ApprovedStatusId & (int)EApprovedState.BarRejected) > 0)
                    return "1";
                if ((ApprovedStatusId & (int)EApprovedState.HostessRejected) > 0)
                    return "2";
                if ((ApprovedStatusId & (int) EApprovedState.MobileRejected) > 0 || (ApprovedStatusId & (int) EApprovedState.WebServicesRejected) > 0)
                    return "3";
                if ((ApprovedStatusId & (int)EApprovedState.ManagerRejected) > 0)
                    return "4";
                return null;
            }
        }

        private bool? _isLate;
        public bool? IsLate
        {
            get { return _isLate; }
            set
            {
                _isLate = value;
                RaisePropertyChanged(() => IsLate);
            }
        }

        private string _arrivedCounter;
        public string ArrivedCounter
        {
            get { return _arrivedCounter; }
            set
            {
                _arrivedCounter = value;
                RaisePropertyChanged(() => ArrivedCounter);
            }
        }

        private bool? _isLocalParty;
        public bool? IsLocalParty
        {
            get { return _isLocalParty; }
            set
            {
                _isLocalParty = value;
                RaisePropertyChanged(() => IsLocalParty);
            }
        }


        /// <summary>
        /// Only the fields listed in this anonymous object can ever appear in the result. Others,
        /// such as ArrivedDateTime, LeaveDateTime, InvitedDateTime and MinimumPatronSpending, are
        /// never sent. Deleted patrons and tables stay in the snapshot with status -1, so removals
        /// travel as status changes. A table with no status defaults to 1, and PartyAttributes are
        /// sent as a list of ids under VenueAttributes.
        /// </summary>
        internal JObject ToServerModel(PartyDTO orgParty = null)
        {
            var current = JObject.FromObject(new
            {
                Title,
                PartyStatusId,
                Size,
                MinimumSpending,
                Notes,
                ExpectedDateTime,
                ExpectedDurationDateTime,
                ReferredById,
                Count,
                Flag,
                IsReservation,
                TableServerId,
                Spending,
                IsLockedTables,
                OccasionId,
                PartyStageId,
                MinimumBottles,
                ContactPatronId,
                BookedById,
                SeatDateTime,
                OrderId,
                Patrons = JArray.FromObject(Patrons.Select(x => new
                {
                    PatronId = x.PatronId,
                    PartyPatronStatusId = x.IsDeleted == true ? -1 : x.PartyPatronStatusId,
                    Name = x.Name
                })),
                Tables = JArray.FromObject(Tables.Select(x => new
                {
                    TableId = x.TableId,
                    PartyTableStatusId = x.IsDeleted == true ? -1 : (x.PartyTableStatusId ?? 1)
                })),
                VenueAttributes = JArray.FromObject(PartyAttributes.Select(x => x.Id))
            });

            // Without an original, a blank PartyDTO serves as the baseline. Fields still at their
            // default then compare equal and are left out, while every set field counts as
            // changed.
            var original = new JObject(JObject.FromObject(orgParty ?? new PartyDTO(), jsonSerializer));

            // The serialized original carries PartyAttributes, so a VenueAttributes id list is
            // added to match the key and shape used in the current snapshot. This requires
            // PartyAttributes to serialize as an array.
            original.Add("VenueAttributes",JArray.FromObject(((JArray)original["PartyAttributes"]).Select(x => x["Id"])));
            if (original["Patrons"].HasValues)
            {
                // Deleted patrons are dropped from the original, while the current snapshot keeps
                // them with status -1. A patron removed since the original therefore shows up as a
                // difference. Empty arrays have no values and are left as they are.
                original["Patrons"] = JArray.FromObject(((JArray)original["Patrons"]).Where(x => (bool?)x["IsDeleted"] != true).Select(x => new
                {
                    PatronId = x["PatronId"],
                    PartyPatronStatusId = (bool?)x["IsDeleted"] == true ? (JToken)(-1) : x["PartyPatronStatusId"],
                    Name = x["Name"]
                }));
            }
            if (original["Tables"].HasValues)
            {
                // Tables are normalized the same way, with a missing status defaulting to 1 just
                // as in the current snapshot. An unset status on both sides therefore compares
                // equal.
                original["Tables"] = JArray.FromObject(((JArray)original["Tables"]).Where(x => (bool?)x["IsDeleted"] != true).Select(x => new
                {
                    TableId = x["TableId"],
                    PartyTableStatusId = (bool?)x["IsDeleted"] == true ? (JToken)(-1) : (x["PartyTableStatusId"] ?? (JToken)1)
                }));
            }


            var ret = new JObject();
            var isPatron = false;
            var isTable = false;
            // Only properties of the current snapshot are walked, so a key found only in the
            // original is ignored. Each current key/value pair that JObjectComparer finds no equal
            // for in the original is copied into the result. The two flags record whether either
            // collection differed as a whole.
            foreach (var p in current.Except(original, EqualityHelper.JObjectComparer.Instance))
            {
                ret.Add(p.Key, p.Value);
                isPatron |= p.Key == "Patrons";
                isTable |= p.Key == "Tables";
            }
            if (isPatron)
            {
                // When the patron list differs, the whole array is replaced by only the current
                // entries that PartyPatronEqualityComparer finds no match for in the original. For
                // example, if the original has patron A and the current list has A and B, with A
                // unchanged, only B is sent. Both sides are round-tripped through PartyPatronDTO
                // so the comparer can work on typed objects.
                var changedPatrons = current["Patrons"].ToObject<List<PartyPatronDTO>>().Except(original["Patrons"].ToObject<List<PartyPatronDTO>>(), EqualityHelper.PartyPatronEqualityComparer.Instance);
                ret["Patrons"] = JArray.FromObject(changedPatrons.Select(x => new { x.PatronId, x.PartyPatronStatusId, x.Name }));
            }

            if (isTable)
            {
                // Tables are narrowed the same way with PartyTableEqualityComparer, sending only
                // TableId and status for entries without a match.
                var changedTables = current["Tables"].ToObject<List<PartyTableDTO>>().Except(original["Tables"].ToObject<List<PartyTableDTO>>(), EqualityHelper.PartyTableEqualityComparer.Instance);
                ret["Tables"] = JArray.FromObject(changedTables.Select(x => new {x.TableId, x.PartyTableStatusId}));
            }
            // The result holds only changed keys and is an empty object when nothing differs.
            return ret;
        }

        /// <summary>
        /// Refreshes the derived display properties after Tables, Patrons or PartyAttributes have
        /// been edited in place, since those edits raise no change notifications themselves.
        /// </summary>
        internal void RaiseProperties()
        {
            RaisePropertyChanged(() => PatronsStr);
            RaisePropertyChanged(() => TablesStr);
            RaisePropertyChanged(() => TablesAreaStr);
            RaisePropertyChanged(() => PartyAttributes);
            RaisePropertyChanged(() => IsWarningNoTable);
        }

        internal dynamic IsValid(bool skipWithoutTable = false)
        {
            // Returns a dynamic object with IsValid and Type. The checks run in priority order and
            // only the first failure is reported: 3 for no title, 4 for a non-reservation walk-in
            // with no live tables, and 2 for a reservation without tables unless Parked or
            // Rejected. Type 2 is also used for an arrived party without tables, and 1 for a
            // reservation lacking a contact phone and a referrer. For example, a titled
            // reservation with no tables and no contact yields 2, not 1. skipWithoutTable
            // suppresses only the two Type 2 checks.
            dynamic ret = new System.Dynamic.ExpandoObject();
            ret.IsValid = true;
            ret.Type = 0;
            if (string.IsNullOrEmpty(Title))
            {
                // no title
                ret.Type = 3;
            }
            else if (IsReservation != true && Title == ResourcesHelper.Get("Dict_Walkin") && HasTables == false)
            {
                // walkin without tables
                ret.Type = 4;
            }
            else if (!skipWithoutTable && IsReservation == true && (PartyStatusId != (int)EPartyStatus.Parked && PartyStatusId != (int)EPartyStatus.Rejected) && HasTables == false)
            {
                // reservation without tables
                ret.Type = 2;
            }
            else if (!skipWithoutTable && PartyStatusId == (int)EPartyStatus.Arrived && HasTables == false)
            {
                // arrived without tables
                ret.Type = 2;
            }
            else if (IsReservation == true && (ContactPatron == null || string.IsNullOrWhiteSpace(ContactPatron.PhoneNumber)) && ReferredBy == null)
            {
                // needs phone number
                ret.Type = 1;
            }
            // Valid exactly when no check changed Type from 0.
            ret.IsValid = ret.Type == 0;
            return ret;
        }
    }
}
