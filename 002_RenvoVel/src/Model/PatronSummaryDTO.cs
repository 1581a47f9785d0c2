/*
 * Carries aggregate figures about a patron: visit count, total and average spending, average party
 * size, favorite table, waitress, dish and drink, cancellation and no-show counts, and a creation
 * time. It is plain data with no change notification.
 */
namespace RenvoVel.Model {
    using System;
    
    public class PatronSummaryDTO {
        
        public Guid Id { get; set; }
        
        public Nullable<int> Visits { get; set; }
        
        public Nullable<double> TotalSpending { get; set; }
        
        public Nullable<double> AverageSpending { get; set; }
        
        public Nullable<double> AveragePartySize { get; set; }
        
        public string FavoriteTable { get; set; }
        
        public string FavoriteWaitress { get; set; }
        
        public string FavoriteDish { get; set; }

        public string FavoriteDrink { get; set; }

        public Nullable<int> Cancellation { get; set; }

        public Nullable<int> NoShow { get; set; }

        public Nullable<System.DateTimeOffset> CreatedDateTime { get; set; }
    }
}
