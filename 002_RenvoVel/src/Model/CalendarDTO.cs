using System;
using System.Collections.Generic;
using System.Linq;

namespace RenvoVel.Model
{
    /// <summary>
    /// The months shown in the events calendar, kept per venue: a month is built once and its
    /// days then carry the event info loaded for them. ResetCalendar forgets them when another
    /// venue is opened.
    /// </summary>
    public static class CalendarDTO
    {
        private static readonly Dictionary<DateTime, MonthDTO> Months = new Dictionary<DateTime, MonthDTO>();

        /// <summary>
        /// The month as a grid of six weeks from Sunday, with the days of the neighbouring months
        /// that fill it.
        /// </summary>
        internal static MonthDTO GetDates(int year, int month)
        {
            var first = new DateTime(year, month, 1);
            lock (Months)
            {
                MonthDTO monthDTO;
                if (!Months.TryGetValue(first, out monthDTO))
                {
                    var start = first.AddDays(-(int)first.DayOfWeek);
                    monthDTO = new MonthDTO
                    {
                        Year = year,
                        Month = month,
                        DateObj = first,
                        Days = Enumerable.Range(0, 42).Select(i => new DayDTO
                        {
                            Date = start.AddDays(i),
                            IsInSelectedMonth = start.AddDays(i).Month == month
                        }).ToList()
                    };
                    Months.Add(first, monthDTO);
                }
                return monthDTO;
            }
        }

        /// <summary>
        /// Gives each day of the month the event held on it, or null when there is none.
        /// </summary>
        internal static void SetInfo(int year, int month, IEnumerable<CalendarEventDTO> info)
        {
            foreach (var day in GetDates(year, month).Days.Where(x => x.IsInSelectedMonth))
            {
                day.Info = info?.FirstOrDefault(x => x.EventDateTime?.Date == day.Date);
            }
        }

        internal static void ResetCalendar()
        {
            lock (Months)
            {
                Months.Clear();
            }
        }
    }

    public class MonthDTO : BaseDTO
    {
        public int Year { get; set; }
        public int Month { get; set; }
        public DateTime DateObj { get; set; }
        public List<DayDTO> Days { get; set; }
    }

    public class DayDTO : BaseDTO
    {
        public DateTime Date { get; set; }
        public bool IsInSelectedMonth { get; set; }

        private CalendarEventDTO _info;
        /// <summary>
        /// Set after the month is shown, once its events are loaded.
        /// </summary>
        public CalendarEventDTO Info
        {
            get { return _info; }
            set { _info = value; RaisePropertyChanged("Info"); }
        }
    }
}
