/*
 * Holds an item's Id and display name for a selectable list; two items count as equal when their
 * Ids match.
 */
using System;

namespace RenvoVel.Model
{
    public class DropDownDTO : BaseDTO
    {
        public Guid Id { get; set; }
        public string Name { get; set; }

        public override bool Equals(object obj)
        {
            // Null and any object that is not a DropDownDTO compare unequal.
            DropDownDTO other = obj as DropDownDTO;
            if (other == null)
                return false;

            return Id == other.Id;
        }

        public override int GetHashCode()
        {
            return Id.GetHashCode() * Name.GetHashCode();
        }

    }
}
