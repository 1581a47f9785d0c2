/*
 * Backs the settings screen where weekly workplans and their shifts are edited. The list shown is
 * built from copies of the model's workplans whose DaysOfWeek mask is set and nonzero, sorted by
 * that mask, and all edits go to these copies. Picking a shift fills the start hour, end hour and
 * seat range editors from the shift's strings, and changes in those editors are written straight
 * back into the shift. Saving compares the copies with the model's workplans, asks the server
 * whether the changed ones may be replaced, sends each one and then reloads from the server. A
 * separate command creates a one-day workplan for each day bit that is part of some plan's mask
 * but has no plan of its own.
 */
using MvvmValidation;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using MvvmFoundation.Wpf;
using RenvoVel.Helpers;
using RenvoVel.Model;

namespace RenvoVel.ViewModel
{
    class SettingsWorkplansViewModel : ValidatableViewModelBase
    {
        #region Private Members

        /// <summary>
        /// Edited copies of the workplans; they are compared with _model.Data.Workplans when
        /// saving.
        /// </summary>
        private ObservableCollection<WorkplanDTO> _workplans;
        private EventShiftDTO _selectedShift;
        private JArray _days;
        private JArray _startHours;
        private JArray _endHours;
        /// <summary>
        /// Entries of StartHours and EndHours, matched and read through their "Hour" string, the
        /// same form kept in the shift's StartTime and EndTime.
        /// </summary>
        private JObject _selectedStartHour;
        private JObject _selectedEndHour;
        /// <summary>
        /// Editable ranges parsed from the selected shift's SeatDuration JSON; every change is
        /// serialized back into that string.
        /// </summary>
        private ObservableCollection<SeatRangeDTO> _seatDuration;
        private JArray _seatHours;
        private RelayCommand _saveWorkplansCommand; 
        private RelayCommand<string> _retrieveWorkplansCommand; 
        private RelayCommand _addShiftCommand;
        private RelayCommand _removeShiftCommand;
        private RelayCommand<EventShiftDTO> _selectShiftCommand;
        private RelayCommand _editShiftCommand;
        private RelayCommand<object> _addSeatCommand;
        private RelayCommand _fixWorkplansCommand;       
        #endregion

        #region Constructors

        public SettingsWorkplansViewModel(KioskModel model)
        {
            _model = model;
            Days = _model.Days;
            StartHours = _model.HoursList;
            EndHours = _model.HoursList;
            // Seat ranges get the hours list without its first entry, in a separate JArray.
            SeatHours = new JArray(_model.HoursList.Skip(1));
            // Called once here, before anything can read IsValid.
            ConfigureValidationRules();
        }
        #endregion

        #region Override
        /// <summary>
        /// Fills the field rather than the Workplans property, so no PropertyChanged is raised
        /// here. The filter keeps only workplans whose mask is set and nonzero, the same rule that
        /// RetrieveWorkplans and the save comparison use.
        /// </summary>
        public override void OnAdded()
        {
            _workplans = new ObservableCollection<WorkplanDTO>(_model.Data.Workplans
               .Where(x => x.DaysOfWeek != null && (x.DaysOfWeek != 0 || x.DaysOfWeek == null))
               .Select(x => x.DeepCopy())
               .OrderBy(x => x.DaysOfWeek));
        }
        #endregion

        #region  Properties Members

        public ObservableCollection<WorkplanDTO> Workplans
        {
            get { return _workplans; }
            set
            {
                _workplans = value;
                RaisePropertyChanged(() => Workplans);
            }
        }
        public EventShiftDTO SelectedShift
        {
            get { return _selectedShift; }
            set
            {
                // Setting the same shift again is ignored and raises nothing. A null value also
                // clears the hour and seat editors. A non-null value leaves them as they are, so
                // SelectShift follows up with SetShiftProperties.
                if (_selectedShift == value)
                    return;
                _selectedShift = value;
                if(_selectedShift == null)
                {
                    SelectedStartHour = null;
                    SelectedEndHour = null;
                    SeatDuration = null;
                }               
                RaisePropertyChanged(() => SelectedShift);
            }
        }

        public JArray Days
        {
            get { return _days; }
            set 
            {
                _days = value;
                RaisePropertyChanged(() => Days);
            }
        }

        public JArray StartHours
        {
            get { return _startHours; }
            set 
            {
                _startHours = value;
                RaisePropertyChanged(() => StartHours);
            }
        }

        public JArray EndHours
        {
            get { return _endHours; }
            set 
            {
                _endHours = value;
                RaisePropertyChanged(() => EndHours);
            }
        }

        public JObject SelectedStartHour
        {
            get { return _selectedStartHour; }
            set
            {
                _selectedStartHour = value;

                // A non-null hour is written into the selected shift, so SelectedShift must be set
                // before this. Null clears only the editor and leaves StartTime as it was.
                if (_selectedStartHour != null)
                {
                    SelectedShift.StartTime = (string)_selectedStartHour["Hour"];
                }

                RaisePropertyChanged(() => SelectedStartHour);
            }
        }

        public JObject SelectedEndHour
        {
            get { return _selectedEndHour; }
            set
            {
                _selectedEndHour = value;
                // Works like the start hour: a non-null hour rewrites the shift's EndTime, and
                // null leaves it unchanged.
                if(_selectedEndHour != null)
                {
                    SelectedShift.EndTime = (string)_selectedEndHour["Hour"];
                }

                RaisePropertyChanged(() => SelectedEndHour);
            }
        }

        public ObservableCollection<SeatRangeDTO> SeatDuration
        {
            get { return _seatDuration; }
            set
            {
                _seatDuration = value;
                RaisePropertyChanged(() => SeatDuration);
            }
        }

        public JArray SeatHours
        {
            get { return _seatHours; }
            set
            {
                _seatHours = value;
                RaisePropertyChanged(() => SeatHours);
            }
        }

        #endregion

        #region Private Methods
        /// <summary>
        /// Reloads the list, first syncing workplans from the server when asked. SelectedShift is
        /// cleared before the rebuild, which also clears the editors, because the old shift belongs
        /// to a copy that is about to be replaced.
        /// </summary>
        private void RetrieveWorkplans(bool fromServer)
        {
            if (fromServer)
            {
                _model.SyncAndSaveData<WorkplanDTO>(true);
            }
            SelectedShift = null;
            Workplans = new ObservableCollection<WorkplanDTO>(_model.Data.Workplans
                .Where(x=> x.DaysOfWeek != null && (x.DaysOfWeek != 0 || x.DaysOfWeek == null))
                .Select(x => x.DeepCopy())
                .OrderBy(x => x.DaysOfWeek));
        }
        /// <summary>
        /// Toggles selection. An unselected shift (IsSelected false or null) takes over from the
        /// current one, whose flag is reset to null. A shift that is already selected is
        /// deselected. Either way the editors are then refilled to match.
        /// </summary>
        private void SelectShift(EventShiftDTO shift)
        {
            if(shift.IsSelected == false || shift.IsSelected == null)
            {
                if (SelectedShift != null)
                    SelectedShift.IsSelected = null;
                shift.IsSelected = true;
                SelectedShift = shift;
            }
            else
            {
                shift.IsSelected = null;
                SelectedShift = null;
            }

            SetShiftProperties();
        }

        private void SetShiftProperties()
        {
            if(SelectedShift == null)
            {
                SelectedStartHour = null;
                SelectedEndHour = null;
                SeatDuration = null;
                return;
            }
            // Hours are matched by exact string. If the shift's time has no equal entry,
            // FirstOrDefault gives null, the editor stays empty and the time itself is not
            // touched.
            SelectedStartHour = (JObject)StartHours.FirstOrDefault(x => (string)x["Hour"] == SelectedShift.StartTime);
            
            SelectedEndHour = (JObject)EndHours.FirstOrDefault(x => (string)x["Hour"] == SelectedShift.EndTime);

            // Each element of the shift's JSON array becomes one SeatRangeDTO, wired by
            // CreateSeatRange so that later edits rewrite the JSON.
            SeatDuration = new ObservableCollection<SeatRangeDTO>(JArray.Parse(SelectedShift.SeatDuration).Select(x => CreateSeatRange(x)));
        }

        /// <summary>
        /// Every range gets a handler that reserializes all ranges on any property change, which
        /// keeps SeatDuration and the shift's string in step. With obj left null, a blank range is
        /// made for the add command.
        /// </summary>
        private SeatRangeDTO CreateSeatRange(dynamic obj = null)
        {
            SeatRangeDTO sr = new SeatRangeDTO(obj);
            sr.PropertyChanged += (sender, e) => SetSeatDuration();

            return sr;
        }

        /// <summary>
        /// Only ranges whose IsValid holds are written. Value is parsed as a TimeSpan and stored as
        /// total hours, so "01:30" becomes 1.5. A null Value is stored as null.
        /// </summary>
        private void SetSeatDuration()
        {
            SelectedShift.SeatDuration = new JArray(SeatDuration.Where(s => s.IsValid)
                .Select(s => JObject.FromObject(new { From = s.From, To = s.To, Value = s.Value == null ? (double?)null : TimeSpan.Parse(s.Value).TotalHours })))
                .ToString(Formatting.Indented);
        }
        #endregion

        #region Commands

        public ICommand SaveWorkplansCommand
        {
            get
            {
                if (_saveWorkplansCommand == null)
                {
                    _saveWorkplansCommand = new RelayCommand(() =>
                    {
                        // Same filter as the loaded list.
                        var orgWorkplans = _model.Data.Workplans.Where(x =>
                            x.DaysOfWeek != null && (x.DaysOfWeek != 0 || x.DaysOfWeek == null));

                        // Except yields the copies that match no original under
                        // WorkplansEqualityComparer, which are the new or edited plans, and it
                        // also drops repeats. Both this query and workplansObjects are deferred,
                        // so the comparison and ToServerModel run again at each Any, ToList and
                        // foreach below.
                        var workplans = _workplans.Except(orgWorkplans, EqualityHelper.WorkplansEqualityComparer.Instance);

                        // Each changed plan is paired with the original that has the same Id, or
                        // with null if there is none, for ToServerModel.
                        var workplansObjects = workplans.Select(w =>
                        {
                            return new {
                                id = w.Id,
                                content = w.ToServerModel(orgWorkplans.FirstOrDefault(x => x.Id == w.Id))
                            };
                        });

                        // The server refuses the changes while coming events on a plan's days hold
                        // parties; then nothing is sent.
                        if (workplans.Any())
                        {
                            // The (bool?) cast with != true treats a null reply, a missing flag
                            // and false alike as a refusal.
                            dynamic canChange = _model.CanChangeWorkplans(workplansObjects.ToList());
                            if ((bool?)canChange?.CanChange != true)
                            {
                                _model.AddToast(ResourcesHelper.Get("Dict_Err_WorkplansCannotChange"), ToastsTypes.FailToast);
                                return;
                            }
                        }

                        foreach(var w in workplansObjects)
                        {
                            _model.PutWorkplan(w.id, w.content);
                        }
                        // With nothing changed, the loop above sent nothing and only this notice
                        // is shown.
                        if (!workplans.Any())
                        {
                            _model.AddToast(ResourcesHelper.Get("Dict_NoChangesWereFound"), ToastsTypes.SystemToast);
                            return;
                        }

                        _model.AddToast(ResourcesHelper.Get("Dict_OperationCompletedSuccessfully"), ToastsTypes.SuccessToast);
                        // Reloading from the server replaces the edited copies and clears the
                        // selection.
                        RetrieveWorkplans(true);
                    });
                }
                return _saveWorkplansCommand;
            }
        }


        public ICommand RetrieveWorkplansCommand
        {
            get
            {
                // Built on first use and cached. The parameter "server" syncs from the server
                // first; any other string or null reloads from local data.
                return _retrieveWorkplansCommand ?? (_retrieveWorkplansCommand = new RelayCommand<string>(
                    fromServer =>
                    {
                        RetrieveWorkplans(fromServer == "server");
                    }));
            }
        }

        public ICommand AddShiftCommand
        {
            get
            {
                return _addShiftCommand ?? (_addShiftCommand = new RelayCommand(() =>
                {
                    // Without a selected shift there is no workplan to add to, so nothing happens.
                    // The new shift is linked back to its workplan and passed to SelectShift,
                    // which selects it while its IsSelected is false or null.
                    if(SelectedShift != null)
                    {
                        EventShiftDTO shift = new EventShiftDTO().New();
                        shift.Workplan = SelectedShift.Workplan;
                        SelectedShift.Workplan.WorkplanShifts.Add(shift);
                        SelectShift(shift);
                    }                   
                }));
            }
        }

        public ICommand RemoveShiftCommand
        {
            get
            {
                return _removeShiftCommand ?? (_removeShiftCommand = new RelayCommand(() =>
                {
                    // A workplan always keeps at least one shift. The removed shift is then
                    // deselected, so no later edit goes to it.
                    if (SelectedShift != null && SelectedShift.Workplan.WorkplanShifts.Count > 1)
                    {
                        SelectedShift.Workplan.WorkplanShifts.Remove(SelectedShift);
                        SelectShift(SelectedShift);
                    }
                    
                }));
            }
        }

        public ICommand SelectShiftCommand
        {
            get { return _selectShiftCommand ?? (_selectShiftCommand = new RelayCommand<EventShiftDTO>(shift => { SelectShift(shift); })); }
        }

        /// <summary>
        /// Opens the shift slider on the selected shift; it edits the shift in place, so the next
        /// save sends its changes.
        /// </summary>
        public ICommand EditShiftCommand
        {
            get
            {
                return _editShiftCommand ?? (_editShiftCommand = new RelayCommand(() =>
                {
                    if (SelectedShift == null)
                        return;
                    var sliderShift = new SliderShiftViewModel(_model);
                    sliderShift.Init(SelectedShift);
                    _model.Data.Main.Sliders.Add(sliderShift);
                }));
            }
        }

        public ICommand AddSeatCommand
        {
            get
            {
                return _addSeatCommand ?? (_addSeatCommand = new RelayCommand<object>(action =>
                {
                     // The parameter is either a range to remove or the string "add"; the shift's
                     // JSON is rewritten in every case. Without a selected shift there are no
                     // ranges to change.
                     if (SelectedShift == null)
                        return;
                     if(action is SeatRangeDTO)
                     {
                        // Removing a range from the collection raises nothing on the range itself,
                        // so its handler does not fire. The explicit SetSeatDuration below is what
                        // drops it from the JSON.
                        SeatDuration.Remove((SeatRangeDTO)action);
                     }
                     else if((dynamic)action == "add")
                     {
                        SeatDuration.Add(CreateSeatRange());
                     }
                    SetSeatDuration();

                }));    
            }
        }
        public ICommand FixWorkplansCommand
        {
            get
            {
                return _fixWorkplansCommand ?? (_fixWorkplansCommand = new RelayCommand(() =>
                {
                    bool wasSomethingAdded = false;
                    // Each day is a single bit: 1, 2, 4 and so on up to 64, for i from 0 to 6.
                    for(int i = 0; i<7; i++)
                    {
                        int day = (int)Math.Pow(2, i);
                        // A plan whose mask is exactly this bit already covers the day on its own.
                        var workplan = Workplans.FirstOrDefault(x => x.DaysOfWeek == day);
                        //if workplan doesn't exist
                        if(workplan == null)
                        {
                            // Otherwise the first plan whose mask contains the bit is copied.
                            // Example: with only a plan of mask 3, bits 1 and 2 each get a new
                            // plan of their own, and the mask-3 plan is left as it is. A bit that
                            // is in no mask is skipped.
                            workplan = Workplans.FirstOrDefault(x => (x.DaysOfWeek & day) > 0);
                            if (workplan == null)
                                continue;
                            // The server model is built with no original, EventId is removed and
                            // the mask is set to the single bit, and the result is posted as a new
                            // workplan.
                            JObject wp = workplan.ToServerModel(null);
                            wp.Remove("EventId");
                            wp["DaysOfWeek"] = day;
                            _model.PostWorkplans(wp);
                            wasSomethingAdded = true;
                        }
                    }
                    // Only a successful post triggers a server reload.
                    if(wasSomethingAdded)
                    {
                        RetrieveWorkplans(true);
                    }
                }));
            }
        }
        #endregion

        #region Helpers


        /// <summary>
        /// Each read runs every rule and, when one fails, also posts the failure text as a toast,
        /// so reading this property has a visible side effect.
        /// </summary>
        private bool IsValid
        {
            get
            {
                var validationResult = Validator.ValidateAll();

                if (!validationResult.IsValid)
                {
                    _model.AddToast(validationResult.ToString(), ToastsTypes.FailToast);
                    return false;
                }
                return true;
            }
        }

        /// <summary>
        /// Rules added to Validator here are what IsValid checks. This method runs once, from the
        /// constructor.
        /// </summary>
        private void ConfigureValidationRules()
        {

        }

        #endregion

    }

}
