/*
 * Drives the login dialog over employees fetched with the Managers group mask. Choosing one either
 * ends the dialog at once or, when the passcode setting is on, waits for a four-digit code typed
 * on a twelve-key pad. Digits collect in _code, four Background properties fill one per digit, and
 * a full code is compared with the chosen employee's PIN. Ending the dialog goes through
 * SetDialogServiceRequest, which records a JSON result before setting DialogResult, the value the
 * window's Closing handler checks.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using MvvmFoundation.Wpf;
using Newtonsoft.Json.Linq;
using RenvoVel.Model;
using RenvoVel.ViewModel;

namespace RenvoVel.Helpers.Controls
{
    internal class EmployeeLoginViewModel : BaseViewModel
    {
        /// <summary>
        /// Digits typed so far, never more than four. Reset empties it, and it must be non-null
        /// before any Background getter runs.
        /// </summary>
        private string _code;

        /// <summary>
        /// Null until the dialog ends. It then holds Result plus the selected employee's Id and
        /// Code, which are null when nothing is selected.
        /// </summary>
        public JObject EmployeeLoginResult = null;

        #region LocalVariables

        private bool? _dialogResult;
        private List<string> _numbers;
        private List<EmployeeLoginDTO> _employees;
        private EmployeeLoginDTO _selectedEmployee;
        private bool _withPasscode;
        private bool? _showInvalidCode;

        #endregion

        #region Commands

        private RelayCommand _clickedCancelCommand;
        private RelayCommand<string> _enterCodeCommand;
        private RelayCommand _clearCommand;

        #endregion

        #region Accessors

        public EmployeeLoginViewModel(KioskModel model, object obj)
        {
            this._model = model;

            // obj must be a bool or null. The dynamic cast lets a boxed bool through, and any
            // other type throws out of the constructor.
            Force = (bool?)(dynamic)obj;
            this.Employees = _model.GetEmployees(EmployeeGrpMask.Managers)
                                   .Select(x => new EmployeeLoginDTO(x))
                                   .ToList();

            // Keypad order; EnterCodeCommand ignores "*" and "#".
            this.Numbers = new List<string>() { "1", "2", "3", "4", "5", "6", "7", "8", "9", "*", "0", "#" };


            try
            {
                // Setting 11 of TopHostSettings turns the passcode step on. If it is missing, or
                // if reading or parsing it fails, the step is off.
                string value = _model.GetMetadataValue(MetadataSections.TopHostSettings, 11) ?? "False";

                WithPasscode = bool.Parse(value ?? "False");
            }
            catch { WithPasscode = false; }

            // Initialises _code, so the Background getters can be read by bindings.
            this.Reset();
        }

        public bool? DialogResult
        {
            get { return _dialogResult; }
            set
            {
                if (value == _dialogResult) return;
                _dialogResult = value;
                RaisePropertyChanged("DialogResult");
            }
        }

        public List<string> Numbers
        {
            get { return _numbers; }
            set
            {
                _numbers = value;
                RaisePropertyChanged("Numbers");
            }
        }

        public List<EmployeeLoginDTO> Employees
        {
            get { return _employees; }
            set
            {
                _employees = value;
                RaisePropertyChanged("Employees");
            }
        }

        public EmployeeLoginDTO SelectedEmployee
        {
            get { return _selectedEmployee; }
            set
            {
                if (value == _selectedEmployee) return;
                _selectedEmployee = value;
                RaisePropertyChanged("SelectedEmployee");
                
                // Without the passcode step, picking an employee ends the dialog with true. With
                // it, or when the selection is cleared, typed digits and the error flag are
                // dropped so a fresh code starts.
                if (_selectedEmployee != null && !WithPasscode) this.SetDialogServiceRequest(true);
                else this.Reset();
            }
        }

        public bool WithPasscode
        {
            get { return _withPasscode; }
            set
            {
                _withPasscode = value;
                RaisePropertyChanged("WithPasscode"); 
            }
        }

        public bool? ShowInvalidCode
        {
            get { return _showInvalidCode; }
            set
            {
                if (value == _showInvalidCode) return;
                _showInvalidCode = value;
                RaisePropertyChanged("ShowInvalidCode");
            }
        }

        public string BackgroundA 
        {
            // A dot stays transparent (alpha 00, same colour) until that many digits are typed;
            // with two digits, A and B are filled and C and D are not.
            get { return (_code.Length < 1) ? "#0073BC92" : "#73BC92"; } 
        }

        public string BackgroundB
        {
            get { return (_code.Length < 2) ? "#0073BC92" : "#73BC92"; } 
        }

        public string BackgroundC
        {
            get { return (_code.Length < 3) ? "#0073BC92" : "#73BC92"; } 
        }

        public string BackgroundD 
        {
            get { return (_code.Length < 4) ? "#0073BC92" : "#73BC92"; } 
        }

        /// <summary>
        /// Set from the constructor argument. While true, the window refuses to close without a
        /// successful login.
        /// </summary>
        public bool? Force { get; set; }

        #endregion

        #region Private Methods

        private void Reset()
        {
            _code = String.Empty;
            // Null, not false, clears the invalid-code message.
            ShowInvalidCode = null;

            RaiseProperties();
        }

        private void AddCode(string code)
        {
            if (_code.Length < 4)
            {
                _code += code;
            }

            // The check runs only while no error is shown. After a wrong code the four digits stay
            // and further keys change nothing until Clear, Cancel or a new selection resets them.
            if (_code.Length == 4 && !(ShowInvalidCode ?? false))
            {
                this.CheckCode();
            }

            RaiseProperties();
        }

        private void CheckCode()
        {
            // A match ends the dialog with true. A mismatch only raises the error flag.
            if (SelectedEmployee.Code == _code) this.SetDialogServiceRequest(true);
            else ShowInvalidCode = true;
        }

        private void RaiseProperties()
        {
            // The Background getters are computed from _code, so they are re-announced after every
            // change to it.
            this.RaisePropertyChanged(() => BackgroundA);
            this.RaisePropertyChanged(() => BackgroundB);
            this.RaisePropertyChanged(() => BackgroundC);
            this.RaisePropertyChanged(() => BackgroundD);
        }

        #endregion

        public ICommand ClickedCancelCommand
        {
            get
            {
                return _clickedCancelCommand ?? (_clickedCancelCommand
                    = new RelayCommand(() => 
                    { 
                        // In passcode mode, Cancel goes back to choosing an employee; the
                        // selection setter then resets the code. Otherwise the dialog ends with
                        // false.
                        if (this.WithPasscode)
                        {
                            this.SelectedEmployee = null;
                        }
                        else{
                            this.SetDialogServiceRequest(false);
                        }
                    })); 
            }
        }

        private void SetDialogServiceRequest(bool dialogResult)
        {
            // Written before DialogResult so that anything reacting to DialogResult finds the
            // result ready, e.g. {Result: true, Id: <guid>, Code: "0123"}.
            this.EmployeeLoginResult = JObject.FromObject(new { Result = dialogResult, Id = this.SelectedEmployee?.Id, Code = this.SelectedEmployee?.Code });
            this.DialogResult = dialogResult;
        }

        public ICommand EnterCodeCommand
        {
            get
            {
                return _enterCodeCommand ?? (_enterCodeCommand
                    = new RelayCommand<string>(code => 
                    {
                        if (code == "*" || code == "#") return;
                        this.AddCode(code);
                    })); 
            }
        }

        public ICommand ClearCommand
        {
            get
            {
                return _clearCommand ?? (_clearCommand 
                    = new RelayCommand(() => this.Reset())); 
            }
        }

        /// <summary>
        /// An employee without a PIN gets Code "0", which a four-digit entry can never match.
        /// </summary>
        public class EmployeeLoginDTO
        {
            public EmployeeLoginDTO(EmployeeDTO employee)
            {
                this.Id = employee.Id;
                this.Name = employee.Name;
                // The PIN is stored as a number, so it is written back as four digits: 123 is the
                // keypad code "0123".
                this.Code = employee.PinCode?.ToString("D4") ?? "0";
            }

            public Guid Id { get; set; }
            public string Name { get; set; }
            public string Code { get; set; }
        }
    }
}
