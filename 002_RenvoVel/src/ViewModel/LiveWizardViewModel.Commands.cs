using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using MvvmFoundation.Wpf;
using MvvmValidation;
using Newtonsoft.Json.Linq;
using RenvoVel.Helpers;
using RenvoVel.Model;

namespace RenvoVel.ViewModel
{
    partial class LiveWizardViewModel : ValidatableViewModelBase
    {
        #region Commands

        /// <summary>
        /// The left button does what its caption (SetLeftBtnText) says for the current step.
        /// </summary>
        public ICommand LeftBtnCommand
        {
            get
            {
                return _leftBtnCommand ?? (_leftBtnCommand = new RelayCommand(() =>
                {
                    if (_wizardType == WizardTypes.Date)
                    {
                        // Today: the first date entry, keeping the party's time of day.
                        _wizardSelectedItem = DateList.FirstOrDefault(x => x.IsToday);
                        WizardSelection();
                    }
                    else if (_wizardType == WizardTypes.Time)
                    {
                        // Now: the venue's current time, with the slot it falls in as the selection.
                        DateTimeOffset now = _model.ToVenueOffset(_model.Now()).Value;
                        _wizardSelectedItem = TimeList.LastOrDefault(x => x.Time <= now) ?? TimeList.FirstOrDefault();
                        WizardSelection(now);
                    }
                    else if (_wizardType == WizardTypes.Referrer ||
                             _wizardType == WizardTypes.Flag ||
                             _wizardType == WizardTypes.Occasion ||
                             _wizardType == WizardTypes.Stage ||
                             _wizardType == WizardTypes.FlagFilter ||
                             _wizardType == WizardTypes.FlagSave ||
                             _wizardType == WizardTypes.StatusFilter)
                    {
                        // Clear, and General for the status filter, empty the field or the filter.
                        WizardSelection(setNull: true);
                    }
                    else if (_wizardType == WizardTypes.AddPatron ||
                             _wizardType == WizardTypes.AddContact)
                    {
                        OpenPatronDetailsSliderCommand.Execute(null);
                    }
                    else if (_wizardType == WizardTypes.BookedBy)
                    {
                        App.Messenger.NotifyColleagues("Open Slider", new SliderDTO { Type = SliderTypes.EmployeeDetails });
                    }
                    else if (_wizardType == WizardTypes.Spending ||
                             _wizardType == WizardTypes.MinimumSpending ||
                             _wizardType == WizardTypes.MinimumBottles)
                    {
                        if (TbxTextSelection())
                        {
                            SetIsVisible(false);
                        }
                    }
                    else if (_wizardType == WizardTypes.Notes)
                    {
                        _party.Notes = TbxText;
                        SetIsVisible(false);
                    }
                    else if (_wizardType == WizardTypes.Tables ||
                             _wizardType == WizardTypes.Attributes)
                    {
                        // Tables and attributes are applied to the party as they are picked.
                        SetIsVisible(false);
                    }
                    else if (_wizardType == WizardTypes.RemovePatrons)
                    {
                        foreach (var item in RemovedPatrons.Where(x => x.IsSelected == true))
                        {
                            // A guest added in this session is dropped; a saved one is flagged so
                            // the removal reaches the server.
                            if (item.Patron.IsNew == true)
                            {
                                _party.Patrons.Remove(item.Patron);
                            }
                            else
                            {
                                item.Patron.IsDeleted = true;
                            }
                        }

                        _party.RaiseProperties();
                        SetIsVisible(false);
                    }
                    else if (_wizardType == WizardTypes.Size)
                    {
                        // Add: the size list grows from MinSizeList to MaxSizeList entries.
                        CurrentSizeList = MaxSizeList;
                        _sizeList = null;
                        WizardItems = SizeList;
                        _wizardSelectedItem = SizeList.FirstOrDefault(x => x.Size == _party.Size);
                        if (_wizardSelectedItem != null)
                        {
                            _wizardSelectedItem.IsSelected = true;
                        }
                        RaisePropertyChanged(() => WizardSelectedItem);
                    }
                }));
            }
        }

        /// <summary>
        /// Cancel or Close. Inside a chain of steps it asks first, because cancelling drops the
        /// whole party being built.
        /// </summary>
        public ICommand RightBtnCommand
        {
            get
            {
                return _rightBtnCommand ?? (_rightBtnCommand = new RelayCommand(() =>
                {
                    if (IsWizardArrMode)
                    {
                        DialogService.ShowMessageYesNo(ResourcesHelper.Get("Dict_MSG_DiscardChanges"), DiscardChanges);
                    }
                    else
                    {
                        SetIsVisible(false);
                    }
                }));
            }
        }

        /// <summary>
        /// Minimum spending step: -1 is the "no minimum" value TbxTextSelection understands.
        /// </summary>
        public ICommand NoMinimumCommand
        {
            get
            {
                return _noMinimumCommand ?? (_noMinimumCommand = new RelayCommand(() =>
                {
                    if (TbxTextSelection(-1))
                    {
                        SetIsVisible(false);
                    }
                }));
            }
        }

        /// <summary>
        /// Opens the patron details slider for a listed patron, or for a new one (null) prefilled
        /// from the search boxes. The slider hands the patron back through "Live Slider" instead
        /// of saving it.
        /// </summary>
        public ICommand OpenPatronDetailsSliderCommand
        {
            get
            {
                return _openPatronDetailsSliderCommand ?? (_openPatronDetailsSliderCommand = new RelayCommand<object>(obj =>
                {
                    if (obj == null)
                    {
                        // A new guest made at the contact step comes back as the party's contact.
                        var wizard = _wizardType == WizardTypes.AddContact ? WizardTypes.UpdateContactPatron : _wizardType;
                        App.Messenger.NotifyColleagues("Open Slider", new SliderDTO
                        {
                            Type = SliderTypes.PatronDetails,
                            SliderParams = JObject.FromObject(new { Name = TbxPatronName, PhoneNumber = TbxPatronPhone, Wizard = wizard })
                        });
                    }
                    else if (obj is PatronDTO patron)
                    {
                        App.Messenger.NotifyColleagues("Open Slider", new SliderDTO
                        {
                            Type = SliderTypes.PatronDetails,
                            EntityId = patron.Id,
                            SliderParams = JObject.FromObject(new { PatronData = JObject.FromObject(patron, patron.jsonSerializer), Wizard = _wizardType })
                        });
                    }
                }));
            }
        }

        public ICommand SearchPatronsCommand
        {
            get
            {
                return _searchPatronsCommand ?? (_searchPatronsCommand = new RelayCommand(() =>
                {
                    App.Messenger.NotifyColleagues("Open Slider", new SliderDTO { Type = SliderTypes.SearchPatron });
                }));
            }
        }

        /// <summary>
        /// Tables step: removes every table from the party, the way the party tables slider clears
        /// its selection.
        /// </summary>
        public ICommand ClearTablesCommand
        {
            get
            {
                return _clearTablesCommand ?? (_clearTablesCommand = new RelayCommand(() =>
                {
                    foreach (var table in _party.Tables.ToList())
                    {
                        if (table.IsOriginal ?? false)
                        {
                            table.IsDeleted = true;
                        }
                        else
                        {
                            _party.Tables.Remove(table);
                        }
                    }

                    _party.RaiseProperties();
                    ChangeMainView();
                }));
            }
        }

        /// <summary>
        /// Tables step: the party waits without tables in the Standby status, which PartyDTO.IsValid
        /// accepts for a reservation with no table.
        /// </summary>
        public ICommand SetStandbyCommand
        {
            get
            {
                return _setStandbyCommand ?? (_setStandbyCommand = new RelayCommand(() =>
                {
                    _party.PartyStatus = _model.Data.Metadata.PartyStatuses.FirstOrDefault(x => x.Id == PartyStatuses.Standby);
                    SetIsVisible(false);
                }));
            }
        }

        /// <summary>
        /// "+" and "-" step forward and back through a chain of steps.
        /// </summary>
        public ICommand WizardNavigationCommand
        {
            get
            {
                return _wizardNavigationCommand ?? (_wizardNavigationCommand = new RelayCommand<string>(sign =>
                {
                    if (!IsWizardArrMode)
                    {
                        return;
                    }

                    if (sign == "+" && _wizardArr.Count > _wizardArrIndex + 1)
                    {
                        _wizardArrIndex += 1;
                    }
                    else if (sign == "-" && _wizardArrIndex > 0)
                    {
                        _wizardArrIndex -= 1;
                    }
                    else
                    {
                        return;
                    }

                    Init(_party, new LiveWizardDTO());
                }));
            }
        }

        /// <summary>
        /// An entry picked from the list. The guest list only marks guests for removal; every
        /// other step applies the entry through WizardSelection.
        /// </summary>
        public ICommand WizardSelectedCommand
        {
            get
            {
                return _wizardSelectedCommand ?? (_wizardSelectedCommand = new RelayCommand<object>(item =>
                {
                    if (_wizardType == WizardTypes.RemovePatrons)
                    {
                        var patron = (WizardRemovePatron)item;
                        patron.IsSelected = patron.IsSelected == true ? (bool?)null : true;
                        return;
                    }

                    // Attributes keep their own marks, since several can be chosen.
                    if (_wizardType != WizardTypes.Attributes && item is WizardBase)
                    {
                        ClearIsSelected();
                        ((WizardBase)item).IsSelected = true;
                    }

                    _wizardSelectedItem = item;
                    RaisePropertyChanged(() => WizardSelectedItem);
                    WizardSelection();

                    if (_wizardType == WizardTypes.Notes)
                    {
                        // The template was appended to the text; the text is kept as the notes and
                        // the selection emptied, so the queued second pass closes the step.
                        _party.Notes = TbxText;
                        _wizardSelectedItem = null;
                    }
                }));
            }
        }

        /// <summary>
        /// An incoming call picked in a patron search step: a known caller is taken as the patron,
        /// otherwise the caller's number is searched for.
        /// </summary>
        public ICommand IpPhoneSelectedCommand
        {
            get
            {
                return _ipPhoneSelectedCommand ?? (_ipPhoneSelectedCommand = new RelayCommand<IpPhoneDTO>(call =>
                {
                    if (call == null || (_wizardType != WizardTypes.AddPatron && _wizardType != WizardTypes.AddContact))
                    {
                        return;
                    }

                    if (call.IsPatron)
                    {
                        _wizardSelectedItem = call.Patron;
                        WizardSelection();
                    }
                    else
                    {
                        TbxPatronPhone = call.Patron?.PhoneNumber;
                    }
                }));
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// "Live Slider": a patron handed back by the patron details slider is applied to the step
        /// it was opened from; any other message reopens the wizard on its type for the current
        /// party.
        /// </summary>
        private void LiveSlider(LiveWizardDTO lwDto)
        {
            // The patron details slider sends this from its worker thread.
            Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() =>
            {
                if (_party == null)
                {
                    return;
                }

                var patron = lwDto.Value as PatronDTO;

                if (patron == null)
                {
                    Init(_party, lwDto);
                    return;
                }

                // The slider does not save a patron it hands to the wizard, so it is kept here to be
                // saved with the party.
                UpdatePatrons.RemoveAll(x => x == patron || (x.Id != Guid.Empty && x.Id == patron.Id));
                UpdatePatrons.Add(patron);

                if (lwDto.Type == WizardTypes.UpdateContactPatron)
                {
                    var contactPatron = new PatronDTO();
                    SerializerHelper.Map(patron, contactPatron);
                    _party.ContactPatron = contactPatron;
                    _party.Title = patron.Name;

                    var item = _party.Patrons.FirstOrDefault(x => x.PatronId == patron.Id);
                    if (item != null)
                    {
                        item.Name = patron.Name;
                    }

                    _party.RaiseProperties();
                    return;
                }

                if (WizardType != lwDto.Type)
                {
                    Init(_party, new LiveWizardDTO { Type = lwDto.Type });
                }

                _wizardSelectedItem = patron;
                WizardSelection();
            }));
        }

        /// <summary>
        /// Lists the patrons whose name and phone contain what was typed, at most 500, like the
        /// search patron slider. A search overtaken by a newer keystroke is dropped.
        /// </summary>
        private void SearchPatron()
        {
            if (_wizardType != WizardTypes.AddPatron && _wizardType != WizardTypes.AddContact)
            {
                return;
            }

            string name = TbxPatronName;
            string phone = TbxPatronPhone;

            if (string.IsNullOrEmpty(name) && string.IsNullOrEmpty(phone))
            {
                SearchTotal = 0;
                SearchCount = 0;
                WizardItems = null;
                IsSearchBusy = false;
                return;
            }

            IsSearchBusy = true;

            Task.Run(() =>
            {
                int patronCountLimit = 500;

                IQueryable<PatronDTO> query = _model.Data.Patrons.AsQueryable();

                if (!string.IsNullOrEmpty(name))
                {
                    query = query.Where(x => x.Name != null && x.Name.ToLower().Contains(name.ToLower()));
                }

                if (!string.IsNullOrEmpty(phone))
                {
                    query = query.Where(x => x.PhoneNumber != null && x.PhoneNumber.Contains(phone));
                }

                int totalCount = query.Count();
                List<PatronDTO> patrons = query.Take(patronCountLimit).ToList();

                if (name != TbxPatronName || phone != TbxPatronPhone)
                {
                    return;
                }

                WizardItems = patrons;
                SearchTotal = totalCount;
                SearchCount = Math.Min(totalCount, patronCountLimit);
                IsSearchBusy = false;
            });
        }

        private void ConfigureValidationRules()
        {
            // A phone is searched by its digits, so anything else typed there is flagged.
            Validator.AddRule(() => TbxPatronPhone, () => RuleResult.Assert(string.IsNullOrEmpty(TbxPatronPhone) || TbxPatronPhone.All(x => char.IsDigit(x) || x == '+'), ResourcesHelper.Get("Dict_Valid_InvalidInput")));
        }

        /// <summary>
        /// Time and end-time steps: lists the slots of the current event for this party. The lists
        /// are rebuilt, since the cached ones may carry blocks or a start from another party. A
        /// time slot is blocked when the parties already booked to arrive then, with this one,
        /// pass the kitchen capacity of its shift (counted as the event manager counts them).
        /// </summary>
        private void SetCapacityList()
        {
            if (_wizardType == WizardTypes.Duration)
            {
                _durationList = null;
                WizardItems = DurationList;
                _wizardSelectedItem = DurationList.FirstOrDefault(x => x.Duration == _party.ExpectedDurationDateTime);
                return;
            }

            if (_wizardType != WizardTypes.Time)
            {
                return;
            }

            _timeList = null;
            WizardItems = TimeList;
            _wizardSelectedItem = TimeList.FirstOrDefault(x => x.Time == _party.ExpectedDateTime);

            var booked = _model.Data.LiveParties
                .Where(x => x.Id != _party.Id && x.ExpectedDateTime != null && (x.PartyStatusId == PartyStatuses.Invited || x.PartyStatusId == PartyStatuses.Reserved))
                .GroupBy(x => x.ExpectedDateTime.Value)
                .ToDictionary(x => x.Key, x => x.Sum(p => p.Size ?? 0));

            foreach (var slot in TimeList)
            {
                var shift = GetShift(slot.Time);

                if (shift == null)
                {
                    continue;
                }

                int seats;
                booked.TryGetValue(slot.Time, out seats);

                if (seats + (_party.Size ?? 0) > (shift.KitchenCapacity ?? 99))
                {
                    slot.IsBlocked = true;
                }
            }
        }

        /// <summary>
        /// Time step: a slot is blocked when its shift's seat durations (From/To party sizes) hold
        /// no range for this party's size.
        /// </summary>
        private void BlockBySize()
        {
            if (_wizardType != WizardTypes.Time || _party.Size == null)
            {
                return;
            }

            foreach (var slot in TimeList)
            {
                var shift = GetShift(slot.Time);

                if (shift == null || shift.SeatDuration == null)
                {
                    continue;
                }

                if (!JArray.Parse(shift.SeatDuration).Any(x => (int)x["From"] <= _party.Size && _party.Size <= (int)x["To"]))
                {
                    slot.IsBlocked = true;
                }
            }
        }

        /// <summary>
        /// The shift of the current event holding time (EventDTO.GetShift); none without shifts.
        /// </summary>
        private EventShiftDTO GetShift(DateTimeOffset time)
        {
            return _vEvent.EventShifts == null ? null : _vEvent.GetShift(time.TimeOfDay);
        }

        /// <summary>
        /// Adds the patron to the party's guests the way the party details slider does.
        /// </summary>
        private void AddPartyPatron(PatronDTO patron)
        {
            PartyPatronDTO partyPatron = new PartyPatronDTO();
            SerializerHelper.Map(patron, partyPatron);

            partyPatron.PatronId = patron.Id;
            partyPatron.IsNew = true;
            partyPatron.PartyPatronStatusId = 1;

            _party.Patrons.Add(partyPatron);
            _party.RaiseProperties();
        }

        /// <summary>
        /// Shows the attribute list again with nothing selected, so the next click toggles another
        /// attribute; the chosen ones keep their marks on the attributes themselves.
        /// </summary>
        private void ShowAttributesWindow()
        {
            if (_wizardType != WizardTypes.Attributes)
            {
                return;
            }

            _wizardSelectedItem = null;
            WizardItems = null;
            WizardItems = AttributeList;
            RaisePropertyChanged(() => WizardSelectedItem);
            _party.RaiseProperties();
        }

        /// <summary>
        /// Drops the party being built and everything the wizard kept for it.
        /// </summary>
        private void ResetVM()
        {
            // Chain mode goes first, so the hide below closes the wizard instead of moving on.
            IsWizardArrMode = false;
            SetIsVisible(false);

            _party = null;
            _vEvent = null;
            _timeList = null;
            _durationList = null;
            _removedPatrons = null;
            _attributeList = null;

            UpdatePatrons.Clear();
            SearchCount = 0;
            SearchTotal = 0;
            IsSearchBusy = false;
        }

        /// <summary>
        /// The live event running at that moment, or else the venue day's event from the model. A
        /// day without a workplan has no event (building it throws), and the current one is kept.
        /// </summary>
        internal void SetEvent(DateTimeOffset date)
        {
            EventDTO vEvent;
            try
            {
                vEvent = _model.Data.LiveEvents.FirstOrDefault(x => x.EventStartDateTime <= date && date < x.EventEndDateTime) ?? _model.GetEvent(date.DateTime);
            }
            catch (InvalidOperationException)
            {
                return;
            }
            SetEvent(vEvent);
        }

        #endregion
    }
}
