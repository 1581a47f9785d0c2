/*
 * Holds a venue table in two forms. VenueTableDTO is editable and validated, and its setters raise
 * change notifications for binding. VenueTableModel is a plain record. The DTO validates Name,
 * area and seat counts as they are set, treats tables with the same Id as equal, and can be copied
 * with Clone or DeepCopy. ToServerModel turns it into a JSON object holding only the properties
 * that differ from an earlier copy of the table. VenueTableExtended carries per-table flags
 * (checked, right-clicked, new, deleted) alongside the data.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;
using MvvmValidation;
using RenvoVel.Helpers;


namespace RenvoVel.Model
{
    public class VenueTableDTO : ValidatableDTOBase, ICloneable
    {
        private string _name;
        private string _area;
        private int? _left;
        private int? _top;
        private int? _width;
        private int? _height;
        private int? _tableStyleId;
        private int? _minimumSeats;
        private int? _maximumSeats;
        private int? _seatingPattern;
        /// <summary>
        /// Each table gets its own flags object. It starts unchecked and not right-clicked, with
        /// IsNew and IsDeleted left unknown (null).
        /// </summary>
        private VenueTableExtended _extended = new VenueTableExtended { IsChecked = false, IsRightClick = false, IsNew = null, IsDeleted = null };
        private bool? _isExcluded;
        private Guid? _tableAreaId;
        private TableAreaDTO _tableArea;
        private string _notes;
        private string _nicknames;
        
        #region Properties

        public VenueTableDTO()
        {
            // Rules must exist before any validating setter runs. Object initializers, such as the
            // one in Clone, run after this constructor body, so their assignments are checked
            // against these rules.
            ConfigureValidationRules();
        }

        public Guid Id { get; set; }

        public Guid? LayoutId { get; set; }

        public bool? LayoutActive { get; set; }

        public DateTimeOffset? ModifiedDateTime { get; set; }

        public string Name
        {
            get { return _name; }
            set
            {
                _name = value;
                RaisePropertyChanged("Name");
                // Re-checks only the Name rules, after the change is announced; IsValid is what
                // runs them all.
                Validator.Validate(() => Name);
            }
        }

        public string Area
        {
            get { return _area; }
            set
            {
                _area = value;
                RaisePropertyChanged("Area");
            }
        }

        public int? Left
        {
            get { return _left; }
            set
            {
                _left = value;
                RaisePropertyChanged("Left");
            }
        }

        public int? Top
        {
            get { return _top; }
            set
            {
                _top = value;
                RaisePropertyChanged("Top");
            }
        }

        public int? Width
        {
            get { return _width; }
            set
            {
                _width = value;
                RaisePropertyChanged("Width");
            }
        }

        public int? Height
        {
            get { return _height; }
            set
            {
                _height = value;
                RaisePropertyChanged("Height");
            }
        }

        public int? TableStyleId
        {
            get { return _tableStyleId; }
            set
            {
                _tableStyleId = value;
                RaisePropertyChanged("TableStyleId");
            }
        }

        public int? MinimumSeats
        {
            get { return _minimumSeats; }
            set
            {
                _minimumSeats = value;
                RaisePropertyChanged("MinimumSeats");
                // MinimumSeats and MaximumSeats share a cross rule, so changing either one
                // re-checks the pair.
                Validator.Validate(() => MinimumSeats);
            }
        }

        public int? MaximumSeats
        {
            get { return _maximumSeats; }
            set
            {
                _maximumSeats = value;
                RaisePropertyChanged("MaximumSeats");
                Validator.Validate(() => MaximumSeats);
            }
        }

        public int? SeatingPattern
        {
            get { return _seatingPattern; }
            set
            {
                _seatingPattern = value;
                RaisePropertyChanged("SeatingPattern");
            }
        }

        public bool? IsExcluded
        {
            get { return _isExcluded; }
            set
            {
                _isExcluded = value;
                RaisePropertyChanged("IsExcluded");
            }
        }

        public Guid? TableAreaId
        {
            // The area object wins. With TableArea set to an area whose Id is A, this returns A
            // whatever id was stored. The stored id only shows while TableArea is null. Setting
            // this property raises no change notification.
            get { return _tableArea != null ? _tableArea.Id as Guid? : _tableAreaId; }
            set { _tableAreaId = value; }
        }
        public TableAreaDTO TableArea
        {
            get { return _tableArea; }
            set
            {
                _tableArea = value;
                // Clearing the area also clears the stored id, so TableAreaId then reads null
                // instead of an old id.
                if (_tableArea == null) _tableAreaId = null;
                RaisePropertyChanged("TableArea");
                Validator.Validate(() => TableArea);
            }
        }

        public virtual List<Guid?> ComposedTables { get; set; }

        public string Notes
        {
            get { return _notes; }
            set
            {
                _notes = value;
                RaisePropertyChanged("Notes");
            }
        }

        public List<VenueAttributeDTO> Attributes { get; set; }

        public VenueTableExtended Extended
        {
            get { return _extended; }
            set
            {
                _extended = value;
                RaisePropertyChanged("Extended");
            }
        }

        /// <summary>
        /// True only when ComposedTables holds exactly one entry and it equals this table's Id. For
        /// Id X, [X] is basic, while [X, Y], [Y] and null are not.
        /// </summary>
        public bool IsBasicTable => ComposedTables != null && ComposedTables.Count() == 1 && ComposedTables.First() == Id;

        public string Nicknames
        {
            get { return _nicknames; }
            set
            {
                _nicknames = value;
                RaisePropertyChanged("Nicknames");
            }
        }
        #endregion

        /// <summary>
        /// Two tables are equal when their Ids match, whatever their other values. List lookups
        /// therefore treat an edited copy as the same table, and GetHashCode uses Id alone to stay
        /// consistent with this.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (!(obj is VenueTableDTO)) return false;

            var table = (VenueTableDTO)obj;
            return Id == table.Id;
        }

        public override int GetHashCode()
        {
            return Id.GetHashCode();
        }

        /// <summary>
        /// Builds a new table from this one. ComposedTables gets a new list and each attribute is
        /// cloned, but TableArea is the same object. Extended is not copied, so the clone starts
        /// with fresh default flags. Every assignment goes through the setters, so it raises
        /// notifications and runs validation.
        /// </summary>
        public object Clone()
        {
            return new VenueTableDTO
            {
                Area = Area,
                ComposedTables = ComposedTables != null ? new List<Guid?>(ComposedTables) : null,
                Height = Height,
                Id = Id,
                LayoutActive = LayoutActive,
                LayoutId = LayoutId,
                Left = Left,
                MaximumSeats = MaximumSeats,
                MinimumSeats = MinimumSeats,
                ModifiedDateTime = ModifiedDateTime,
                Name = Name,
                SeatingPattern = SeatingPattern,
                TableArea = TableArea,
                TableAreaId = TableAreaId,
                TableStyleId = TableStyleId,
                Top = Top,
                Notes = Notes,
                Width = Width,
                IsExcluded = IsExcluded,
                Nicknames = Nicknames,
                Attributes = Attributes?.Select(x => (VenueAttributeDTO)x.Clone()).ToList()
            };
        }

        /// <summary>
        /// Unlike Clone, SerializerHelper.Map fills a freshly constructed table, which has its own
        /// validation rules.
        /// </summary>
        internal VenueTableDTO DeepCopy()
        {
            var copy = new VenueTableDTO();
            SerializerHelper.Map(this, copy);

            return copy;
        }

        /// <summary>
        /// Builds the full outgoing object, then keeps only the properties the comparer finds
        /// different from orgTable. With no orgTable, the baseline is a newly constructed table, so
        /// values the comparer matches against a new table's are left out.
        /// </summary>
        internal JObject ToServerModel(VenueTableDTO orgTable = null)
        {
            // Sends the area as its Id and attributes as ids only, under the name TableAttributes
            // (renamed below).
            var model = JObject.FromObject(new
            {
                Height,
                Left,
                MaximumSeats,
                MinimumSeats,
                Name,
                SeatingPattern,
                TableAreaId = TableArea?.Id,
                TableStyleId,
                Top,
                Width,
                IsExcluded,
                Notes,
                Nicknames,
                Attributes = Attributes?.Select(x => x.Id),
                ComposedTables
            });

            // Area is sent as the name of TableArea, not the Area string. It is then diffed
            // against the baseline's Area like any other property.
            if (TableArea != null)
            {
                model.Add("Area", TableArea.Name);
            }

            var old = JObject.FromObject(orgTable ?? new VenueTableDTO(), jsonSerializer);

            if (orgTable != null)
            {
                // The baseline holds attributes as a list of ids so they compare like for like
                // with the new Attributes.
                if (orgTable.Attributes != null) old["Attributes"] = JArray.FromObject(orgTable.Attributes.Select(x => x.Id));
            }

            var newModel = new JObject();
            // Except yields only model properties that have no match in old, and each at most
            // once.
            foreach (var property in model.Except(old, EqualityHelper.JObjectComparer.Instance))
            {
                // The rename comes after the diff, so Attributes is still compared under the same
                // key the baseline uses.
                if (property.Key == "Attributes") newModel.Add("TableAttributes", property.Value);
                else newModel.Add(property.Key, property.Value);
            }

            return newModel;
        }

        private void ConfigureValidationRules()
        {
            // Each required rule's message fills the localized "is required" template with the
            // localized field name.
            Validator.AddRequiredRule(() => Name, string.Format(ResourcesHelper.Get("Dict_Valid_IsRequired"), ResourcesHelper.Get("Dict_Name")));
            Validator.AddRequiredRule(() => TableArea, string.Format(ResourcesHelper.Get("Dict_Valid_IsRequired"), ResourcesHelper.Get("Dict_Area")));
            Validator.AddRequiredRule(() => MinimumSeats, string.Format(ResourcesHelper.Get("Dict_Valid_IsRequired"), ResourcesHelper.Get("Dict_MinimumSeats")));
            Validator.AddRequiredRule(() => MaximumSeats, string.Format(ResourcesHelper.Get("Dict_Valid_IsRequired"), ResourcesHelper.Get("Dict_MaximumSeats")));
            // Bound to both seat properties. It only checks when both are set and leaves nulls to
            // the required rules. For example, Min 4 with Max 2 fails, 4 with 4 passes, and Min 4
            // with Max null passes here.
            Validator.AddRule(
                () => MinimumSeats, () => MaximumSeats, 
                () =>
                {
                    string msg;
                    if (MinimumSeats != null && MaximumSeats != null)
                    {
                        msg = string.Format(ResourcesHelper.Get("Dict_Valid_RangeMax"), ResourcesHelper.Get("Dict_MaximumSeats"), ResourcesHelper.Get("Dict_MinimumSeats"));
                        return RuleResult.Assert(MaximumSeats >= MinimumSeats && MaximumSeats != null && MinimumSeats != null, msg);
                    }
                    return RuleResult.Valid();
                });
        }

        internal bool IsValid()
        {
            // Runs every rule, including rules for properties never assigned, so a new table
            // without a Name is invalid.
            return Validator.ValidateAll().IsValid;
        }
    }

    /// <summary>
    /// Flags kept beside a table's data. Each setter raises its notification on every assignment,
    /// even when the value does not change.
    /// </summary>
    public class VenueTableExtended : BaseEntityModel
    {
        private bool? _isChecked;
        private bool? _isRightClick;
        private bool? _isNew;
        private bool? _isDeleted;

        public bool? IsChecked
        {
            get { return _isChecked; }
            set
            {
                _isChecked = value;
                RaisePropertyChanged("IsChecked");
            }
        }

        public bool? IsRightClick
        {
            get { return _isRightClick; }
            set
            {
                _isRightClick = value;
                RaisePropertyChanged("IsRightClick");
            }
        }

        public bool? IsNew
        {
            get { return _isNew; }
            set
            {
                _isNew = value;
                RaisePropertyChanged("IsNew");
            }
        }

        public bool? IsDeleted
        {
            get { return _isDeleted; }
            set
            {
                _isDeleted = value;
                RaisePropertyChanged("IsDeleted");
            }
        }
    }
}

namespace RenvoVel.Model
{
    /// <summary>
    /// Table record as the server sends it and the local tables file holds it. ComposedTables
    /// lists the tables it is made of; a basic table lists only itself.
    /// </summary>
    public class VenueTableModel
    {
        public Guid Id { get; set; }
        public Guid? LayoutId { get; set; }
        public bool? LayoutActive { get; set; }
        public DateTimeOffset? ModifiedDateTime { get; set; }
        public string Name { get; set; }
        public string Area { get; set; }
        public int? Left { get; set; }
        public int? Top { get; set; }
        public int? Width { get; set; }
        public int? Height { get; set; }
        public int? TableStyleId { get; set; }
        public int? MinimumSeats { get; set; }
        public int? MaximumSeats { get; set; }
        public int? SeatingPattern { get; set; }
        public bool? IsExcluded { get; set; }
        /// <summary>
        /// A plain stored id here, unlike the DTO, where a set TableArea overrides it.
        /// </summary>
        public Guid? TableAreaId { get; set; }
        public List<Guid?> ComposedTables { get; set; }
        public string Notes { get; set; }
        public string Nicknames { get; set; }
    }
}
