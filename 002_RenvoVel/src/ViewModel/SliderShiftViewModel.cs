/*
 * Edits one event shift in a slider panel, binding its name, capacities, start and end hours and a
 * table of seat-duration rows. The constructor takes its hour lists from the model. Init must then
 * be given the shift before any shift-backed property is read, because those properties read and
 * write the shift object directly. End-hour choices are derived from the start-hour list and
 * rebuilt whenever the start changes. Saving validates, writes the chosen hours and the complete
 * seat rows back onto the shift as strings, and asks the model to close the slider, the same call
 * that closing makes.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Microsoft.Win32;
using MvvmFoundation.Wpf;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Windows;
using System.Data;
using System.Windows.Input;
using System.Runtime.Serialization.Formatters.Binary;
using MvvmValidation;
using RenvoVel.Helpers;
using RenvoVel.Model;


namespace RenvoVel.ViewModel
{
    class SliderShiftViewModel : ValidatableViewModelBase
    {       
        /// <summary>
        /// The shift being edited; Name and both capacities are written to it on every change, not
        /// only when saved.
        /// </summary>
        EventShiftDTO _shift;
        JArray _startHours;
        JArray _endHours;
        JObject _selectedStartHour;
        JObject _selectedEndHour;
        ObservableCollection<SeatRange> _seatDuration;
        JArray _seatHours;

        string _valueNew;
        RelayCommand _updateShiftCommand;
        RelayCommand<object> _addSeatCommand;
        public SliderShiftViewModel(KioskModel model)
        {
            _model = model;
            ConfigureValidationRules();
            StartHours = _model.HoursList;
            // Offers the hour entries after the first, at most 20 of them; a shorter list simply
            // yields fewer.
            SeatHours = new JArray(((IEnumerable<JToken>)_model.HoursList).Skip(1).Take(20));
        }
        public void Init(EventShiftDTO shift)
        {
            _shift = shift;            
            // SeatDuration holds a JSON array of objects with From, To and Value, and each one
            // becomes an editable row.
            _seatDuration = new ObservableCollection<SeatRange>(JArray.Parse(shift.SeatDuration).Select(x => new SeatRange(x)));
            // Matched by the Hour text; Init sets fields directly, so no change notifications are
            // raised here.
            _selectedStartHour = (JObject)StartHours.FirstOrDefault(x => (string)x["Hour"] == shift.StartTime);
            // Id is used as a position: for a start with Id 3 the list runs from entry 4 to the
            // end, then wraps to entries 0 through 3, so the start hour itself comes last.
            _endHours = new JArray(_startHours.Skip((int)_selectedStartHour["Id"] + 1).Union(_startHours.Take((int)_selectedStartHour["Id"] + 1)));
            _selectedEndHour = (JObject)EndHours.FirstOrDefault(x => (string)x["Hour"] == shift.EndTime);
        }
        public override void OnClosing()
        {
            // Closing by other means makes the same model call as a successful save, but the
            // chosen hours and seat rows are not written back.
            _model.CloseSlider(null,null);
        }

        public string Name
        {
            get
            {
                return _shift.Name;
            }
            set
            {
                if (_shift.Name == value)
                    return;

                _shift.Name = value;
                RaisePropertyChanged(() => Name);

                Validator.Validate(() => Name);
            }
        }

        public JArray StartHours
        {
            get
            {
                return _startHours;
            }
            set
            {
                _startHours = value;
                RaisePropertyChanged(() => StartHours);
            }
        }
        public JArray EndHours
        {
            get
            {
                return _endHours;
            }
            set
            {
                _endHours = value;
                RaisePropertyChanged(() => EndHours);
            }
        }
        public JObject SelectedStartHour
        {
            get
            {
                return _selectedStartHour;
            }
            set
            {
                _selectedStartHour = value;
                RaisePropertyChanged(() => SelectedStartHour);
                // The end-hour list is rebuilt on every change of start hour, so the end choices
                // always follow the new start. Its items are copies, so the selected end is then
                // pointed at the new item of the same hour.
                string endHour = (string)_selectedEndHour?["Hour"];
                _endHours = new JArray(_startHours.Skip((int)_selectedStartHour["Id"] + 1).Union(_startHours.Take((int)_selectedStartHour["Id"] + 1)));
                RaisePropertyChanged(() => EndHours);
                // Keeps the earlier end hour when one was set, since the rebuilt list holds every
                // hour; if none was chosen this stays null.
                SelectedEndHour = (JObject)_endHours.FirstOrDefault(x => (string)x["Hour"] == endHour);
            }
        }
        public JObject SelectedEndHour
        {
            get
            {
                return _selectedEndHour;
            }
            set
            {
                _selectedEndHour = value;
                RaisePropertyChanged(() => SelectedEndHour);
            }
        }
        public ObservableCollection<SeatRange> SeatDuration
        {
            get
            {
                return _seatDuration;
            }
            set
            {
                _seatDuration = value;
                RaisePropertyChanged(() => SeatDuration);
            }
        }
        public JArray SeatHours
        {
            get
            {
                return _seatHours;
            }
            set
            {
                _seatHours = value;
                RaisePropertyChanged(() => SeatHours);
            }
        }
        /// <summary>
        /// One row of the seat-duration table; From and To are kept as given, and Value is the
        /// duration shown as text.
        /// </summary>
        internal class SeatRange : ObservableObject
        {
            public SeatRange() { }
            public SeatRange(dynamic obj)
            {
                From = obj.From;
                To = obj.To;
                // Value is stored in hours and shown through a resource time format, so 1.5
                // becomes today at 1:30 in that format; saving parses the text back with
                // TimeSpan.Parse, so the two must agree.
                Value = obj.Value == null ? null : DateTime.Today.Add(TimeSpan.FromHours((double)obj.Value)).ToString(ResourcesHelper.Get("Dict_Date_TimeSpan"));
            }
            public int? From { get; set; }
            public int? To { get; set; }
            public string Value { get; set; }
            /// <summary>
            /// Rows missing any of the three fields are left out when the shift is saved, so a
            /// blank new row changes nothing.
            /// </summary>
            public bool IsValid
            {
                get
                {
                    return From != null && To != null && Value != null;
                }                
            }
        }
        public string ValueNew
        {
            get
            {
                return _valueNew;
            }
            set
            {
                _valueNew = value;
                RaisePropertyChanged(() => ValueNew);
            }
        }
        public int? KitchenCapacity
        {
            get
            {
                return _shift.KitchenCapacity;
            }
            set
            {
                if (_shift.KitchenCapacity == value)
                    return;

                _shift.KitchenCapacity = value;
                RaisePropertyChanged(() => KitchenCapacity);

                Validator.Validate(() => KitchenCapacity);
            }
        }
        public int? ShiftCapacity
        {
            get
            {
                return _shift.ShiftCapacity;
            }
            set
            {
                if (_shift.ShiftCapacity == value)
                    return;

                _shift.ShiftCapacity = value;
                RaisePropertyChanged(() => ShiftCapacity);

                Validator.Validate(() => ShiftCapacity);
            }
        }
        /// <summary>
        /// Builds a fixed area description: a 700 by 700 area at the origin with a literal name.
        /// </summary>
        JObject ToTableAreaDTO()
        {
            return JObject.FromObject(new
            {
                AreaName = "AreaName",
                Left = 0,
                Top = 0,
                Width = 700,
                Height = 700
            });
        }
        public System.Windows.Input.ICommand UpdateShiftCommand
        {
            get
            {
                // Created on first use and then reused. A failed validation shows a toast and
                // leaves the slider open with nothing written.
                return _updateShiftCommand ?? (_updateShiftCommand = new RelayCommand(()=>{
                    var vResult = Validator.ValidateAll();
                    if (!vResult.IsValid)
                    {
                        _model.AddToast(ResourcesHelper.Get("Dict_FixValidationErrors"), ToastsTypes.FailToast);
                        return;
                    }
                    // Name and capacities are already on the shift, so only the hours and seat
                    // rows are committed here.
                    _shift.EndTime = (string)SelectedEndHour["Hour"];
                    _shift.StartTime = (string)SelectedStartHour["Hour"];

                    // Seat rows are stored back as a JSON string in the same shape Init parses,
                    // with Value in hours, so the text 01:30 becomes 1.5.
                    _shift.SeatDuration = new JArray(SeatDuration.Where(x => x.IsValid).Select(x => JObject.FromObject(new
                    {
                        From = x.From,
                        To = x.To,
                        Value = (TimeSpan.Parse(x.Value)).TotalHours
                    }))).ToString();
                    _model.CloseSlider(null,null);
                }));
            }
        }
        public System.Windows.Input.ICommand AddSeatCommand
        {
            get
            {
                return _addSeatCommand ?? (_addSeatCommand = new RelayCommand<object>((action) =>
                {
                    // The parameter is either a row to delete or the text add, which appends an
                    // empty row.
                    if(action is SeatRange)
                        SeatDuration.Remove((SeatRange)action);
                    else if ((dynamic)action == "add")
                        SeatDuration.Add(new SeatRange());
                }));
            }
        }
        /// <summary>
        /// Only Name gets a rule here, and ValidateAll in the save command checks it again before
        /// anything is written.
        /// </summary>
        void ConfigureValidationRules()
        {
            // Name is validated as it is typed; a capacity left empty counts as none set.
            Validator.AddRequiredRule(() => Name,
                String.Format(ResourcesHelper.Get("Dict_Valid_IsRequired"), ResourcesHelper.Get("Dict_Name")));
        }
    }
        


}
