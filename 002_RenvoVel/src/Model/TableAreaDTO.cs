/*
 * Holds one table area's name, order and layout rectangle behind notifying setters. Areas are
 * identified by Id alone, and an area can copy itself through SerializerHelper.Map.
 */
using System;
using RenvoVel.Helpers;

namespace RenvoVel.Model
{
    public class TableAreaDTO : BaseDTO
    {
        private string _name;
        private double? _order;
        private int? _left;
        private int? _top;
        private int? _width;
        private int? _height;
        private bool? _isSelected;
        public Guid Id { get; set; }
        public DateTimeOffset? ModifiedDateTime { get; set; }
        /// <summary>
        /// These setters notify on every assignment, even when the value is unchanged, unlike
        /// SeatDTO.
        /// </summary>
        public string Name { get { return _name; } set { _name = value; RaisePropertyChanged("Name"); } }
        public double? Order { get { return _order; } set { _order = value; RaisePropertyChanged("Order"); } }
        public int? Left { get { return _left; } set { _left = value; RaisePropertyChanged("Left"); } }
        public int? Top { get { return _top; } set { _top = value; RaisePropertyChanged("Top"); } }
        public int? Width { get { return _width; } set { _width = value; RaisePropertyChanged("Width"); } }
        public int? Height { get { return _height; } set { _height = value; RaisePropertyChanged("Height"); } }
        public int? Attributes { get; set; }
        public string Background { get; set; }
        public bool? IsSelected { get { return _isSelected; } set { _isSelected = value; RaisePropertyChanged("IsSelected"); } }

        /// <summary>
        /// Two areas are equal when their Ids match, whatever their other fields, so Contains or a
        /// dictionary lookup finds an edited copy of the same area.
        /// </summary>
        public override bool Equals(object obj)
        {
            var other = obj as TableAreaDTO;
            if (other == null)
                return false;

            return this.Id == other.Id;
        }

        public override int GetHashCode()
        {
            // The hash uses Id only, matching Equals. Changing Id while the area sits in a hash
            // set or dictionary makes it unfindable there.
            return Id.GetHashCode();
        }
        internal TableAreaDTO DeepCopy()
        {
            // Builds a fresh instance and lets SerializerHelper.Map fill it from this one, so how
            // deep the copy goes depends on that helper.
            var copy = new TableAreaDTO();
            SerializerHelper.Map(this, copy);
            return copy;
        }
    }
}
