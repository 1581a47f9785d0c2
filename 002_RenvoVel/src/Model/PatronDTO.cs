/*
 * Holds a patron's profile for editing and for sending to the server. Name, phone, comments, the
 * lookup properties and IsLocalPatron raise change notifications. Promoter, GenderDTO,
 * PatronStatus and MemberStatus each write their selected item's Id into the matching scalar
 * field, so a bound picker keeps the serialized id current. ToServerModel then builds a JSON
 * object holding only the editable fields whose values differ from an original copy, giving a
 * partial update.
 */
namespace RenvoVel.Model {
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows;
    using RenvoVel.Helpers;
    using Newtonsoft.Json.Linq;

    public class PatronDTO : BaseDTO {
        private EmployeeDTO _promoter;
        private string _name;
        private string _phoneNumber;
        private string _comments;
        private MetadataBaseDTO _genderDTO;
        private MetadataBaseDTO _patronStatus;
        private MetadataBaseDTO _memberStatus;
        /// <summary>
        /// Backing field for IsLocalPatron; writing it directly skips the change notification.
        /// </summary>
        public bool? _isLocalPatron;

        /// <summary>
        /// Both lists start empty rather than null, so callers can add notes and history entries
        /// without a null check.
        /// </summary>
        public PatronDTO() {
            PatronNotes = new List<PatronNoteDTO>();
            AccountHistory = new List<PatronAccountHistoryDTO>();
        }
        public Guid Id { get; set; }

        public Guid? VenueId { get; set; }

        public string JalsanorId { get; set; }

        public int? Counter { get; set; }

        public Guid? ModifiedBy { get; set; }

        public string Picture { get; set; }

        public bool? IsDeleted { get; set; }

        public bool? IsNew { get; set; }

        public DateTimeOffset? CreatedDateTime { get; set; }

        public DateTimeOffset? ModifiedDateTime { get; set; }

        public DateTimeOffset? LastEnteredDateTime { get; set; }

        public int? Visits { get; set; }

        public double? Spending { get; set; }

        public string Name { get { return _name; } set { _name = value; RaisePropertyChanged("Name"); } }

        public string NickName { get; set; }

        public string Address { get; set; }

        public string City { get; set; }

        public string State { get; set; }

        public string ZipCode { get; set; }

        public DateTimeOffset? DateOfBirth { get; set; }

        public DateTimeOffset? ExpirationDateTime { get; set; }

        public int? Gender { get; set; }

        public int? PatronStatusId { get; set; }

        public int? MemberStatusId { get; set; }

        public int? Rank { get; set; }

        public double? Credit { get; set; }

        public string PhoneNumber { get { return _phoneNumber; } set { _phoneNumber = value; RaisePropertyChanged("PhoneNumber"); } }

        public string Email { get; set; }

        public string Facebook { get; set; }

        public string GooglePlus { get; set; }

        public string LinkedIn { get; set; }

        public string Twitter { get; set; }

        public string Instagram { get; set; }

        public Guid? PromoterId { get; set; }

        public string Comments { get { return _comments; } set { _comments = value; RaisePropertyChanged("Comments"); } }

        public int? SourceId { get; set; }

        public string DriverLicense { get; set; }

        public string Height { get; set; }

        public string Weight { get; set; }

        public string HairColor { get; set; }

        public string EyeColor { get; set; }

        public List<PatronNoteDTO> PatronNotes { get; set; }

        public List<PatronAccountHistoryDTO> AccountHistory { get; set; }

        public PatronSummaryDTO Summary { get; set; }

        /// <summary>
        /// Assigning a promoter raises its notification and sets PromoterId to the promoter's Id,
        /// or null when cleared; assigning PromoterId directly does not update this property.
        /// </summary>
        public EmployeeDTO Promoter {
            get => _promoter;
            set {
                _promoter = value;
                RaisePropertyChanged("Promoter");
                if(_promoter == null) {
                    PromoterId = null;
                } else {
                    PromoterId = _promoter.Id;
                }
            }
        }

        /// <summary>
        /// Sets Gender from the item's Id cast to int?, or null when cleared; the two status
        /// properties below follow the same pattern for their id fields.
        /// </summary>
        public MetadataBaseDTO GenderDTO {
            get => _genderDTO;
            set {
                _genderDTO = value;
                RaisePropertyChanged("GenderDTO");
                if(_genderDTO == null) {
                    Gender = null;
                } else {
                    Gender = (int?)_genderDTO.Id;
                }
            }
        }

        public MetadataBaseDTO PatronStatus {
            get => _patronStatus;
            set {
                _patronStatus = value;
                RaisePropertyChanged("PatronStatus");
                if(_patronStatus == null) {
                    PatronStatusId = null;
                } else {
                    PatronStatusId = (int?)_patronStatus.Id;
                }
            }
        }

        public MetadataBaseDTO MemberStatus {
            get => _memberStatus;
            set {
                _memberStatus = value;
                RaisePropertyChanged("MemberStatus");
                if(_memberStatus == null) {
                    MemberStatusId = null;
                } else {
                    MemberStatusId = (int?)_memberStatus.Id;
                }
            }
        }

        public bool? IsLocalPatron { get => _isLocalPatron; set { _isLocalPatron = value; RaisePropertyChanged("IsLocalPatron"); } }

        /// <summary>
        /// Serializes the editable fields and the original patron, then keeps only the current
        /// pairs that EqualityHelper.JObjectComparer does not match against a pair of the original.
        /// For example, if only PhoneNumber differs from orgPatron, the result holds just the
        /// PhoneNumber key. With no original, the baseline is a freshly constructed PatronDTO.
        /// </summary>
        internal JObject ToServerModel(PatronDTO orgPatron = null) {
            // This anonymous object fixes which fields can ever be sent and their JSON key names;
            // a field missing here is never part of the update, whatever changed.
            var fields = new {
                Name,
                PhoneNumber,
                Gender,
                Email,
                PromoterId,
                DateOfBirth,
                Rank,
                MemberStatusId,
                Comments,
                Facebook,
                GooglePlus,
                Twitter,
                Instagram,
                Address,
                City,
                State,
                ZipCode
            };
            var current = JObject.FromObject(fields);
            // The original is serialized from the whole PatronDTO, so it has more keys than
            // current, but only keys present in current can reach the result.
            var original = JObject.FromObject(orgPatron ?? new PatronDTO(), jsonSerializer);

            var result = new JObject();
            // Except works on key/value pairs, so a key is kept when its value differs from the
            // original's value under that key.
            foreach(var pair in current.Except(original, EqualityHelper.JObjectComparer.Instance)) {
                result.Add(pair.Key, pair.Value);
            }
            return result;
        }
    }
}
