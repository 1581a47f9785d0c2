/*
 * Backs a WPF slider panel that creates a new employee or edits an existing one, with every bound
 * property reading and writing straight through to an EmployeeDTO. Init must run before each
 * showing: it builds a blank record or fetches one by id, and keeps a second DTO, orgEmployee, as
 * the baseline for change checks. The save command validates the form, compares the record against
 * that baseline, then runs SaveEmployee on a BackgroundWorker, which posts or puts the record and
 * closes the slider on the UI thread. Closing with unsaved or invalid edits asks the user first.
 * Permissions reach employee through a messenger handler, and two commands open the audit and
 * permissions sliders through messages.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq.Expressions;
using System.Text.RegularExpressions;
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
    internal class EmployeeDetailsViewModel : ValidatableViewModelBase
    {
        /// <summary>
        /// employee is the record the form edits. orgEmployee is the comparison baseline set by
        /// Init; for a new employee it is a blank DTO.
        /// </summary>
        private EmployeeDTO employee, orgEmployee;
        /// <summary>
        /// Stays null until the first save, then is reused by every later save of this view model.
        /// </summary>
        private BackgroundWorker _workerSaveEmployee;
        private string _picture;
        private RelayCommand _saveEmployeeCommand, _auditSliderCommand, _permissionsSliderCommand;

        /// <summary>
        /// Runs once per view model. Init then runs for each record shown, so anything set up here
        /// is shared across records.
        /// </summary>
        public EmployeeDetailsViewModel(KioskModel model)
        {
            _model = model;

            // The gender and role choices are read from model metadata once, at construction, and
            // are not refreshed by Init.
            Genders = _model.Data.Metadata.Genders;
            EmployeeRoles = _model.Data.Metadata.EmployeeRoles;

            // Rules are added once here. Adding them again in Init would attach duplicate rules to
            // the same properties.
            ConfigureValidationRules();

            employee = new EmployeeDTO();

            // The lambda reads the employee field when a message arrives, not when it is
            // registered. A permissions string therefore lands on whichever record Init loaded
            // last, not on the blank DTO created just above.
            App.Messenger.Register<string>("Update Employee Permissions",
                x =>
                {
                    employee.Permissions = x;
                });
        }

        /// <summary>
        /// Replaces both DTOs on every call, so nothing from the previous record survives. A null
        /// id starts a new record marked IsNew; any other id fetches the record from the model.
        /// </summary>
        public void Init(Guid? employeeId = null, object sliderParams = null)
        {
            employee = new EmployeeDTO();
            orgEmployee = new EmployeeDTO();

            if (employeeId == null)
            {
                Header = ResourcesHelper.Get("Dict_NewEmployee");
                employee.IsNew = true;
            }
            else if (employeeId != null)
            {
                Header = ResourcesHelper.Get("Dict_EditDetails");
                employee = _model.GetEmployee(employeeId.Value);
                // Fills orgEmployee from the fetched record so later edits to employee can be
                // compared against it and passed to ToServerModel.
                SerializerHelper.Map(employee, orgEmployee);
            }

            // Bindings must be told about every property because the whole employee object was
            // swapped out, not set through the setters. The picture is refreshed separately
            // because it is not in that list.
            RaiseProperties();
            SetPicture();

            // Clears earlier validation results so a newly opened form shows no errors left over
            // from the last record.
            Validator.Reset();
            // Clears any busy flag left over from an earlier session of this shared view model.
            IsBusy = false;
        }

        /// <summary>
        /// SaveEmployee runs inside DoWork on a thread-pool thread, so any UI work inside it has to
        /// go through the dispatcher.
        /// </summary>
        private BackgroundWorker WorkerSaveEmployee
        {
            get
            {
                if (_workerSaveEmployee == null)
                {
                    _workerSaveEmployee = new BackgroundWorker();
                    _workerSaveEmployee.DoWork += (sender, args) => { SaveEmployee(); };
                }
                return _workerSaveEmployee;
            }
        }

        public string Header { get; set; }

        public string Picture
        {
            get => _picture;
            set
            {
                _picture = value;
                RaisePropertyChanged(() => Picture);
            }
        }

        public string Name
        {
            get => employee.Name;
            set
            {
                employee.Name = value;
                RaisePropertyChanged(() => Name);
                Validator.Validate(() => Name);
            }
        }

        /// <summary>
        /// The view binds a long, while the DTO stores int; the cast narrows the value and passes
        /// null through as null.
        /// </summary>
        public long? Gender
        {
            get => employee.Gender;
            set
            {
                // The female placeholder picture is chosen only in Init, so changing gender here
                // does not swap the placeholder.
                employee.Gender = (int?)value;
                RaisePropertyChanged(() => Gender);
            }
        }

        public string PhoneNumber
        {
            get => employee.PhoneNumber;
            set
            {
                employee.PhoneNumber = value;
                RaisePropertyChanged(() => PhoneNumber);
            }
        }

        public string Email
        {
            get => employee.Email;
            set
            {
                employee.Email = value;
                RaisePropertyChanged(() => Email);
                Validator.Validate(() => Email);
                Validator.Validate(() => AllowTopGo);
            }
        }

        /// <summary>
        /// Edits the DTO's IsActive flag. The Email setter also revalidates this property.
        /// </summary>
        public bool? AllowTopGo
        {
            get => employee.IsActive;
            set
            {
                employee.IsActive = value;
                RaisePropertyChanged(() => AllowTopGo);
                Validator.Validate(() => AllowTopGo);
            }
        }

        public MetadataBaseDTO SelectedRole
        {
            get => employee.Role;
            set
            {
                employee.Role = value;
                // Picking a role resets permissions to "N" plus the role value, filled with "N" to the
                // full permission length (role Value "YR" gives "NYRN...N"). This replaces anything
                // set in the permissions panel. Clearing the role keeps the previous string.
                if (employee.Role != null)
                {
                    employee.Permissions = ("N" + employee.Role.Value).PadRight(PermissionTypes.PermissionsLength, 'N');
                }
                RaisePropertyChanged(() => SelectedRole);
                Validator.Validate(() => SelectedRole);
            }
        }

        /// <summary>
        /// The getter drops the time of day. The setter stores the picked value with a zero offset,
        /// so the stored value keeps the chosen calendar date.
        /// </summary>
        public DateTime? DateOfBirth
        {
            get => employee.DateOfBirth?.Date;
            set
            {
                if (value == null)
                    employee.DateOfBirth = null;
                else
                    employee.DateOfBirth = new DateTimeOffset(value.Value, TimeSpan.Zero);
                // Age is derived from the date of birth, so its binding has to be notified as
                // well.
                RaisePropertyChanged(() => DateOfBirth);
                RaisePropertyChanged(() => Age);
                Validator.Validate(() => DateOfBirth);
            }
        }

        /// <summary>
        /// Counts whole years up to today. Example: born in June, and today is March of the year 24
        /// years later; 24 is reduced to 23 because this year's birthday has not yet come. Results
        /// outside 1 to 149 become null, so children under one year old and future dates show no
        /// age.
        /// </summary>
        public int? Age
        {
            get
            {
                if (employee.DateOfBirth == null) return null;
                var date = employee.DateOfBirth.Value.DateTime;
                var age = DateTime.Today.Year - date.Year;
                if (DateTime.Today < date.AddYears(age)) age--;
                return age > 0 && age < 150 ? age : (int?)null;
            }
        }

        public string Comments
        {
            get => employee.Comments;
            set
            {
                employee.Comments = value;
                RaisePropertyChanged(() => Comments);
            }
        }

        public string Facebook
        {
            get => employee.Facebook;
            set
            {
                employee.Facebook = value;
                RaisePropertyChanged(() => Facebook);
            }
        }

        public string GooglePlus
        {
            get => employee.GooglePlus;
            set
            {
                employee.GooglePlus = value;
                RaisePropertyChanged(() => GooglePlus);
            }
        }

        public string Twitter
        {
            get => employee.Twitter;
            set
            {
                employee.Twitter = value;
                RaisePropertyChanged(() => Twitter);
            }
        }

        public string Instagram
        {
            get => employee.Instagram;
            set
            {
                employee.Instagram = value;
                RaisePropertyChanged(() => Instagram);
            }
        }

        public string Street
        {
            get => employee.Address;
            set
            {
                employee.Address = value;
                RaisePropertyChanged(() => Street);
            }
        }

        public string City
        {
            get => employee.City;
            set
            {
                employee.City = value;
                RaisePropertyChanged(() => City);
            }
        }

        public string State
        {
            get => employee.State;
            set
            {
                employee.State = value;
                RaisePropertyChanged(() => State);
            }
        }

        public string ZipCode
        {
            get => employee.ZipCode;
            set
            {
                employee.ZipCode = value;
                RaisePropertyChanged(() => ZipCode);
            }
        }

        public List<MetadataBaseDTO> Genders { get; set; }
        public List<MetadataBaseDTO> EmployeeRoles { get; set; }

        /// <summary>
        /// IsValid(false) runs every rule without showing the error toast. A failed rule or a
        /// record that differs from its baseline opens a yes/no prompt; otherwise the slider closes
        /// at once.
        /// </summary>
        public override void OnClosing()
        {
            if (!IsValid(false) || !EqualityHelper.EmployeeEqualityComparer.Instance.Equals(employee, orgEmployee))
            {
                DialogService.ShowMessageYesNo(ResourcesHelper.Get("Dict_MSG_DiscardChanges"), DiscardChanges);
                return;
            }
            _model.CloseSlider();
        }

        /// <summary>
        /// Closes only on an explicit yes. A null dialog result counts as no, so the panel stays
        /// open.
        /// </summary>
        private void DiscardChanges(DialogDTO obj)
        {
            if (obj != null && obj.Result)
            {
                _model.CloseSlider();
            }
        }

        /// <summary>
        /// Called by Init after a record swap. Any new bound property whose value comes from
        /// employee needs a line here, or it will show stale data after a reload.
        /// </summary>
        private void RaiseProperties()
        {
            RaisePropertyChanged(() => Header);
            RaisePropertyChanged(() => Name);
            RaisePropertyChanged(() => Gender);
            RaisePropertyChanged(() => PhoneNumber);
            RaisePropertyChanged(() => Email);
            RaisePropertyChanged(() => SelectedRole);
            RaisePropertyChanged(() => AllowTopGo);
            RaisePropertyChanged(() => DateOfBirth);
            RaisePropertyChanged(() => Age);
            RaisePropertyChanged(() => Comments);
            RaisePropertyChanged(() => Facebook);
            RaisePropertyChanged(() => GooglePlus);
            RaisePropertyChanged(() => Twitter);
            RaisePropertyChanged(() => Instagram);
            RaisePropertyChanged(() => Street);
            RaisePropertyChanged(() => City);
            RaisePropertyChanged(() => State);
            RaisePropertyChanged(() => ZipCode);
        }

        /// <summary>
        /// Runs on the worker thread. ToServerModel receives the baseline as well as the edited
        /// record. IsNew picks between posting a new record and putting changes to the existing Id.
        /// </summary>
        private void SaveEmployee()
        {
            try
            {
                var employeeJObjectModel = employee.ToServerModel(orgEmployee);

                if (employee.IsNew == true)
                {
                    _model.PostEmployee(employeeJObjectModel);
                }
                else
                {
                    _model.PutEmployee(employee.Id, employeeJObjectModel);
                }
                // Closing the slider touches the UI, so it is queued on the dispatcher instead of
                // running on the worker thread. The "Update Employees" argument goes with the
                // close.
                Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() =>
                {
                    _model.CloseSlider("Update Employees");
                }));
            }
            catch (Exception e)
            {
                Logger.WriteMessage("EmployeeDetailsViewModel.SaveEmployee()", e);
                _model.AddToast(ResourcesHelper.Get("Dict_Err_UnableToAccessServer"), ToastsTypes.FailToast);
            }
            finally
            {
                // Runs after success and after failure, so the form is never left busy after a
                // save attempt.
                IsBusy = false;
            }
        }

        /// <summary>
        /// A stored picture name is loaded from the "employeesimages" storage at 140 by 140.
        /// Without one, a built-in image string is used: one for female, and the other for every
        /// other gender, including none.
        /// </summary>
        private void SetPicture()
        {
            if (employee.Picture != null)
            {
                Picture = _model.GetImageFromStorage("employeesimages", employee.Picture, 140, 140);
            }
            else if (employee.Gender == GenderTypes.Female)
            {
                Picture = @"iVBORw0KGgoAAAANSUhEUgAAAEwAAABMCAYAAADHl1ErAAAAGXRFWHRTb2Z0d2FyZQBBZG9iZSBJbWFnZVJlYWR5ccllPAAAAyJpVFh0WE1MOmNvbS5hZG9iZS54bXAAAAAAADw/eHBhY2tldCBiZWdpbj0i77u/IiBpZD0iVzVNME1wQ2VoaUh6cmVTek5UY3prYzlkIj8+IDx4OnhtcG1ldGEgeG1sbnM6eD0iYWRvYmU6bnM6bWV0YS8iIHg6eG1wdGs9IkFkb2JlIFhNUCBDb3JlIDUuMy1jMDExIDY2LjE0NTY2MSwgMjAxMi8wMi8wNi0xNDo1NjoyNyAgICAgICAgIj4gPHJkZjpSREYgeG1sbnM6cmRmPSJodHRwOi8vd3d3LnczLm9yZy8xOTk5LzAyLzIyLXJkZi1zeW50YXgtbnMjIj4gPHJkZjpEZXNjcmlwdGlvbiByZGY6YWJvdXQ9IiIgeG1sbnM6eG1wPSJodHRwOi8vbnMuYWRvYmUuY29tL3hhcC8xLjAvIiB4bWxuczp4bXBNTT0iaHR0cDovL25zLmFkb2JlLmNvbS94YXAvMS4wL21tLyIgeG1sbnM6c3RSZWY9Imh0dHA6Ly9ucy5hZG9iZS5jb20veGFwLzEuMC9zVHlwZS9SZXNvdXJjZVJlZiMiIHhtcDpDcmVhdG9yVG9vbD0iQWRvYmUgUGhvdG9zaG9wIENTNiAoV2luZG93cykiIHhtcE1NOkluc3RhbmNlSUQ9InhtcC5paWQ6N0E1REM2OEU3RUU5MTFFNDk4QzZGMDdCOEEzN0QyNjIiIHhtcE1NOkRvY3VtZW50SUQ9InhtcC5kaWQ6N0E1REM2OEY3RUU5MTFFNDk4QzZGMDdCOEEzN0QyNjIiPiA8eG1wTU06RGVyaXZlZEZyb20gc3RSZWY6aW5zdGFuY2VJRD0ieG1wLmlpZDo3QTVEQzY4QzdFRTkxMUU0OThDNkYwN0I4QTM3RDI2MiIgc3RSZWY6ZG9jdW1lbnRJRD0ieG1wLmRpZDo3QTVEQzY4RDdFRTkxMUU0OThDNkYwN0I4QTM3RDI2MiIvPiA8L3JkZjpEZXNjcmlwdGlvbj4gPC9yZGY6UkRGPiA8L3g6eG1wbWV0YT4gPD94cGFja2V0IGVuZD0iciI/PhuLh7QAAAl8SURBVHja3FxbbFTXFd0ev8cz2Iwf2MRPSIIdhCFQEhJSJaQkNBASKY9WylPK4ysRX5FStT99SJH60Y+0Ur7SRlWbfqRpUWgKKnkghUIwOAkGB4MJfj/w2B6PZ8YzHttjd687Z5zxYOM759w7c6dbWjLInnPPXXPOPmvvc/bJev7dMUqD2Rk/YDQxbmc0MqoZDkaJ+AkLMLzi5wDjMqNT/DzHCKa64zkpfNZdjEcYexi7GPk6PuMSgDUz9sf9Lsw4wzjBOMY4+/9AWC3jRcYzYhQZaSD8foFfilH3N8afGX1mvZDNpHa3MT5gdDN+bQJZy1mjeFa3ePadmUAYiPqY8TXjaRO/kNXeCc/+SvTlTisSBkf9tnDEBxhZlH7LEn05K/pWYhXCnmJcYhxK8SKSjJ8+JPr4VDoJK2S8y/g7o4qsb1Wir38UfU/pKlnPOCx8lpLNTk/RlHeEgl43hQITNBsKUGRuhuYjc5Sdm0+5eYVky8mlHP5Z4Cgme3EFFbmqyGbLln3kS4ztjCfEAmE6YdBTHzEqpUkKB8k7fI28Iz007fes+HeR2bCGmPlGRaeZyPKGZiqrYd2bJeUu8UV/yXgsWf2WLGEQnUfilHhSNj3lpdHuizTJRC0szEuPyjkmcbjzHIX841Sz+YeyzaxjfCZIO2EGYQ8y/iXCmqQM0wsv6Bm6SsyUYU7JO9zFUzOH1jfu4oEmNdIcQno8qpc0vU7/bjENpcjq+eYT8gx2GkpWzNBuf/sXtDAvPWLtYtbcbRRhDWJkSU3DgUun2Km7TV3+MMV72z7XvhxJc4h33KBKGNj/J6NcphfurjbtZVJh/vFBjTSFkYZ3/Mdqs2g1wt6WlQ6+0T4a6TqfUqEV8AzTyLVvVEO738sS9iTjFZmnYvXqbz+ZFnU61n9J03YK9rJ496QIQw7qHZmnLbBj7794UsWfKBmmpLu7TbWZd+j7PJwuwn7LqJBb6r+jcHAyrTGQZ/Aq+dxKKbEKwYEuwraL8EFqdI32tFsicBzoOEUzQb9KE+Bghx7C3pINyidYmIaDPksQFpmdod4LJ1RcAzj41WqE3cfYJ+c7IpqMsJJNczCvuPjsT1QJiYS9IdvyBAfTCKqtZpA34/0dsh9HvPWLlQiDyj0otzSx7+ptJ6saRj5mgKQ9IaKdGwh7RdZ3QWUrOlhTDdkN39iAii97NZEwDL1nZFtUGPIps8nr3Soff1ZwtEgYIvU6mZZmQn4eYUOWJ8zPI2w+Miv7ceyv7oon7IBsS+GpScoEm2cf5h8bVGniQDxh+2RbQf49U8wv78dgD8cIcwh1L/fNRSIZQ1jQp3TwBhw5QNhOhvQWDHxYpthcOKTycXC0E4Q1q7QSnvJmDGHYqlO0ZhDWpNKCFdX9Sramola1iSYQVq8W5IYzhrCy2ibVJhpsQmPIL9dpShTqtQLHWsqyZWs75QZMyRoQ5lJpQWHTISWWb19D1U33ajrMAPfhAmF2lRay5M84pMQCE9epuLKBSio3kG+0X7U5OwhzqrRQvK7O0oTBx4Z841R1+05V4QpzgjAlqV5SudHyzh7bbzl5BZRfVKzcFghTUp6FThdPS5ulCZsLR7fdnKW3KEdXeNOAmg+zUaHDZWnCsrJzFldM1egKhCnvWjjLayxNWOwMGqalonlAmHIyy3XLbWTLzrEsYTgMMz9vSJJgAIT1GBGjgTQrWV6hI04rRihgTJKzC4QZkl92lFZbirDS6qW1FDgYo5BxjVkHCLtgRAeLSiosI2ILHCXageJ4mwn6qOf856pNXwBhKEZQnuDwYfbiMksQ5nBVacp+zZLFKItqNt+npIHBVUxWfG1ER60SVzrLajS5U7vlgcWUDqaj4t4pDp4FYorzuGoncSbMCgK2omGrNsJiGrGueQ9V3rqdcguKyDPQqbJpczym9GH/Vh1ZUxNuqt+2lwrXlKYvM8Ghz7qNNx6YLK/fQpt2P6lN0b72L2RTUh/HE4ZCTekDVehAWU2j5sfKau9YVnbgWDgqOsxO5ayo9vn5NVvuJ6drPXV/9Z9k8/t9gqNFwnAe/H3Zjmbn5mkVGTgfNt7XkdhTqtv6AE+LHVRR32wqYYlSYjnSKm/bQVWb7tJkBo6s68wYvy84WlLYgEKrN0m2YIvJGrp8RttFsrPEiMxMU5j/jZdAfRCg+TrfGE26ew0nq6RqI2vB9br+1l5crmFBSyqGohnZlSOVecENUQI5XRQ9qy6XEeBvqrS2iTbsfESbGpiaBUUlmsNdsjabsPEL31TddI9E4iBbiwhWCesOC25uIAz2O/nwqEAjKN9erCXrcFqmbuuDSzqDs6fITRm7KjZrK6FJohnT8K0lejPhD06qSgwclcRJmeo7di/Gc7Fao8GO0wbHi06q2LBNtqJNjx1N1KjLjcWfM/bK+jIsAK7qTYv/h78a7myl2emA4W+zdv1G2aIsXYs/RW8roNUIQ3H5n0iyqGFRyPrGaehKCwUnR81T9OYG/OCgVQ9hsJ9RtI4w6bP6UPyegSvkGfrOlOq1lVI4BptbcEB6CRtnvEbRGumbGk7EjPV+S3MzIZoOeFO6E46koEn5kdcEB7oJg31I0YLyl5f7JbKYY32XyGeCptJr19k3YkXOyS80stn3xLtTsoTBcH0BqiEWAzQcAB65dl4ToOk270g3y5d+KqvbTI61VVocq5gqR/nd6zeVT6vNOIpWdp3hKVc+2PGlEbvHxk5Lliw4Vu6mNk0LNmzfpyUQJWxUvOtNzxPokQ5d/rGBg1fPHJmyGlk3RBscjnW1HtN8apK5OWxcHoxX9CqEwVq4M1g1Q2RxQ+g1fLWVrpw+rEUWOm4vCApF0KKn/WTEKRLiqL4PUAYYhDIii8v//fBmejAgRpbuZH+yah4N/4gxQhliyHuN91+ma+eOJhbSu8W7JLUzIhP+4CaRe8SKklEGHzzacxH/RNndLpK41U42CY86lN0ifMgo4wXhPRbY95LEvTsqhMWcJUTtTxjDGcDVdcZPKVppK30U0YhtHoRPSOT/AS7Dim5M9A0ngj9QbcyofTGviApw89MnFiLrU9GnQ6KPZBXCYobNTtTkYIv5iMgppVz8i2ejDw+JPhlmZp1ROsV4nKIlhS8wnqPoBbdmGi7E/SvjL2TAiaRUExYzpDJ+I4CazB9T9FotLOl5im1jNyX+4tuWVAzfVJ6CaxHA1QZ24Vsa6furlTEasW3uFL+fFUp8QsR6iVcrn6U0XK38PwEGAPg2QWX75YlYAAAAAElFTkSuQmCC";
            }
            else
            {
                Picture = @"iVBORw0KGgoAAAANSUhEUgAAAEwAAABMCAYAAADHl1ErAAAAGXRFWHRTb2Z0d2FyZQBBZG9iZSBJbWFnZVJlYWR5ccllPAAAAyJpVFh0WE1MOmNvbS5hZG9iZS54bXAAAAAAADw/eHBhY2tldCBiZWdpbj0i77u/IiBpZD0iVzVNME1wQ2VoaUh6cmVTek5UY3prYzlkIj8+IDx4OnhtcG1ldGEgeG1sbnM6eD0iYWRvYmU6bnM6bWV0YS8iIHg6eG1wdGs9IkFkb2JlIFhNUCBDb3JlIDUuMy1jMDExIDY2LjE0NTY2MSwgMjAxMi8wMi8wNi0xNDo1NjoyNyAgICAgICAgIj4gPHJkZjpSREYgeG1sbnM6cmRmPSJodHRwOi8vd3d3LnczLm9yZy8xOTk5LzAyLzIyLXJkZi1zeW50YXgtbnMjIj4gPHJkZjpEZXNjcmlwdGlvbiByZGY6YWJvdXQ9IiIgeG1sbnM6eG1wPSJodHRwOi8vbnMuYWRvYmUuY29tL3hhcC8xLjAvIiB4bWxuczp4bXBNTT0iaHR0cDovL25zLmFkb2JlLmNvbS94YXAvMS4wL21tLyIgeG1sbnM6c3RSZWY9Imh0dHA6Ly9ucy5hZG9iZS5jb20veGFwLzEuMC9zVHlwZS9SZXNvdXJjZVJlZiMiIHhtcDpDcmVhdG9yVG9vbD0iQWRvYmUgUGhvdG9zaG9wIENTNiAoV2luZG93cykiIHhtcE1NOkluc3RhbmNlSUQ9InhtcC5paWQ6OUEyMTU4MUY3RUU5MTFFNEJBN0ZDNEVEQUZBNTk1MTciIHhtcE1NOkRvY3VtZW50SUQ9InhtcC5kaWQ6OUEyMTU4MjA3RUU5MTFFNEJBN0ZDNEVEQUZBNTk1MTciPiA8eG1wTU06RGVyaXZlZEZyb20gc3RSZWY6aW5zdGFuY2VJRD0ieG1wLmlpZDo5QTIxNTgxRDdFRTkxMUU0QkE3RkM0RURBRkE1OTUxNyIgc3RSZWY6ZG9jdW1lbnRJRD0ieG1wLmRpZDo5QTIxNTgxRTdFRTkxMUU0QkE3RkM0RURBRkE1OTUxNyIvPiA8L3JkZjpEZXNjcmlwdGlvbj4gPC9yZGY6UkRGPiA8L3g6eG1wbWV0YT4gPD94cGFja2V0IGVuZD0iciI/PvwRb1UAAAgCSURBVHja3FxZbJRVFD7TTqftdNpOd0hpoRgINZFF2YwkBtxBNCpqglsC+AThyQejL4oJiQ8+IAlPqDGKD7gFRQ2LEEWQFlkLVCp0b4GZlu7Tfer5Zm7LMJZ2Zv5z//nrSb5Mmpmee+/333vuOee/59pe291CcRAnYzGjlDGXMY8xg+FiuNUnpJvRrj4bGX8zqtTnKYbP7I7bTWxrKeMpxkrGckZyBP+TrQCZz1gd8l0/4yTjKOMXRrkZg7BpnmHFjDcY69Us0imYdV8xPmfU62okQZPehYy9jBrGNhPIItXGNtUm2l40FQgDUfsZZxgvanwgk40JbZ9WfVlkRcJgqHcoQ7wGS53iLzbVl3LVN7dVCFvHuMzYKrGJ9Pe0U/vNGhro7ZLc2LaqPq6LJ2GpjN2MrxnTpUaXnOamzLxiam2opOYr5TTiH5ZSPV319RPVd1MJm8U4wdgoNZrhwX7qammkwb5usiUk0vS5Sykh0U41Zw4xaX7JpbpB9b3ELD8M/tQ+xrRo/sk/PEQdvNR62j002M/+5sgIJSYlUwKTEyBsaICGmLS+zlZKzcwlmy0hAF+Hl7x1Fym/ZL705vQn45lo/bdoCYPT+UOIJx6R9DIJdReO8uzpiej3PW037/i7tf4ypWbkUHpOoSRpBYxfFWlHdSzJVWqbdkUzq25eO0fVZw5ETNZ4gplXe/awIr1bkjSXGtNK6Rm2TC1DZ8Q2iZdYLdsfX6dcJNHpqafu1mbKn72A3AWzKCnFJaHWqVbNo4wyidCoRCnKi6YX9RW/sc2q1epoOVJd5J5WwvZtQWCjMCheFeNWG1mSYP+7aMmCzdJNFmSgt5s8NRUB90NAMMZvJ1tFkxG2Q+0oUYkZZIXKraYq3ihuSO2eH8dK2AuMTbEY6HaTCYPcuHpaStVGNfaoCEMOalcsrbXUXZLeySISX0dLwGcTkl10Ow8XEWEfMvJjack/PBi3aLul/rKUqnzFQUSE3a/Ch9hircSkuBEG29npFcsdgoMHIiFsu5GgHPFfPKXx0nHq93VKZXLen4ywFYwnDCWhbPFNhcFhvl51Skrd6nAvIZywt4wbXy/FW7pam6RsKZ7+u3cjbDZjraHQhe1Hp7ch7oTZAjNdLDv+fGgqKFTrJiO2C3aj4eIxsoIgTBIIlUI5ejOcMDyU9Ua0IkOK7IQVBP1AqltQXlEcjRGGbMRMo46jlaT9Ro2kumIVmI8Rtsbw7jTYZynC2pqvSqtcE0rYE0a1Id1sJUEaHNkMQXl8lDCX8u4NSVKyk6wmwmEaOHKBsCWYIIa3kjiGRBPtloICZUtAmMjrGKvZsMAI7Q5plfNBWKlI55JSLEWWnW2q3SHep1IQNktCU4rLbSnCsou0HBgqSVA+hmFxZuZbirDcont1qC0CYdkSmpJS0ixFWIenTsvEBWEi/oC3tsJafpiBF8cTLSQQli6haWRkxFouhZ68XDoIG/g/Gv1Eh55dG4SJnFzLyCuyFGGp6Tk61HaBMJGAy5GazrMsyxJkoR/OzFwdqn0grFPsqWbkWoKwwnnLdam+BcKapbQ5LOBa4K2V063NJ2wEYbVywW5C/AmTDbjDpRojrBTbmSyQE3M4M3WqrwRhF6S0ZeQWMWmOuBKWU6y16OQCCMNbT5Gz3fbkVLpn8eqAi2HmC12EZdmFc6n4vofJXVCiqxlwdMqu3AqUuiyR0JqclkkzF6wi/9AgNVeV68itj+tGFJY+qLuZs+Bq1EofFDe+9iTdBvj2zDbHdh4c9fQhP2kK6MwJg8whbH8oYSjUFK8xtDvMycKa8AKmXnE0RhhSDXvEbUuaOQG5w5mhu4k9iqM7zlKg0Eq0qCcta5opyxJVIhrFr7ihcMJwPv1HaduS5i7Qu0PyLNa8JL+nkLP74bHMR9Kt5RbprV7OKpyjUz2W4fY7dv+wHxyTdjF0ZjBQW5kzQ+sD+Vn5qHclDPKOtC3T9vhHhnUG/ODgvf/4l+P8EBUCn04FwgZ8XcHaSz0CDv6KhDDI2wzPVCBN0xFRj+KAIiWslbFZomXJ8r/x5FbjlUB1r7BsVhxETBjkGwoWlBuStqYqrYT1dbdR7fkjNDQgdhjmMzV2ipYwCK4vOBez1RwepO6wcmQdguL6f07uk6iiw1i3TJhUmGxFUbCyyxurfRG8RmFCwQxDUWvb9WuxqvCqsfqMEDYaAeD8ftTv3jviUAbYVHkiUNgQpfSoMVZP9sNInRiUMKP6vjfSHvT3dASWium+md8fKKivPn0gUHiKfkxy74VPja0sEv3RVFIdYTxNwWL5CavTkW1tuPRHXM9boEJ3tEoX6XIU1CMbjEDdmZkXQKLdgWzzs2psJE3YKGmPULAKf9yoGrVGWBZ93e1kFcGDw10+wNist9k8Ka6stXOWrdV60QcEDSCBjuL5haHbO6pxDRhdM+U8s/gcBe8aI92EkWroIX5yOzs8tRvgPPaY4D4I+llbKMb7E41ErmhwY0PF7y8xWdenAFEwaC9TsNI25gBUItTHFVM4ULoT7pAFiRpSfcNp8b1GlUnlRtpVVICbnw5ZiKzDqk9bVR/JKoSNCl52oiZnhdpJ45FX86u20YfHVJ/ERFdF+3Hl36Ck8HXGqxS84FanIMr/kvEFCZ5IMouwUcHZ7w8UUJP5JAWv1cKJN6OnVnA2N/Ti2zIzpq+ZdyaUKeBqA6eyLfPo9tXKmI14X5auvkcpGjzxNhXrhV+tXE5xuFr5XwEGANJrbOT2eaUKAAAAAElFTkSuQmCC";
            }
        }

        /// <summary>
        /// Checks every rule first, with a toast on failure. It saves only when the record differs
        /// from the baseline; otherwise it shows a "no changes" toast and does nothing else.
        /// </summary>
        public ICommand SaveEmployeeCommand => _saveEmployeeCommand ?? (_saveEmployeeCommand = new RelayCommand(()=>
        {
            if (!IsValid()) return;
            if (!EqualityHelper.EmployeeEqualityComparer.Instance.Equals(employee, orgEmployee))
            {
                // Ignores repeat clicks while a save is still running. IsBusy is cleared when the
                // save ends, so a failed save can be tried again.
                if (!WorkerSaveEmployee.IsBusy)
                {
                    IsBusy = true;
                    WorkerSaveEmployee.RunWorkerAsync();
                }
            }
            else
            {
                _model.AddToast(ResourcesHelper.Get("Dict_NoChangesWereFound"), ToastsTypes.SystemToast);
            }
        }));

        /// <summary>
        /// Does nothing for a new record, since no saved Id exists yet. Otherwise it opens the
        /// audit slider for this employee and sends EmployeeDetails as the From parameter.
        /// </summary>
        public ICommand AuditSliderCommand => _auditSliderCommand ?? (_auditSliderCommand = new RelayCommand(() =>
        {
            if (employee.IsNew == true) return;
            var sliderParams = JObject.FromObject(new
            {
                From = SliderTypes.EmployeeDetails
            });
            App.Messenger.NotifyColleagues("Open Slider", new SliderDTO()
            {
                Type = SliderTypes.AuditTrail,
                EntityId = employee.Id,
                SliderParams = sliderParams
            });
        }));

        /// <summary>
        /// Checks only the role rule here, not the whole form, so the permissions slider can open
        /// while other fields are still invalid.
        /// </summary>
        public ICommand PermissionsSliderCommand => _permissionsSliderCommand ?? (_permissionsSliderCommand = new RelayCommand(() =>
        {
            var validation = Validator.Validate(() => SelectedRole);
            if (!validation.IsValid)
            {
                _model.AddToast(ResourcesHelper.Get("Dict_FixValidationErrors"), ToastsTypes.FailToast);
                return;
            }
            // Role is non-null here because its required rule has just passed. Example: no saved
            // permissions and role Value "YR" gives "NYRN...N" of the full permission length.
            var permissionString = employee.Permissions ?? ("N" + employee.Role.Value).PadRight(PermissionTypes.PermissionsLength, 'N');
            var sliderParams = JObject.FromObject(new
            {
                Permissions = permissionString
            });
            // The initial string goes in SliderParams. Any string later sent on "Update Employee
            // Permissions" replaces employee.Permissions through the constructor's handler.
            App.Messenger.NotifyColleagues("Open Slider", new SliderDTO()
            {
                Type = SliderTypes.EmployeePermissions,
                SliderParams = sliderParams
            });
        }));

        /// <summary>
        /// Runs every rule at once so all errors show together. showMsg is false only when closing,
        /// which shows its own prompt instead.
        /// </summary>
        private bool IsValid(bool showMsg = true)
        {
            var validation = Validator.ValidateAll();
            if (!validation.IsValid)
            {
                if (showMsg)
                {
                    _model.AddToast(ResourcesHelper.Get("Dict_FixValidationErrors"), ToastsTypes.FailToast);
                }
                return false;
            }
            return true;
        }

        /// <summary>
        /// Name and role are required. Email and date of birth are checked only when they have a
        /// value.
        /// </summary>
        private void ConfigureValidationRules()
        {
            Validator.AddRequiredRule(() => Name, string.Format(ResourcesHelper.Get("Dict_Valid_IsRequired"), ResourcesHelper.Get("Dict_Name")));
            // Email is optional, but when present the last label must be at least 2 letters. The
            // local part allows only letters, digits, underscores, hyphens and inner dots, so a
            // plus sign is rejected.
            Validator.AddRule(() => Email, () => string.IsNullOrEmpty(Email)
                ? RuleResult.Valid()
                : RuleResult.Assert(Regex.IsMatch(Email, @"^[_a-zA-Z0-9-]+(\.[_a-zA-Z0-9-]+)*@[a-zA-Z0-9-]+(\.[a-zA-Z0-9-]+)*(\.[a-zA-Z]{2,})$"),
                    ResourcesHelper.Get("Dict_Valid_Email")));
            // The comparison is strict and uses the date without its time, so today's date fails.
            // The message shows today's date in the resource-defined format.
            Validator.AddRule(() => DateOfBirth, () => DateOfBirth == null
                ? RuleResult.Valid()
                : RuleResult.Assert(DateOfBirth < DateTime.Today, string.Format(ResourcesHelper.Get("Dict_Valid_DateMustBeEarlierThen"), DateTime.Today.ToString(ResourcesHelper.Get("Dict_Date_DateTime6"))))
            );
            // This is the rule that PermissionsSliderCommand checks by itself. Its passing is what
            // makes employee.Role non-null there.
            Validator.AddRequiredRule(() => SelectedRole, string.Format(ResourcesHelper.Get("Dict_Valid_IsRequired"), ResourcesHelper.Get("Dict_Role")));
        }
    }
}
