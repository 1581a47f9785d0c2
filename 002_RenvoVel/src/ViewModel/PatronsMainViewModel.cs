/*
 * Drives a paged, filtered and sorted patron grid, twelve rows a page. GetFilters and GetSort turn
 * the filter inputs and the tri-state sort flags into OData-style query strings. GetPatrons passes
 * those strings to the model with a skip and take on a pool thread, then sets the rows, the total,
 * the page count and the shown item range. The paging commands, the jump box, the filter command
 * and the promoter filter each change Page and then call GetPatrons; a filter first resets to page
 * 1. Loads may overlap, so the counter in _request lets only the newest one write results or clear
 * IsBusy.
 */
using MvvmFoundation.Wpf;
using MvvmValidation;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using RenvoVel.Helpers;
using RenvoVel.Model;

namespace RenvoVel.ViewModel
{
    class PatronsMainViewModel : ValidatableViewModelBase
    {
        #region Declarations
        /// <summary>
        /// Page size: the take of each load, the step between page skips, and the divisor for the
        /// page count and the item range.
        /// </summary>
        private int _step = 12;
        private List<PatronDTO> _patrons;
        private List<EmployeeDTO> _promoters;
        /// <summary>
        /// Total number of matching patrons as the model reports it, not the rows on the current
        /// page; only a load that is still the newest sets it.
        /// </summary>
        private int? _count = 0;
        /// <summary>
        /// Incremented once per GetPatrons call; a load compares its own number against it to know
        /// whether it is still the newest.
        /// </summary>
        private int _request;
        /// <summary>
        /// One-based current page; page 1 skips nothing.
        /// </summary>
        private int? _page = 1;
        /// <summary>
        /// Backing value of the jump box; Page writes it directly, so a page move updates the box
        /// without running the JumpPage setter and a second load.
        /// </summary>
        private int? _jumpPage = 1;
        private int? _maxPage = 1;
        private int? _fromItem = 1;
        private int? _untilItem = 1;
        private string _filterName;
        private string _filterPhone;
        private string _filterEmail;
        private EmployeeDTO _filterPromoter;
        private int? _filterVisits;
        /// <summary>
        /// Each sort flag is tri-state as GetSort reads it: null means the column is not sorted,
        /// false ascending, true descending.
        /// </summary>
        private bool? _sortName;
        private bool? _sortPhone;
        private bool? _sortEmail;
        private bool? _sortPromoter;
        private bool? _sortVisits;
        private bool? _sortLastEntered;
        #endregion Declarations

        #region Constructor
        public PatronsMainViewModel(KioskModel model)
        {
            _model = model;
            ConfigureValidationRules();

            // Any sender of the "Update Patrons" message reloads the current page with the current
            // filters and sort.
            App.Messenger.Register("Update Patrons", new Action(() => { GetPatrons(); }));
        }

        public override void OnAdded()
        {
            // Entering the view starts again on the first page; PatronsViewModel caches this
            // instance, so this happens each time the tab is shown again.
            Page = 1;

            System.Windows.Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, (Action)(() =>
            {
                // The promoter list loads on a pool thread alongside the patrons, so the promoter
                // choices can be empty until it arrives.
                Task.Factory.StartNew(() =>
                {
                    Promoters = _model.GetEmployees(EmployeeGroups.Promoter);
                });
            }));

            GetPatrons();
        }
        #endregion Constructor

        #region Model Variables
        public List<PatronDTO> Patrons
        {
            get { return _patrons; }
            set
            {
                _patrons = value;
                RaisePropertyChanged(() => Patrons);
            }
        }

        public List<EmployeeDTO> Promoters
        {
            get { return _promoters; }
            set
            {
                _promoters = value;
                RaisePropertyChanged(() => Promoters);
            }
        }

        public int? Count
        {
            get { return _count; }
            set
            {
                _count = value;
                RaisePropertyChanged(() => Count);
            }
        }

        public int? Page
        {
            get { return _page; }
            set
            {
                _page = value;
                RaisePropertyChanged(() => Page);

                // The jump box follows every page change through the field, so the JumpPage
                // setter's range check and reload do not run here.
                _jumpPage = value;
                RaisePropertyChanged(() => JumpPage);
            }
        }

        public int? MaxPage
        {
            get { return _maxPage; }
            set
            {
                _maxPage = value;
                RaisePropertyChanged(() => MaxPage);
            }
        }

        public int? FromItem
        {
            get { return _fromItem; }
            set
            {
                _fromItem = value;
                RaisePropertyChanged(() => FromItem);
            }
        }

        public int? UntilItem
        {
            get { return _untilItem; }
            set
            {
                _untilItem = value;
                RaisePropertyChanged(() => UntilItem);
            }
        }

        public int? JumpPage
        {
            get { return _jumpPage; }
            set
            {
                // Values outside 1 to MaxPage are ignored with no notification. Null fails both
                // comparisons, and so does any value while MaxPage is null or 0. E.g. with MaxPage
                // 3, entering 4 leaves Page unchanged.
                if (value > 0 && value <= MaxPage)
                {
                    Page = value;
                    GetPatrons();

                    _jumpPage = value;
                    RaisePropertyChanged(() => JumpPage);
                }
            }
        }

        public string FilterName
        {
            get { return _filterName; }
            set
            {
                _filterName = value;
                RaisePropertyChanged(() => FilterName);
            }
        }

        public string FilterPhone
        {
            get { return _filterPhone; }
            set
            {
                _filterPhone = value;
                RaisePropertyChanged(() => FilterPhone);
            }
        }

        public string FilterEmail
        {
            get { return _filterEmail; }
            set
            {
                _filterEmail = value;
                RaisePropertyChanged(() => FilterEmail);
            }
        }

        public EmployeeDTO FilterPromoter
        {
            get { return _filterPromoter; }
            set
            {
                _filterPromoter = value;
                RaisePropertyChanged(() => FilterPromoter);

                // Choosing a promoter applies all filters at once, while the text and visits
                // filters wait for RunFilterCommand; this path does not check IsBusy.
                RunFilter();
            }
        }

        public int? FilterVisits
        {
            get { return _filterVisits; }
            set
            {
                _filterVisits = value;
                RaisePropertyChanged(() => FilterVisits);
            }
        }

        private RelayCommand _runFilterCommand;
        public ICommand RunFilterCommand
        {
            get
            {
                if (_runFilterCommand == null)
                    _runFilterCommand = new RelayCommand(() =>
                    {
                        // A filter request made while a load is running is dropped, not queued.
                        if (IsBusy) return;
                        RunFilter();
                    });
                return _runFilterCommand;
            }
        }

        public bool? SortName
        {
            get { return _sortName; }
            set
            {
                if (_sortName == value) return;
                _sortName = value;
                RaisePropertyChanged(() => SortName);
            }
        }

        public bool? SortPhone
        {
            get { return _sortPhone; }
            set
            {
                if (_sortPhone == value) return;
                _sortPhone = value;
                RaisePropertyChanged(() => SortPhone);
            }
        }

        public bool? SortEmail
        {
            get { return _sortEmail; }
            set
            {
                if (_sortEmail == value) return;
                _sortEmail = value;
                RaisePropertyChanged(() => SortEmail);
            }
        }

        public bool? SortPromoter
        {
            get { return _sortPromoter; }
            set
            {
                if (_sortPromoter == value) return;
                _sortPromoter = value;
                RaisePropertyChanged(() => SortPromoter);
            }
        }

        public bool? SortVisits
        {
            get { return _sortVisits; }
            set
            {
                if (_sortVisits == value) return;
                _sortVisits = value;
                RaisePropertyChanged(() => SortVisits);
            }
        }

        public bool? SortLastEntered
        {
            get { return _sortLastEntered; }
            set
            {
                if (_sortLastEntered == value) return;
                _sortLastEntered = value;
                RaisePropertyChanged(() => SortLastEntered);
            }
        }

        private RelayCommand<string> _sortGridCommand;
        public ICommand SortGridCommand
        {
            get
            {
                if (_sortGridCommand == null)
                    _sortGridCommand = new RelayCommand<string>((index) =>
                    {
                        // The column named by index keeps its flag and the others among indices 0
                        // to 4 are cleared, so GetSort finds the chosen one; an index outside "0"
                        // to "4" clears all five.
                        if (index != "0") SortName = null;
                        if (index != "1") SortPhone = null;
                        if (index != "2") SortEmail = null;
                        if (index != "3") SortPromoter = null;
                        if (index != "4") SortVisits = null;
                        GetPatrons();
                    });
                return _sortGridCommand;
            }
        }

        private RelayCommand<string> _navigationCommand;
        public ICommand NavigationCommand
        {
            get
            {
                if (_navigationCommand == null)
                    _navigationCommand = new RelayCommand<string>((sign) =>
                    {
                        // Moves only within 1 to MaxPage. At either end, or for a sign other than
                        // "+" or "-", the page stays and is reloaded; e.g. on page 3 of 3, "+"
                        // reloads page 3.
                        if (sign == "+" && Page < MaxPage)
                        {
                            Page = Page + 1;
                        }
                        else if (sign == "-" && Page > 1)
                        {
                            Page = Page - 1;
                        }

                        GetPatrons();
                    });
                return _navigationCommand;
            }
        }
        #endregion Model Variables

        #region View Commands
        private void GetPatrons()
        {
            // IsBusy is raised before the work is queued, so RunFilterCommand ignores clicks from
            // this point on.
            IsBusy = true;
            // Numbers this load. Only the latest one writes the grid and clears IsBusy. That way
            // an older load finishing late can neither overwrite the rows nor clear the busy flag
            // of a newer one.
            int request = ++_request;

            // The work goes to the UI dispatcher and from there to a pool thread, so the model
            // call does not block the UI thread.
            System.Windows.Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, (Action)(() =>
            {
                Task.Factory.StartNew(() =>
                {
                    try
                    {
                        // Skip is (Page-1)*12, so page 3 skips 24 and takes 12. count is filled
                        // through ref. MaxPage is a ceiling division: 25 patrons give (25+11)/12 = 3
                        // pages.
                        int? count = _count;
                        // The total goes into a local so that a stale load, which returns on the
                        // next line, leaves _count as it was.
                        var patrons = _model.GetPatronsForGrid(ref count, GetFilters(), GetSort(), (Page - 1) * _step, _step);
                        if (request != _request) return;
                        Patrons = patrons;
                        _count = count;

                        //Change MaxPage
                        MaxPage = ((_count + _step - 1) / _step);

                        //Change From/Until item
                        FromItem = (Page - 1) * _step + 1;
                        // The total caps the last shown item: 25 patrons on page 3 give FromItem
                        // 25 and UntilItem min(36, 25) = 25. A total of 0 gives MaxPage 0 and
                        // UntilItem 0.
                        UntilItem = Math.Min((int)(_fromItem - 1 + _step), (int)_count);
                        // Needed because writing _count directly bypasses the Count setter.
                        RaisePropertyChanged(() => Count);
                    }
                    catch (Exception e)
                    {
                        Logger.WriteMessage("PatronsMainViewModel.GetPatrons()", e);
                        // On failure the rows, total and page figures stay as the last successful
                        // load left them, and the user sees a failure toast.
                        _model.AddToast(ResourcesHelper.Get("Dict_Err_UnableToAccessServer"), ToastsTypes.FailToast);
                    }
                    finally
                    {
                        //Check Busy and request
                        if (request == _request)
                            IsBusy = false;
                    }
                });
            }));
        }

        /// <summary>
        /// Doubles each single quote so the value cannot end the quoted literal early: O'Brien is
        /// sent as 'O''Brien'.
        /// </summary>
        private static string EscapeFilterValue(string value)
        {
            return value.Replace("'", "''");
        }

        /// <summary>
        /// Joins one clause per set filter with "and"; e.g. name "ann" and visits 5 give
        /// "contains(Name, 'ann') and Visits ge 5". Empty strings count as unset, and with no
        /// filter at all it returns null, not an empty string.
        /// </summary>
        private string GetFilters()
        {
            List<string> filters = new List<string>();

            if (!string.IsNullOrEmpty(_filterName))
                filters.Add(string.Format("contains(Name, '{0}')", EscapeFilterValue(_filterName)));
            if (!string.IsNullOrEmpty(_filterPhone))
                filters.Add(string.Format("contains(PhoneNumber, '{0}')", EscapeFilterValue(_filterPhone)));
            if (!string.IsNullOrEmpty(_filterEmail))
                filters.Add(string.Format("contains(Email, '{0}')", EscapeFilterValue(_filterEmail)));
            // Promoter id and visits are numbers and go in unquoted; "ge" matches patrons with at
            // least that many visits.
            if (_filterPromoter != null)
                filters.Add(string.Format("PromoterId eq {0}", _filterPromoter.Id));
            if (_filterVisits != null)
                filters.Add(string.Format("Visits ge {0}", _filterVisits));

            if (filters.Count == 0) return null;
            return string.Join(" and ", filters);
        }

        private void RunFilter()
        {
            // Back to page 1, because the filtered total can have fewer pages than the current
            // page number.
            Page = 1;
            GetPatrons();
        }

        /// <summary>
        /// Only one column sorts. The first non-null flag wins, in the order name, phone, email,
        /// promoter, visits, last entered; a true flag adds " desc". With no flag set it returns
        /// null.
        /// </summary>
        private string GetSort()
        {
            if (SortName != null)
                return "Name" + (SortName == true ? " desc" : "");
            if (SortPhone != null)
                return "PhoneNumber" + (SortPhone == true ? " desc" : "");
            if (SortEmail != null)
                return "Email" + (SortEmail == true ? " desc" : "");
            if (SortPromoter != null)
                return "Promoter/Name" + (SortPromoter == true ? " desc" : "");
            if (SortVisits != null)
                return "Visits" + (SortVisits == true ? " desc" : "");
            if (SortLastEntered != null)
                return "LastEnteredDateTime" + (SortLastEntered == true ? " desc" : "");

            return null;
        }

        private RelayCommand<PatronDTO> _showDetailsCommand;
        public ICommand ShowDetailsCommand
        {
            get
            {
                if (_showDetailsCommand == null)
                    _showDetailsCommand = new RelayCommand<PatronDTO>((patron) =>
                    {
                        // A null patron sends a null EntityId.
                        App.Messenger.NotifyColleagues("Open Slider", new SliderDTO { Type = SliderTypes.PatronDetails, EntityId = patron?.Id });
                    });
                return _showDetailsCommand;
            }
        }

        /// <summary>
        /// Runs every rule; a failure is shown as one toast with the result text and gives false.
        /// </summary>
        private bool IsValid
        {
            get
            {
                ValidationResult result = Validator.ValidateAll();
                if (!result.IsValid)
                {
                    _model.AddToast(result.ToString(), ToastsTypes.FailToast);
                    return false;
                }

                return true;
            }
        }

        private void ConfigureValidationRules()
        {
        }
        #endregion View Commands
    }
}
