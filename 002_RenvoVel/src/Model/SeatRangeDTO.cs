/*
 * Wraps a seat range read from a dynamic object in bindable properties that each raise a change
 * notification. From and To hold the range bounds, and Value holds a formatted time of day.
 * IsValid requires both bounds to be positive and a value to be present.
 */
using MvvmFoundation.Wpf;
using System;
using System.Windows;
using RenvoVel.Helpers;

namespace RenvoVel.Model
{
    class SeatRangeDTO : ObservableObject
    {
        private string _value;
        private int? _to;
        private int? _from;

        /// <summary>
        /// A null obj leaves every property null, so IsValid is false; From and To are bound at
        /// runtime, so missing or non-integer members fail here.
        /// </summary>
        public SeatRangeDTO(dynamic obj)
        {
            if (obj == null)
                return;

            From = obj.From;
            To = obj.To;

            if (obj.Value != null)
            {
                // Value is taken as hours after today's midnight, so 21.5 gives 21:30, which is
                // then formatted with the pattern stored under the Dict_Date_TimeSpan resource
                // key.
                var date = DateTime.Today.Add(TimeSpan.FromHours((double)obj.Value));
                Value = date.ToString(ResourcesHelper.Get("Dict_Date_TimeSpan"));
            }
        }

        public int? From
        {
            get { return _from; }
            set
            {
                _from = value;
                RaisePropertyChanged("From");
            }
        }

        public int? To
        {
            get { return _to; }
            set
            {
                _to = value;
                RaisePropertyChanged("To");
            }
        }

        public string Value
        {
            get { return _value; }
            set
            {
                _value = value;
                RaisePropertyChanged("Value");
            }
        }

        public bool IsValid
        {
            get
            {
                // Lifted comparisons make a null From or To yield false; IsValid raises no
                // notification of its own when From, To or Value change.
                return From > 0 && To > 0 && Value != null;
            }
        }
    }
}
