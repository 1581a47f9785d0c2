using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Microsoft.Win32;
using MvvmFoundation.Wpf;
using Newtonsoft.Json.Linq;
using RenvoVel.Helpers;
using RenvoVel.Model;

namespace RenvoVel.ViewModel
{
    /// <summary>
    /// Team page "3": imports employees from an .xlsx file. ExcelManager reads the file (its first
    /// sheet translates sheet names, yes/no words and role names) and every employee row it yields
    /// is saved through PostEmployee.
    /// </summary>
    internal class ImportEmployeesViewModel : BaseViewModel
    {
        private string _filePath;
        private int? _importedCount;
        private RelayCommand _browseCommand, _importCommand;

        public ImportEmployeesViewModel(KioskModel model)
        {
            _model = model;
        }

        public string FilePath
        {
            get { return _filePath; }
            set
            {
                _filePath = value;
                RaisePropertyChanged(() => FilePath);
            }
        }

        /// <summary>
        /// How many employees the last import saved.
        /// </summary>
        public int? ImportedCount
        {
            get { return _importedCount; }
            set
            {
                _importedCount = value;
                RaisePropertyChanged(() => ImportedCount);
            }
        }

        public ICommand BrowseCommand => _browseCommand ?? (_browseCommand = new RelayCommand(() =>
        {
            var dialog = new OpenFileDialog { Filter = "Excel (*.xlsx)|*.xlsx" };
            if (dialog.ShowDialog() == true)
            {
                FilePath = dialog.FileName;
            }
        }));

        public ICommand ImportCommand => _importCommand ?? (_importCommand = new RelayCommand(() =>
        {
            // Nothing to read, or an import still running.
            if (string.IsNullOrEmpty(FilePath) || IsBusy) return;
            IsBusy = true;
            ImportedCount = null;
            Task.Factory.StartNew(() => ImportEmployees(FilePath));
        }));

        /// <summary>
        /// Runs on a worker task. Each row's role name was turned into a role id by ExcelManager;
        /// the employee gets that role and the role's permissions, as choosing a role in the
        /// employee details does.
        /// </summary>
        private void ImportEmployees(string path)
        {
            var excel = new ExcelManager();
            var imported = 0;
            try
            {
                excel.ReadExcel(path);
                foreach (dynamic row in (IEnumerable<object>)excel.ReadEmployees())
                {
                    long roleId = row.RoleId;
                    string code = row.Code;
                    var employee = new EmployeeDTO
                    {
                        Name = row.Name,
                        PhoneNumber = row.Phone,
                        IsActive = row.IsActive,
                        Role = _model.Data.Metadata.EmployeeRoles.FirstOrDefault(x => x.Id == roleId),
                        IsNew = true
                    };
                    // As picking the role in the employee details does; a row whose role is unknown
                    // gets no rights, so every saved employee has a full permission string.
                    employee.Permissions = ("N" + employee.Role?.Value).PadRight(PermissionTypes.PermissionsLength, 'N');

                    var content = employee.ToServerModel();
                    int number;
                    if (int.TryParse(code, out number))
                    {
                        content.Add("EmployeeNumber", number);
                    }

                    // A refused row answers with Status "Error" (or nothing readable) and is not counted.
                    var result = _model.PostEmployee(content) as JObject;
                    if (result != null && (string)result["Status"] != "Error")
                    {
                        imported++;
                    }
                }
                _model.AddToast(ResourcesHelper.Get("Dict_OperationCompletedSuccessfully"), ToastsTypes.SuccessToast);
            }
            catch (Exception)
            {
                // An unreadable file, or a server failure part way; the rows saved so far stay.
                _model.AddToast(ResourcesHelper.Get("Dict_Err_GeneralError"), ToastsTypes.FailToast);
            }
            finally
            {
                excel.CloseExcel();
                ImportedCount = imported;
                IsBusy = false;
            }

            System.Windows.Application.Current.Dispatcher.BeginInvoke(new Action(() =>
            {
                // The employees grid reloads with the new rows.
                App.Messenger.NotifyColleagues("Update Employees");
            }));
        }
    }
}
