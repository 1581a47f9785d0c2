/*
 * Backs a screen for merging two employee records: the user searches a "from" list and an "into"
 * list, picks one employee on each side, edits a combined record and submits the merge. Searching,
 * loading a picked employee and merging each run on their own lazily created BackgroundWorker, and
 * each command starts its worker only when that worker is idle. Once both sides are loaded,
 * GetEmployee builds MergeEmployee from the into employee's fields, falling back to the from
 * employee's. Name, Email, AllowTopGo and DateOfBirth expose that record for editing and
 * validation. MergeCommand validates it, serializes it and passes it with both ids to the model,
 * after which all selections and searches are cleared.
 */
using MvvmFoundation.Wpf;
using MvvmValidation;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using RenvoVel.Helpers;
using RenvoVel.Model;
using System.Net.Http;
using Newtonsoft.Json.Linq;
using System.Resources;
using Newtonsoft.Json;
using RenvoVel.View;

namespace RenvoVel.ViewModel
{
    class EmployeesMergeViewModel : ValidatableViewModelBase
    {
        BackgroundWorker _workerGetEmployees;
        BackgroundWorker _workerGetEmployee;
        BackgroundWorker _workerMergeEmployees;

        List<EmployeeDTO> _fromEmployees;
        List<EmployeeDTO> _intoEmployees;
        EmployeeDTO _fromEmployee;
        string _searchFromEmp = string.Empty;
        Int32 _searchFromCount = 0;
        Int32 _searchFromTotal = 0;
        Boolean? _isSearchFromBusy = null;
        EmployeeDTO _intoEmployee;
        string _searchIntoEmp = string.Empty;
        Int32 _searchIntoCount = 0;
        Int32 _searchIntoTotal = 0;
        Boolean? _isSearchIntoBusy = null;
        EmployeeDTO _mergeEmployee;
        RelayCommand<EmployeeDTO> _showDetailsCommand;
        RelayCommand<String> _searchEmployeeCommand;
        RelayCommand<Object> _addMergeCommand;
        RelayCommand _clearCommand;
        RelayCommand<String> _mergeCommand;

        /// <summary>
        /// Validation rules are registered before any record exists; they read through the wrapper
        /// properties, which return null while MergeEmployee is unset. Role and gender choices are
        /// copied once from the model's metadata.
        /// </summary>
        public EmployeesMergeViewModel(KioskModel model)
        {
            _model = model;

            ConfigureValidationRules();

            EmployeeRoles = _model.Data.Metadata.EmployeeRoles;
            Genders = _model.Data.Metadata.Genders;
        }

        public override void OnAdded()
        {
            
        }

        /// <summary>
        /// Created on first use with a single DoWork handler, which passes the worker argument
        /// ("from" or "into") to GetEmployees. One worker serves both sides, so a search on one
        /// side is ignored while a search on the other is still running.
        /// </summary>
        BackgroundWorker WorkerGetEmployees
        {
            get
            {
                if (_workerGetEmployees == null)
                {
                    _workerGetEmployees = new BackgroundWorker();
                    _workerGetEmployees.DoWork += (sender, args) =>
                    {
                        GetEmployees((string)args.Argument);
                    };
                }
                return _workerGetEmployees;
            }
        }

        /// <summary>
        /// Lazily created worker that hands its argument, a two-item indexable object of side name
        /// and picked employee, to GetEmployee.
        /// </summary>
        BackgroundWorker WorkerGetEmployee
        {
            get
            {
                if (_workerGetEmployee == null)
                {
                    _workerGetEmployee = new BackgroundWorker();
                    _workerGetEmployee.DoWork += (sender, args) =>
                    {
                        GetEmployee(args.Argument);
                    };
                }
                return _workerGetEmployee;
            }
        }

        /// <summary>
        /// Lazily created worker that hands the JObject built by MergeCommand to MergeEmployees.
        /// </summary>
        BackgroundWorker WorkerMergeEmployees
        {
            get
            {
                if (_workerMergeEmployees == null)
                {
                    _workerMergeEmployees = new BackgroundWorker();
                    _workerMergeEmployees.DoWork += (sender, args) =>
                    {
                        MergeEmployees(args.Argument);
                    };
                }
                return _workerMergeEmployees;
            }
        }

        public List<EmployeeDTO> FromEmployees
        {
            get
            {
                return _fromEmployees;
            }
            set
            {
                _fromEmployees = value;
                RaisePropertyChanged(() => FromEmployees);
            }
        }

        public List<EmployeeDTO> IntoEmployees
        {
            get
            {
                return _intoEmployees;
            }
            set
            {
                _intoEmployees = value;
                RaisePropertyChanged(() => IntoEmployees);
            }
        }

        public List<MetadataBaseDTO> EmployeeRoles { get; set; }
        public List<MetadataBaseDTO> Genders { get; set; }

        public EmployeeDTO FromEmployee
        {
            get
            {
                return _fromEmployee;
            }
            set
            {
                _fromEmployee = value;
                RaisePropertyChanged(() => FromEmployee);
            }
        }

        public string SearchFromEmp
        {
            get
            {
                return _searchFromEmp;
            }
            set
            {
                _searchFromEmp = value;
                RaisePropertyChanged(() => SearchFromEmp);
            }
        }

        public Int32 SearchFromCount
        {
            get
            {
                return _searchFromCount;
            }
            set
            {
                // Equal values return early, so bindings are not notified of repeated counts.
                if (_searchFromCount == value) return;
                _searchFromCount = value;
                RaisePropertyChanged(() => SearchFromCount);
            }
        }

        public Int32 SearchFromTotal
        {
            get
            {
                return _searchFromTotal;
            }
            set
            {
                if (_searchFromTotal == value) return;
                _searchFromTotal = value;
                RaisePropertyChanged(() => SearchFromTotal);
            }
        }

        public Boolean? IsSearchFromBusy
        {
            get
            {
                return _isSearchFromBusy;
            }
            set
            {
                if (_isSearchFromBusy == value) return;
                _isSearchFromBusy = value;
                RaisePropertyChanged(() => IsSearchFromBusy);
            }
        }

        public EmployeeDTO IntoEmployee
        {
            get
            {
                return _intoEmployee;
            }
            set
            {
                _intoEmployee = value;
                RaisePropertyChanged(() => IntoEmployee);
            }
        }

        public string SearchIntoEmp
        {
            get
            {
                return _searchIntoEmp;
            }
            set
            {
                _searchIntoEmp = value;
                RaisePropertyChanged(() => SearchIntoEmp);
            }
        }

        public Int32 SearchIntoCount
        {
            get
            {
                return _searchIntoCount;
            }
            set
            {
                if (_searchIntoCount == value) return;
                _searchIntoCount = value;
                RaisePropertyChanged(() => SearchIntoCount);
            }
        }

        public Int32 SearchIntoTotal
        {
            get
            {
                return _searchIntoTotal;
            }
            set
            {
                if (_searchIntoTotal == value) return;
                _searchIntoTotal = value;
                RaisePropertyChanged(() => SearchIntoTotal);
            }
        }

        public Boolean? IsSearchIntoBusy
        {
            get
            {
                return _isSearchIntoBusy;
            }
            set
            {
                if (_isSearchIntoBusy == value) return;
                _isSearchIntoBusy = value;
                RaisePropertyChanged(() => IsSearchIntoBusy);
            }
        }

        /// <summary>
        /// Replacing the record raises change notifications for every wrapper property that reads
        /// from it, and resets the validator so errors from the previous record do not stay
        /// visible.
        /// </summary>
        public EmployeeDTO MergeEmployee
        {
            get
            {
                return _mergeEmployee;
            }
            set
            {
                _mergeEmployee = value;
                RaisePropertyChanged(() => MergeEmployee);
                RaisePropertyChanged(() => DateOfBirth);
                RaisePropertyChanged(() => Name);
                RaisePropertyChanged(() => Email);
                RaisePropertyChanged(() => AllowTopGo);
                Validator.Reset();
            }
        }

        /// <summary>
        /// Exposes only the date part of the stored offset. The setter stores the picked date as
        /// midnight with a zero offset, so picking 12 March gives 12 March 00:00 +00:00.
        /// </summary>
        public DateTime? DateOfBirth
        {
            get
            {
                return _mergeEmployee != null && _mergeEmployee.DateOfBirth.HasValue ? _mergeEmployee.DateOfBirth.Value.Date : (DateTime?)null;
            }
            set
            {
                // The setter dereferences the record directly, so it is only valid while
                // MergeEmployee is set.
                _mergeEmployee.DateOfBirth = value.HasValue ? new DateTimeOffset(value.Value, TimeSpan.Zero) : (DateTimeOffset?)null;
                RaisePropertyChanged(() => DateOfBirth);

                Validator.Validate(() => DateOfBirth);
            }
        }

        public string Name
        {
            get
            {
                return _mergeEmployee != null ? _mergeEmployee.Name : null;
            }
            set
            {
                _mergeEmployee.Name = value;
                RaisePropertyChanged(() => Name);

                Validator.Validate(() => Name);
            }
        }

        public string Email
        {
            get
            {
                return _mergeEmployee != null ? _mergeEmployee.Email : null;
            }
            set
            {
                _mergeEmployee.Email = value;
                RaisePropertyChanged(() => Email);

                Validator.Validate(() => Email);
                // AllowTopGo's rule depends on Email, so changing the email revalidates both.
                Validator.Validate(() => AllowTopGo);
            }
        }

        /// <summary>
        /// Reads and writes the record's IsActive flag; its validation rule requires a valid email
        /// whenever it is true.
        /// </summary>
        public Boolean? AllowTopGo
        {
            get
            {
                return _mergeEmployee != null ? _mergeEmployee.IsActive : null;
            }
            set
            {
                _mergeEmployee.IsActive = value;
                RaisePropertyChanged(() => AllowTopGo);

                Validator.Validate(() => AllowTopGo);
            }
        }

        /// <summary>
        /// Runs on the worker thread. The argument picks which side's search text is sent and which
        /// list, counters and busy flag receive the result.
        /// </summary>
        private void GetEmployees(String str)
        {
            const Int32 maxCount = 100;
            // Filled by the model with the full number of matches, which can be larger than the
            // number of rows returned.
            Int32? total = 0;

            if (str == "from")
            {
                FromEmployees = _model.GetEmployeesList(out total, SearchFromEmp, maxCount);
                SearchFromTotal = (Int32)total;
                // The shown count is the smaller of the total and the cap: a total of 250 shows
                // 100 of 250, a total of 37 shows 37 of 37.
                SearchFromCount = ((Int32)total < maxCount) ? (Int32)total : maxCount;
                IsSearchFromBusy = false;
            }
            else if (str == "into")
            {
                IntoEmployees = _model.GetEmployeesList(out total, SearchIntoEmp, maxCount);
                SearchIntoTotal = (Int32)total;
                SearchIntoCount = ((Int32)total < maxCount) ? (Int32)total : maxCount;
                IsSearchIntoBusy = false;
            }
        }

        /// <summary>
        /// The argument is read dynamically: index 0 is the side name and index 1 is an object
        /// whose Id is cast to Guid. The employee is reloaded from the model by that id rather than
        /// taken from the search row.
        /// </summary>
        private void GetEmployee(dynamic obj)
        {
            if (obj[0] == "from")
            {
                FromEmployee = _model.GetEmployee((Guid)obj[1].Id);
            }
            else if (obj[0] == "into")
            {
                IntoEmployee = _model.GetEmployee((Guid)obj[1].Id);
            }

            // Picking an employee empties that side's search box and result list.
            ClearEmployeeSearch(obj[0]);

            // The combined record is built only when both sides are loaded. Picking a new employee
            // on either side afterwards rebuilds it and discards any edits.
            if (FromEmployee != null && IntoEmployee != null)
            {
                // Each field takes the into employee's value and falls back to the from employee's
                // value only when that value is null. Comments are joined instead: into "A" and
                // from "B" give "A", a newline, then "B", while an empty into comment gives just
                // "B". IsActive is always taken from the into employee.
                MergeEmployee = new EmployeeDTO
                {
                    Name = IntoEmployee.Name != null ? IntoEmployee.Name : FromEmployee.Name,
                    PhoneNumber = IntoEmployee.PhoneNumber != null ? IntoEmployee.PhoneNumber : FromEmployee.PhoneNumber,
                    GenderDTO = IntoEmployee.GenderDTO != null ? IntoEmployee.GenderDTO : FromEmployee.GenderDTO,
                    Email = IntoEmployee.Email != null ? IntoEmployee.Email : FromEmployee.Email,
                    Role = IntoEmployee.Role != null ? IntoEmployee.Role : FromEmployee.Role,
                    DateOfBirth = IntoEmployee.DateOfBirth != null ? IntoEmployee.DateOfBirth : FromEmployee.DateOfBirth,
                    Comments = String.IsNullOrEmpty(IntoEmployee.Comments) ? FromEmployee.Comments : IntoEmployee.Comments + Environment.NewLine + FromEmployee.Comments,
                    IsActive = IntoEmployee.IsActive,
                    Facebook = IntoEmployee.Facebook != null ? IntoEmployee.Facebook : FromEmployee.Facebook,
                    GooglePlus = IntoEmployee.GooglePlus != null ? IntoEmployee.GooglePlus : FromEmployee.GooglePlus,
                    Twitter = IntoEmployee.Twitter != null ? IntoEmployee.Twitter : FromEmployee.Twitter,
                    Instagram = IntoEmployee.Instagram != null ? IntoEmployee.Instagram : FromEmployee.Instagram,
                    Address = IntoEmployee.Address != null ? IntoEmployee.Address : FromEmployee.Address,
                    City = IntoEmployee.City != null ? IntoEmployee.City : FromEmployee.City,
                    State = IntoEmployee.State != null ? IntoEmployee.State : FromEmployee.State,
                    ZipCode = IntoEmployee.ZipCode != null ? IntoEmployee.ZipCode : FromEmployee.ZipCode,
                    Permissions = IntoEmployee.Permissions != null ? IntoEmployee.Permissions : FromEmployee.Permissions
                };
            }
        }

        /// <summary>
        /// Runs on the worker thread. Reads the four properties of the JObject built by
        /// MergeCommand, sends the merge to the model, then clears both selections, the combined
        /// record and both searches.
        /// </summary>
        private void MergeEmployees(dynamic obj)
        {
            Guid fromId = obj.FromId;
            Guid intoId = obj.IntoId;
            JObject entity = obj.Entity;
            bool isEdit = obj.IsEdit;

            _model.Merge(fromId, intoId, entity, SliderTypes.EmployeeDetails);

            FromEmployee = null;
            IntoEmployee = null;
            MergeEmployee = null;

            ClearEmployeeSearch("from,into");
            // Releases the busy state that MergeCommand set before starting this worker.
            IsBusy = false;

            // When the command parameter was "edit", the details slider is opened for the
            // surviving into employee once the merge is done.
            if (isEdit)
            {
                App.Messenger.NotifyColleagues("Open Slider", new SliderDTO { Type = SliderTypes.EmployeeDetails, EntityId = intoId });
            }
        }

        public ICommand ShowDetailsCommand
        {
            get
            {
                // A null parameter is sent on as a null EntityId.
                return _showDetailsCommand ?? (_showDetailsCommand = new RelayCommand<EmployeeDTO>(employee =>
                {
                    // Opens the employee's details slider, as the employees grid does.
                    App.Messenger.NotifyColleagues("Open Slider", new SliderDTO { Type = SliderTypes.EmployeeDetails, EntityId = employee?.Id });
                }));
            }
        }

        public ICommand SearchEmployeeCommand
        {
            get
            {
                return _searchEmployeeCommand ?? (_searchEmployeeCommand = new RelayCommand<String>(str =>
                {
                    // A search runs only for a known side whose search text is not empty.
                    if ((str == "from" && SearchFromEmp != string.Empty) ||
                          (str == "into" && SearchIntoEmp != string.Empty))
                    {
                        if (!WorkerGetEmployees.IsBusy)
                        {
                            WorkerGetEmployees.RunWorkerAsync(str);
                        }
                    }
                }));
            }
        }

        public ICommand AddMergeCommand
        {
            get
            {
                // The parameter is passed through unchanged; GetEmployee expects the side name at
                // index 0 and the picked employee at index 1.
                return _addMergeCommand ?? (_addMergeCommand = new RelayCommand<object>(obj =>
                {
                    if (!WorkerGetEmployee.IsBusy)
                    {
                        WorkerGetEmployee.RunWorkerAsync(obj);
                    }
                }));
            }
        }

        public ICommand ClearCommand
        {
            get
            {
                // Clears both sides and the combined record in one step. The MergeEmployee setter
                // also resets validation.
                return _clearCommand ?? (_clearCommand = new RelayCommand(() =>
                {
                    IntoEmployee = null;
                    FromEmployee = null;
                    MergeEmployee = null;

                    ClearEmployeeSearch("from,into");
                }));
            }
        }

        public ICommand MergeCommand
        {
            get
            {
                // The steps run in order: both sides must be picked, they must be different
                // employees, and the combined record must pass every rule before anything is sent.
                return _mergeCommand ?? (_mergeCommand = new RelayCommand<string>(obj =>
                {
                    if (IntoEmployee == null || FromEmployee == null)
                    {
                        return;
                    }

                    if (IntoEmployee.Id == FromEmployee.Id)
                    {
                        // Choosing the same employee on both sides shows a failure toast and
                        // stops.
                        _model.AddToast(ResourcesHelper.Get("Dict_CannotMergeSameObject"), ToastsTypes.FailToast);
                        return;
                    }

                    if (IsValid() == false)
                    {
                        return;
                    }

                    // The edited record is converted to the server shape, with the into employee
                    // passed in alongside it.
                    JObject entity = MergeEmployee.ToServerModel(IntoEmployee);

                    // The ids and the edit flag travel with the entity in one JObject because the
                    // worker receives a single argument; MergeEmployees reads these property names
                    // back.
                    var employeeObj = JObject.FromObject(
                        new
                        {
                            FromId = FromEmployee.Id,
                            IntoId = IntoEmployee.Id,
                            Entity = entity,
                            IsEdit = obj == "edit"
                        });

                    // A merge still in progress blocks a second one; IsBusy is set before the
                    // worker starts and cleared at the end of MergeEmployees.
                    if (!WorkerMergeEmployees.IsBusy)
                    {
                        IsBusy = true;
                        WorkerMergeEmployees.RunWorkerAsync(employeeObj);
                    }
                }));
            }
        }

        /// <summary>
        /// Matches with Contains, so "from,into" clears both sides. Lists are replaced with new
        /// empty lists rather than set to null.
        /// </summary>
        void ClearEmployeeSearch(String str)
        {
            if (str.Contains("from"))
            {
                SearchFromEmp = string.Empty;
                FromEmployees = new List<EmployeeDTO>();
                SearchFromCount = 0;
                SearchFromTotal = 0;
            }
            if (str.Contains("into"))
            {
                SearchIntoEmp = string.Empty;
                IntoEmployees = new List<EmployeeDTO>();
                SearchIntoCount = 0;
                SearchIntoTotal = 0;
            }
        }

        /// <summary>
        /// Runs every registered rule; when any fails, a failure toast is shown unless showMsg is
        /// false.
        /// </summary>
        bool IsValid(bool showMsg = true)
        {
            ValidationResult result = Validator.ValidateAll();
            if (!result.IsValid)
            {
                if (showMsg)
                {
                    _model.AddToast(ResourcesHelper.Get("Dict_FixValidationErrors"), ToastsTypes.FailToast);
                }

                return false;
            }
            return true;
        }

        void ConfigureValidationRules()
        {
            #region Name

            // Name must be present.
            Validator.AddRequiredRule(() => Name, string.Format(ResourcesHelper.Get("Dict_Valid_IsRequired"), ResourcesHelper.Get("Dict_Name")));

            #endregion Name

            #region Email

            Validator.AddRule(() => Email, () =>
            {
                if (!String.IsNullOrEmpty(Email))
                    return RuleResult.Assert(System.Text.RegularExpressions.Regex.IsMatch(Email, @"^[_a-zA-Z0-9-]+(\.[_a-zA-Z0-9-]+)*@[a-zA-Z0-9-]+(\.[a-zA-Z0-9-]+)*(\.[a-zA-Z]{2,})$"), ResourcesHelper.Get("Dict_Valid_Email"));
                else
                    return RuleResult.Valid();
            });

            // Setting AllowTopGo to true makes email effectively required: an empty email or one
            // that fails its own rule makes this rule fail.
            Validator.AddRule(() => AllowTopGo, () =>
            {
                if (AllowTopGo == true)
                {
                    if (String.IsNullOrEmpty(Email) || !Validator.Validate(() => Email).IsValid)
                    {
                        return RuleResult.Invalid(ResourcesHelper.Get("Dict_Valid_Email"));
                    }
                }

                return RuleResult.Valid();
            });

            #endregion Email

            #region Date of birth

            // No date is valid. A given date must be strictly before today, so today's date fails,
            // and the message shows today's date in the resource format.
            Validator.AddRule(() => DateOfBirth,
                () =>
                {
                    if (!DateOfBirth.HasValue) return RuleResult.Valid();

                    string msg = string.Format(ResourcesHelper.Get("Dict_Valid_DateMustBeEarlierThen"), DateTime.Today.ToString(ResourcesHelper.Get("Dict_Date_DateTime6")));

                    return RuleResult.Assert(DateOfBirth < DateTime.Today, msg);
                });
            #endregion Date of birth
        }
    }
}
