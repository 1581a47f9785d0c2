/*
 * Venue-level attribute with a time window, a confirmation flag, a style image and the table ids
 * it applies to. It can be cloned or reduced to a PartyAttributeDTO.
 */
using System;
using System.Collections.Generic;

namespace RenvoVel.Model
{
    public class VenueAttributeDTO : BaseDTO,ICloneable
    {
        private bool? _isSelected;

        public Guid Id { get; set; }
        public DateTimeOffset? ModifiedDateTime { get; set; }
        public string Name { get; set; }
        public int? TypeId { get; set; }
        public string Area { get; set; }
        public string StartTime { get; set; }
        public string EndTime { get; set; }
        public bool? ConfirmationRequired { get; set; }
        public string Style { get; set; }
        /// <summary>
        /// The list holds nullable Guids and may itself be null.
        /// </summary>
        public List<Guid?> Tables { get; set; }

        public string ImagePath
        {
            // Follows the same relative image path rule as PartyAttributeDTO.
            get { return "..\\..\\..\\Resources\\Images\\" + Style; }
        }
        public bool? IsSelected
        {
            get { return _isSelected; }
            set
            {
                _isSelected = value;
                RaisePropertyChanged("IsSelected");
            }
        }

        /// <summary>
        /// Returns object as ICloneable requires, so callers cast the result back to
        /// VenueAttributeDTO.
        /// </summary>
        public object Clone()
        {
            // Tables is copied into a new list, so editing the clone's list leaves the original
            // untouched; a null Tables stays null. IsSelected is not copied.
            var clone = new VenueAttributeDTO
            {
                Id = Id,
                ModifiedDateTime = ModifiedDateTime,
                Name = Name,
                TypeId = TypeId,
                Area = Area,
                StartTime = StartTime,
                EndTime = EndTime,
                ConfirmationRequired = ConfirmationRequired,
                Style = Style,
                Tables = Tables != null ? new List<Guid?>(Tables) : null
            };
            return clone;
        }

        public PartyAttributeDTO ToPartyAttribute()
        {
            // Keeps only Id, Area, Name and Style, dropping the time window, type, confirmation
            // and tables. Both classes build ImagePath from Style, so the image path stays the
            // same.
            return new PartyAttributeDTO { Id = Id, Area = Area, Name = Name, Style = Style };
        }
    }
}
