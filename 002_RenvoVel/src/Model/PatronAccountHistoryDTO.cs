/*
 * Describes one past party visit in a patron's account history: time, tables, group size,
 * spending, staff names, notes and status. It is plain data with no change notification.
 */
namespace RenvoVel.Model {
    using System;

    public class PatronAccountHistoryDTO {
        
        public Guid PartyId { get; set; }
        
        public Nullable<System.DateTimeOffset> HistoryDateTime { get; set; }
        
        public string TablesStr { get; set; }
        
        public Nullable<int> GroupSize { get; set; }
        
        public Nullable<double> Spending { get; set; }
        
        public string Promoter { get; set; }
        
        public string Waitress { get; set; }
        
        public string Title { get; set; }
        
        public string Notes { get; set; }
        
        public Nullable<int> PartyStatusId { get; set; }
        
        /// <summary>
        /// Nothing here links this to PartyStatusId, so setting one leaves the other unchanged.
        /// </summary>
        public PartyStatusDTO PartyStatus { get; set; }
    }
}
