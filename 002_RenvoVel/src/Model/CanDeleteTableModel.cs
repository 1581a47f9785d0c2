namespace RenvoVel.Model
{
    /// <summary>
    /// The server's answer whether a table may be deleted.
    /// </summary>
    public class CanDeleteTableModel
    {
        public bool? CanDelete { get; set; }
    }
}
