/*
 * Backs a paged, filterable and sortable employees grid: the filter and sort properties become
 * query strings, which are passed to the model with a skip/take window, and the rows and total
 * count it returns drive the paging properties. Every change of page, filter or sort ends in
 * GetEmployees, which loads on a background task and numbers its requests so only the latest one
 * updates the grid and IsBusy. Role and active-state filters reload at once, while text filters
 * wait for RunFilterCommand. Page and JumpPage share one value, and a finished load must set
 * MaxPage before JumpPage or forward navigation accept higher pages. An "Update Employees" message
 * also triggers a reload, and ShowDetailsCommand asks for a details slider through the messenger.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using MvvmFoundation.Wpf;
using Newtonsoft.Json.Linq;
using MvvmValidation;
using RenvoVel.Helpers;
using RenvoVel.Model;

namespace RenvoVel.ViewModel
{
    class EmployeesMainViewModel : ValidatableViewModelBase
    {
        #region Private       
        /// <summary>
        /// Current page of rows as returned by the model; each load replaces the whole list.
        /// </summary>
        private List<EmployeeDTO> _employees;
        /// <summary>
        /// Page size: rows per request, used for the skip, the take and all page arithmetic.
        /// </summary>
        private int _step = 12;
        /// <summary>
        /// Total number of matches reported by the last load; it is passed by ref to the model as
        /// the starting value.
        /// </summary>
        private int? _count = 0;
        /// <summary>
        /// Counter of loads started; each GetEmployees takes the next value, and only the call
        /// holding the latest value may apply its result.
        /// </summary>
        private int _request;
        /// <summary>
        /// 1-based current page.
        /// </summary>
        private int? _page = 1;
        private int? _jumpPage = 1;
        private int? _maxPage = 1;
        private int? _fromItem = 1;
        private int? _untilItem = 1;
        private string _filterName;
        private string _filterPhone;
        private string _filterEmail;
        private MetadataBaseDTO _filterRole;
        private bool? _filterIsActive;
        private bool? _sortName;
        private bool? _sortPhone;
        private bool? _sortEmail;
        private bool? _sortRole;
        private bool? _sortIsActive;
        private bool? _sortModified;
        private RelayCommand _runFilterCommand;
        private RelayCommand<string> _sortGridCommand;
        private RelayCommand<string> _navigationCommand;
        private RelayCommand<EmployeeDTO> _showDetailsCommand;
        #endregion

        #region Constructor
        /// <summary>
        /// Rules are configured first, then the lookup lists are copied from the model once; the
        /// messenger registration reloads the grid whenever an "Update Employees" notification is
        /// sent.
        /// </summary>
        public EmployeesMainViewModel(KioskModel model)
        {
            _model = model;
            ConfigureValidationRules();
            YesNoList = _model.YesNoList;
            EmployeeRoles = _model.Data.Metadata.EmployeeRoles;

            App.Messenger.Register("Update Employees", () => GetEmployees());
        }
        #endregion

        #region Overrides
        /// <summary>
        /// Each time the base class reports this view model as added, paging restarts at page 1 and
        /// a fresh load runs.
        /// </summary>
        public override void OnAdded()
        {
            Page = 1;
            GetEmployees();
        }
        #endregion

        #region Public       
        public List<EmployeeDTO> Employees
        {
            get { return _employees; }
            set
            {
                _employees = value;
                RaisePropertyChanged(() => Employees);
            }
        }
        public List<MetadataBaseDTO> EmployeeRoles { get; set; }
        public JArray YesNoList { get; set; }

        public int? Count
        {
            get { return _count; }
            set
            {
                _count = value;
                RaisePropertyChanged(() => Count);
            }
        }
        /// <summary>
        /// Writes the JumpPage backing field directly rather than through its setter, so the jump
        /// box follows the page without the range check and without a second load.
        /// </summary>
        public int? Page
        {
            get { return _page; }
            set
            {
                _page = value;
                RaisePropertyChanged(() => Page);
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
        /// <summary>
        /// Accepts only 1..MaxPage; null or out-of-range input is dropped with no load. Example:
        /// with MaxPage 3, typing 5 does nothing, while typing 2 sets Page 2 and loads it. With no
        /// matches MaxPage is 0, so every value is refused.
        /// </summary>
        public int? JumpPage
        {
            get { return _jumpPage; }
            set
            {
                if (value > 0 && value <= MaxPage)
                {
                    Page = value;
                    GetEmployees();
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
        /// <summary>
        /// Picking a role applies at once through RunFilter, unlike the text filters, which wait
        /// for RunFilterCommand.
        /// </summary>
        public MetadataBaseDTO FilterRole
        {
            get { return _filterRole; }
            set
            {
                _filterRole = value;
                RaisePropertyChanged(() => FilterRole);
                RunFilter();
            }
        }
        /// <summary>
        /// null means no active-state filter (see GetFilters for the clause each value produces);
        /// any change applies at once.
        /// </summary>
        public bool? FilterIsActive
        {
            get { return _filterIsActive; }
            set
            {
                _filterIsActive = value;
                RaisePropertyChanged(() => FilterIsActive);
                RunFilter();
            }
        }
        public ICommand RunFilterCommand
        {
            get
            {
                return _runFilterCommand ?? (_runFilterCommand = new RelayCommand(() =>
                {
                    // Ignored while a load is running, so repeated presses don't pile up requests.
                    if (IsBusy) return;

                    RunFilter();
                }));
            }
        }

        /// <summary>
        /// Each sort flag is tri-state: null is unsorted, false ascending and true descending, as
        /// read by GetSort. The equality check skips redundant change notifications.
        /// </summary>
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
        public bool? SortRole
        {
            get { return _sortRole; }
            set
            {
                if (_sortRole == value) return;

                _sortRole = value;
                RaisePropertyChanged(() => SortRole);
            }
        }
        public bool? SortIsActive
        {
            get { return _sortIsActive; }
            set
            {
                if (_sortIsActive == value) return;

                _sortIsActive = value;
                RaisePropertyChanged(() => SortIsActive);
            }
        }
        public bool? SortModified
        {
            get { return _sortModified; }
            set
            {
                if (_sortModified == value) return;

                _sortModified = value;
                RaisePropertyChanged(() => SortModified);
            }
        }
        public ICommand SortGridCommand
        {
            get
            {
                // The parameter is a column index as text, "0" to "5" in the order below. Every
                // other column's flag is cleared so only one sort is active, the clicked column's
                // own flag is left as it is, and the current page is kept.
                return _sortGridCommand ?? (_sortGridCommand = new RelayCommand<string>(index =>
                {
                    if (index != "0") SortName = null;
                    if (index != "1") SortPhone = null;
                    if (index != "2") SortEmail = null;
                    if (index != "3") SortRole = null;
                    if (index != "4") SortIsActive = null;
                    if (index != "5") SortModified = null;

                    GetEmployees();
                }));
            }
        }
        public ICommand NavigationCommand
        {
            get
            {
                return _navigationCommand ?? (_navigationCommand = new RelayCommand<string>(sign =>
                {
                    // Steps stay within 1..MaxPage; at either end, or for any other sign, the
                    // current page is simply reloaded.
                    if (sign == "+")
                        if (Page < MaxPage)
                        {
                            Page += 1;
                        }
                    if (sign == "-")
                        if (Page > 1)
                        {
                            Page -= 1;
                        }

                    GetEmployees();
                }));
            }
        }
        #endregion

        #region Private Methods

        private void GetEmployees()
        {
            // Set before dispatching so RunFilterCommand is refused from this moment on.
            IsBusy = true;

            // Numbers the request so that only the latest one writes the grid and clears IsBusy.
            int request = ++_request;
            // Queued on the UI dispatcher, which then starts the model call on a background task;
            // _page, the filters and the sort are read when that task runs, not when this method
            // was called.
            Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal,
                (Action) (() => Task.Factory.StartNew(() =>
                {
                    try
                    {
                        // count receives the total number of matches, starting from the shown one.
                        // Skip example: page 3 gives (3-1)*12 = 24, take 12.
                        int? count = _count;
                        var employees = _model.GetEmployeesForGrid(ref count, GetFilters(), GetSort(), (_page - 1)*_step,
                            _step);
                        // A newer request was made meanwhile: its load owns the grid.
                        if (request != _request) return;
                        Employees = employees;
                        _count = count;

                        // Ceiling division for the page count. Example: 25 matches with step 12
                        // give (25+11)/12 = 3 pages, and 0 matches give 0.
                        MaxPage = ((_count + _step - 1)/_step);
                        // Shown range example: page 3 with 30 matches gives FromItem 25 and
                        // UntilItem min(36, 30) = 30.
                        FromItem = (_page - 1)*_step + 1;
                        UntilItem = Math.Min((FromItem - 1 + _step).Value, _count.Value);
                        // _count was written directly and bypassed the Count setter, so the change
                        // is raised here.
                        RaisePropertyChanged(() => Count);
                    }
                    catch (Exception e)
                    {
                        // A failure leaves the previous grid, count and paging values in place and
                        // shows a toast instead.
                        Logger.WriteMessage("EmployeesMainViewModel.GetEmployees()", e);
                        _model.AddToast(ResourcesHelper.Get("Dict_Err_UnableToAccessServer"), ToastsTypes.FailToast);
                    }
                    finally
                    {
                        // A newer request owns IsBusy and will clear it.
                        if (request == _request)
                            IsBusy = false;
                    }
                })));
        }

        /// <summary>
        /// Builds an OData-style filter from the set filters joined with " and ", or null when none
        /// is set. Example: name Ann plus a role with Id 2 gives "contains(Name, 'Ann') and
        /// EmployeeRole eq 2".
        /// </summary>
        private string GetFilters()
        {
            List<string> filters = new List<string>();

            if (!string.IsNullOrEmpty(_filterName))
            {
                // Single quotes are doubled so a value like O'Neil stays inside the quoted literal
                // as 'O''Neil'.
                filters.Add(string.Format("contains(Name, '{0}')", _filterName.Replace("'", "''")));
            }
            if (!string.IsNullOrEmpty(_filterPhone))
            {
                filters.Add(string.Format("contains(PhoneNumber, '{0}')", _filterPhone.Replace("'", "''")));
            }
            if (!string.IsNullOrEmpty(_filterEmail))
            {
                filters.Add(string.Format("contains(Email, '{0}')", _filterEmail.Replace("'", "''")));
            }
            if (_filterRole != null)
            {
                filters.Add(string.Format("EmployeeRole eq {0}", _filterRole.Id));
            }
            // true adds "IsActive eq true", false adds "IsActive ne true", and null adds nothing.
            if (_filterIsActive ?? false)
            {
                filters.Add("IsActive eq true");
            }
            else if (!(_filterIsActive ?? true))
            {
                filters.Add("IsActive ne true");
            }

            return filters.Count == 0 ? null : string.Join(" and ", filters);
        }
        private void RunFilter()
        {
            // Back to page 1, because a narrower filter may leave fewer pages than the current
            // page number.
            Page = 1;
            GetEmployees();
        }

        /// <summary>
        /// Returns the first set flag in the fixed order Name, Phone, Email, Role, IsActive,
        /// Modified, as a field name followed by " desc" when the flag is true, e.g. "Email desc";
        /// returns null when no column is sorted.
        /// </summary>
        private string GetSort()
        {
            if (SortName != null)
                return string.Format("Name{0}", SortName ?? false ? " desc" : "");
            if (SortPhone != null)
                return string.Format("PhoneNumber{0}", SortPhone ?? false ? " desc" : "");
            if (SortEmail != null)
                return string.Format("Email{0}", SortEmail ?? false ? " desc" : "");
            if (SortRole != null)
                return string.Format("EmployeeRole{0}", SortRole ?? false ? " desc" : "");
            if (SortIsActive != null)
                return string.Format("IsActive{0}", SortIsActive ?? false ? " desc" : "");
            if (SortModified != null)
                return string.Format("ModifiedDateTime{0}", SortModified ?? false ? " desc" : "");
            return null;
        }
        #endregion

        #region Show Details

        public ICommand ShowDetailsCommand
        {
            get
            {
                return _showDetailsCommand ?? (_showDetailsCommand = new RelayCommand<EmployeeDTO>(employee =>
                {
                    // A null employee still opens the slider, with a null EntityId.
                    App.Messenger.NotifyColleagues("Open Slider",
                        new SliderDTO {
                            Type = SliderTypes.EmployeeDetails,
                            EntityId = employee?.Id
                });
                }));
            }
        }
        #endregion

        #region Helpers
        /// <summary>
        /// Runs every configured rule; on failure the combined result text is shown as a failure
        /// toast and false is returned.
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
        #endregion

        #region Validation
        private void ConfigureValidationRules()
        {

        }
        #endregion
    }
}
