/*
 * Drives a monthly events calendar: it loads a month's days, lets the user step between months,
 * and routes a clicked day to navigation, an event-details slider or the parties tab. Month loads
 * are queued on the dispatcher and then run on a background task. A request counter lets only the
 * most recent load set the shown month and clear the busy flag. An "Update Events" message reloads
 * the shown month, and OnAdded loads the current month when none is set yet.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows.Input;
using System.Windows.Threading;
using MvvmFoundation.Wpf;
using MvvmValidation;
using Newtonsoft.Json.Linq;
using RenvoVel.Helpers;
using RenvoVel.Model;

namespace RenvoVel.ViewModel
{
    internal class EventsCalendarViewModel : ValidatableViewModelBase
    {
        /// <summary>
        /// private and public fields, properties and commands
        /// </summary>
        #region Fields,Properties and Commands

        private MonthDTO _selectedMonth;

        public MonthDTO SelectedMonth
        {
            get { return _selectedMonth; }
            set
            {
                // Days is derived from the month, so both properties are raised together, and only
                // when the instance actually changes.
                if (_selectedMonth == value) return;
                _selectedMonth = value;
                RaisePropertyChanged(() => SelectedMonth);
                RaisePropertyChanged(() => Days);
            }
        }


        public List<DayDTO> Days
        {
            get
            {
                // Null until the first month load has set a month.
                return _selectedMonth == null ? null : _selectedMonth.Days;
            }
        }

        #region ChangeMonthCommand

        private RelayCommand<string> _changeMonthCommand;

        public ICommand ChangeMonthCommand
        {
            get
            {
                return _changeMonthCommand ?? (_changeMonthCommand = new RelayCommand<string>(sign =>
                {
                    // Steps are ignored while a load is in flight.
                    if (IsBusy) return;
                    int monthStep = 1;
                    // Any parameter other than "-" steps forward.
                    if (sign == "-") monthStep = -1;
                    // Starting from day 1 lets AddMonths roll the year, so December 2023 with "+"
                    // becomes January 2024.
                    var newDate = new DateTime(SelectedMonth.Year, SelectedMonth.Month, 1).AddMonths(monthStep);
                    SetMonthInfo(newDate.Year, newDate.Month);
                }));
            }
        }

        #endregion

        #region GetPartiesCommand

        private RelayCommand<DayDTO> _getPartiesCommand;

        public ICommand GetPartiesCommand
        {
            get
            {
                return _getPartiesCommand ?? (_getPartiesCommand =
                    new RelayCommand<DayDTO>(dayDTO =>
                    {
                        // Clicking a padding day from a neighbouring month navigates to that month
                        // instead.
                        if (!dayDTO.IsInSelectedMonth)
                        {
                            SetMonthInfo(dayDTO.Date.Year, dayDTO.Date.Month);
                            return;
                        }

                        // A day without event info opens the details slider for creating an event
                        // on that date.
                        if (dayDTO.Info == null)
                        {
                            EditEvent(dayDTO);
                            return;
                        }

                        // The date is stored on the shared model before the tab switch, so the
                        // parties page can read it.
                        _model.Data.Events.SelectedDateEvent = dayDTO.Date;
                        App.Messenger.NotifyColleagues("Goto Tab Number", App.ApplicationPageEnum.Events_Parties);
                    }));
            }
        }

        private static void EditEvent(DayDTO dayDTO)
        {
            // Repeated here because EditEventCommand reaches this method without the caller's
            // check.
            if (!dayDTO.IsInSelectedMonth) return;
            Guid? eventId = dayDTO.Info?.Id;
            // A new event gets no id and passes its date as slider params; an existing event
            // passes only its id, with null params.
            JObject jParams = eventId == null ? JObject.FromObject(new { Date = dayDTO.Date }) : null;
            App.Messenger.NotifyColleagues("Open Slider", new SliderDTO { Type = SliderTypes.EventDetails, EntityId = eventId, SliderParams = jParams });
        }

        #endregion

        #region EditEventCommand

        private RelayCommand<DayDTO> _editEventCommand;

        /// <summary>Gets the EditEventCommand.</summary>
        public ICommand EditEventCommand
        {
            get { return _editEventCommand ?? (_editEventCommand = new RelayCommand<DayDTO>((dayDTO) => { EditEvent(dayDTO); })); }
        }



        #endregion

        #endregion

        /// <summary>
        /// Constructor, setting commands objects handlers, etc.
        /// </summary>
        #region Constructor

        public EventsCalendarViewModel(KioskModel model)
        {
            _model = model;
            ConfigureValidationRules();
            // Reloads whichever month is currently shown.
            App.Messenger.Register("Update Events", () => { SetMonthInfo(SelectedMonth.Year, SelectedMonth.Month); });
        }

        #endregion


        public override void OnAdded()
        {
            if (SelectedMonth == null)
            {
                // Loads only the first time, so later re-adds keep the month the user left on.
                SetMonthInfo(DateTime.Now.Year, DateTime.Now.Month);
            }
        }

        /// <summary>
        /// Incremented by every load, so a load can tell whether a newer one has started since.
        /// </summary>
        private int _monthRequest;

        /// <summary>
        /// private, public methods, commands, eventhandlers.
        /// </summary>
        #region Methods,CMD handlers and Eventhandlers

        private void SetMonthInfo(int year, int month)
        {
            IsBusy = true;
            // With two quick calls numbered 1 and 2, when call 1 finishes the counter is 2, so
            // call 1 neither sets the month nor clears IsBusy.
            int request = ++_monthRequest;
            System.Windows.Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal,
                new System.Action(delegate
                {
                    Task.Run(() =>
                    {
                        try
                        {
                            // Each load works on its own month; only the most recent one shows it.
                            var monthDTO = CalendarDTO.GetDates(year, month);
                            if (request == _monthRequest)
                            {
                                SelectedMonth = monthDTO;
                            }
                            // The info is fetched after the month may already be shown, then
                            // handed to CalendarDTO with the same year and month.
                            dynamic info = _model.GetCalendarInfo(monthDTO.DateObj);
                            CalendarDTO.SetInfo(year, month, info);
                        }
                        catch (Exception e)
                        {
                            // Failures are logged and shown as a toast; the finally block still
                            // clears IsBusy for the latest request.
                            Logger.WriteMessage("EventsCalendarViewModel.SetMonthInfo()", e);
                            _model.AddToast(ResourcesHelper.Get("Dict_Err_UnableToAccessServer"), ToastsTypes.FailToast);
                        }
                        finally
                        {
                            if (request == _monthRequest)
                            {
                                IsBusy = false;
                            }
                        }
                    });
                }));
        }

        private bool IsValid
        {
            get
            {
                // Every read runs all rules and shows a toast on failure, so reading IsValid has a
                // visible side effect.
                ValidationResult validationResult = Validator.ValidateAll();

                if (!validationResult.IsValid)
                {
                    _model.AddToast(validationResult.ToString(), ToastsTypes.FailToast);

                    return false;
                }
                return true;
            }
        }

        #endregion

        /// <summary>
        /// Validation rules
        /// </summary>
        #region ConfigureValidationRules

        private void ConfigureValidationRules()
        {
        }

        #endregion
    }
}
