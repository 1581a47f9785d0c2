/*
 * Holds a metadata record with name, value and order. Equality and hashing depend only on Id, so
 * two records whose Id is null count as equal.
 */
namespace RenvoVel.Model
{
    public class MetadataBaseDTO : BaseDTO
    {
        public long? Id { get; set; }

        public string Name { get; set; }

        public string Value { get; set; }

        public int? Order { get; set; }

        public override bool Equals(object obj)
        {
            MetadataBaseDTO other = obj as MetadataBaseDTO;
            if ((object)other == null)
            {
                return false;
            }
            return Id == other.Id;
        }

        public override int GetHashCode()
        {
            return Id.GetHashCode();
        }
    }
}
