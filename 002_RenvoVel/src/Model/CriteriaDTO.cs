/*
 * Holds matching rules: a BlockCriteria groups rules with a list of blocks and an expiry in days.
 * Criteria.HasCriteria tests a size and a date against one rule, setting Score to 1000 for an
 * exact date match or 10 for a weekday match.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace RenvoVel.Model
{
    class BlockCriteria
    {
        public List<Criteria> Criteria { get; set; }
        public List<String> Block { get; set; }
        public Int32? Expired { get; set; }
    }

    class Criteria
    {
        public String Date { get; set; }
        public String Size { get; set; }
        public Int32? Weekday { get; set; }
        public Boolean? NoThreshold { get; set; }

        public Int32 Score { get; set; }

        internal bool HasCriteria(int? size, DateTimeOffset? date, int? expired)
        {
            // date must have a value whenever size does, since .Value is read unguarded.
            if (!size.HasValue) return false;

            var isize = size.Value;
            var dateKey = date.Value.ToString("yyyyMMdd");
            // One bit per day, counted from Sunday: Sunday is 1, Monday 2, and so on to Saturday
            // 64, so Weekday 62 covers Monday to Friday.
            var weekdayBit = (int)Math.Pow(2, (int)date.Value.DayOfWeek);

            if (!IsSizeMatches(isize)) return false;

            if (IsDateMatches(dateKey))
            {
                if (expired.HasValue)
                {
                    // Fails once today is at least expired days past date; with expired 3, a date
                    // three days ago no longer matches.
                    if (DateTime.Today >= date.Value.Date.AddDays(expired.Value)) return false; 
                }
                Score = 1000;
                return true;
            }
            else if (IsWeekdayMatches(weekdayBit))
            {
                if (expired.HasValue)
                {
                    if (DateTime.Today >= date.Value.Date.AddDays(expired.Value)) return false;
                }
                Score = 10;
                return true;
            }
            else return false;
        }

        private bool IsSizeMatches(int size)
        {
            // Size is a comma-separated integer list such as "2,4,6". A listed size matches, and
            // with NoThreshold true so does any size above the last entry, here 7 or more.
            var sizes = Size.Split(',');
            var listedSizes = sizes.Select(x => int.Parse(x)).ToList();
            var ret = listedSizes.Contains(size);

            if (ret) return true;
            if (NoThreshold ?? false && NoThreshold != null) return (listedSizes.LastOrDefault() < size);

            return ret;
        }

        private bool IsDateMatches(String date)
        {
            return (this.Date == date);
        }

        private bool IsWeekdayMatches(int weekday)
        {
            // A null Weekday counts as no days.
            var matchedDays = ((this.Weekday & weekday) ?? 0);
            return matchedDays > 0 && matchedDays != null;
        }
    }
}
