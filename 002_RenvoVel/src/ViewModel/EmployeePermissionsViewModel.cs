/*
 * Backs an editor for an employee's permission string, in which each character position holds one
 * permission's state, such as "Y", "R" or "N". The constructor builds a two-level tree of groups
 * and leaf permissions from numbered resource entries. Init then loads a string into the leaves
 * and records a baseline. Commands toggle leaf values, load a role's string, or undo back to the
 * baseline, and GetPermissionsString rebuilds a string from the leaves. Apply and closing compare
 * that rebuilt string with the baseline to decide whether to send the update, show a toast, or ask
 * before discarding.
 */
using MvvmFoundation.Wpf;
using System;
using System.Linq;
using System.Collections.Generic;
using RenvoVel.Model;
using RenvoVel.Helpers;
using System.Text;
using System.Collections.ObjectModel;

namespace RenvoVel.ViewModel
{
    class EmployeePermissionsViewModel : ValidatableViewModelBase
    {
        #region fields
        /// <summary>
        /// The top level holds groups, and each group's SubPermissions holds leaves whose Position
        /// is their character index in the permission string.
        /// </summary>
        private ICollection<EmployeePermissionsDTO> _employeePermissions;
        /// <summary>
        /// Baseline used to detect edits, and also the template that GetPermissionsString copies
        /// before writing leaf values into it.
        /// </summary>
        private String orgPermissions;
        private MetadataBaseDTO _selectedRole;
        private bool? _expandTreeView;

        private RelayCommand _applyPermissionsCommand;
        private RelayCommand<EmployeePermissionsDTO> _setPermissionEditCommand;
        private RelayCommand<EmployeePermissionsDTO> _setPermissionReadOnlyCommand;
        private RelayCommand<string> _expandTreeCommand;
        private RelayCommand _resetPermissionsCommand;
        private RelayCommand _undoChangesCommand;
        #endregion
        #region constructors
        /// <summary>
        /// CreatePermissions must run before Init, because SetPermissions only fills leaves that
        /// already exist in the tree.
        /// </summary>
        public EmployeePermissionsViewModel(KioskModel model)
        {
            _model = model;
            ConfigureValidationRules();
            CreatePermissions();
            Roles = _model.Data.Metadata.EmployeeRoles;

        }
        #endregion

        /// <summary>
        /// sliderParams must carry a Permissions member. The baseline is assigned twice: first the
        /// raw string, because GetPermissionsString copies it, then the rebuilt result.
        /// Normalization such as "-" turning into "N", or padding, is therefore not counted as a
        /// user edit.
        /// </summary>
        public void Init(dynamic sliderParams = null)
        {
            ExpandTreeView = false;
            String p = sliderParams.Permissions;
            orgPermissions = p;
            SetPermissions(p);
            orgPermissions = GetPermissionsString();

        }

        #region properties

        public ICollection<EmployeePermissionsDTO> EmployeePermissions
        {
            get { return _employeePermissions; }
            set
            {
                _employeePermissions = value;
                RaisePropertyChanged(() => EmployeePermissions);
            }

        }

        public List<MetadataBaseDTO> Roles { get; set; }

        public MetadataBaseDTO SelectedRole
        {
            get { return _selectedRole; }
            set
            {
                if (_selectedRole == value)
                    return;

                _selectedRole = value;
                RaisePropertyChanged(() => SelectedRole);
            }
        }

        public Boolean? ExpandTreeView
        {
            get { return _expandTreeView; }
            set
            {
                if (_expandTreeView == value)
                    return;

                _expandTreeView = value;
                RaisePropertyChanged(() => ExpandTreeView);
            }
        }


        /// <summary>
        /// With edits pending, the slider stays open here and the decision passes to
        /// DiscardChanges.
        /// </summary>
        public override void OnClosing()
        {
            
            if (orgPermissions != GetPermissionsString())
            {
                DialogService.ShowMessageYesNo(ResourcesHelper.Get("Dict_MSG_DiscardChanges"), DiscardChanges);
                return;
            }
            _model.CloseSlider(null, null);
        }
        

        #endregion

        #region private methods

        private string GetPermissionsString()
        {

            // The copy starts from orgPermissions so positions with no sub-permission keep their
            // stored character; only positions backed by a sub-permission are overwritten. Each
            // Value is taken by its first character only. A short stored string is padded with "N"
            // to the full permission length, as SetPermissions reads the missing positions.
            StringBuilder sb = new StringBuilder(orgPermissions.PadRight(PermissionTypes.PermissionsLength, 'N'));
            foreach(var per in EmployeePermissions.SelectMany(x => x.SubPermissions)) {
                sb[per.Position.Value] = per.Value[0];
            };
            return sb.ToString();
        }

        private void DiscardChanges(DialogDTO obj)
        {
            // Only a yes answer closes; a null result or a no answer keeps the editor open with
            // its edits.
            if (obj != null && obj.Result)
            {
                _model.CloseSlider(null, null);
            }
        }

        private void ApplyPermissions()
        {
            // Closes the slider, passing an action label and the rebuilt string.
            _model.CloseSlider("Update Employee Permissions", GetPermissionsString());
        }

        private void CreatePermissions()
        {
            _employeePermissions = new Collection<EmployeePermissionsDTO>();

            // Group resources 0 to 12 that are missing are skipped, so group Positions can have
            // gaps.
            for (int i = 0; i <= 12; i++ )
            {
                string header = ResourcesHelper.Get("Dict_PermissionsGroup_"+i);
                if (header == null)
                    continue;
                EmployeePermissionsDTO item = new EmployeePermissionsDTO()
                {
                    Header = header,
                    Position = i,
                    SubPermissions = new Collection<EmployeePermissionsDTO>()
                };
                _employeePermissions.Add(item);
            }
            // Each leaf resource holds "group;name". For example, "3;Refunds" at index 40 adds a
            // leaf named Refunds, with Position 40, under the group whose Position is 3. The
            // resource index becomes the character index in the permission string.
            for (int i = 0; i <= 129; i++)
            {
                int group;
                string str = ResourcesHelper.Get("Dict_Permissions_" + i);
                if (str == null)
                    continue;
                group = Int32.Parse(str.Split(';').FirstOrDefault());
                string per = str.Split(';').LastOrDefault();

                var parent = _employeePermissions.FirstOrDefault(x => x.Position == group);
                parent.SubPermissions.Add(new EmployeePermissionsDTO()
                {
                    Header = per,
                    Position = i
                });
            }
        }

        /// <summary>
        /// Walks positions 0 to 129 and fills only those that have a leaf. Positions beyond the
        /// string's end become "N", and "-" is read as "N". For example, "Y-" sets position 0 to
        /// "Y", position 1 to "N" and every later leaf to "N".
        /// </summary>
        private void SetPermissions(String permissions)
        {
            var subItems = _employeePermissions.SelectMany(x => x.SubPermissions);
            for (int i = 0; i <= 129; i++)
            {
                var subItem = subItems.FirstOrDefault(x => x.Position == i);
                if (subItem != null)
                {
                    if (permissions.Length > i)
                    {
                        subItem.Value = permissions[i].ToString();
                    }
                    else
                    {
                        subItem.Value = "N";
                    }
                    if (subItem.Value == "-")
                        subItem.Value = "N";
                }
            }
        }
        #endregion

        


        #region commands

        public System.Windows.Input.ICommand ApplyPermissionsCommand
        {
            get
            {
                // Sends the update only when the rebuilt string differs from the baseline;
                // otherwise a toast reports that nothing changed.
                return _applyPermissionsCommand ?? (_applyPermissionsCommand = new RelayCommand(() =>
                {
                    if (orgPermissions != GetPermissionsString())
                    {
                        ApplyPermissions();
                        return;
                    }
                    _model.AddToast(ResourcesHelper.Get("Dict_NoChangesWereFound"), ToastsTypes.SystemToast);
                }));
            }
        }

        public System.Windows.Input.ICommand SetPermissionEditCommand
        {
            get
            {
                return _setPermissionEditCommand ?? (_setPermissionEditCommand = new RelayCommand<EmployeePermissionsDTO>(p =>
                {
                    // Edit toggles between "Y" and "N"; any other value, such as "R", becomes "Y".
                    if (p.Value == "Y")
                    {
                        p.Value = "N";
                        return;
                    }
                    p.Value = "Y";
                }));
            }
        }

        public System.Windows.Input.ICommand SetPermissionReadOnlyCommand
        {
            get
            {
                return _setPermissionReadOnlyCommand ?? (_setPermissionReadOnlyCommand = new RelayCommand<EmployeePermissionsDTO>(p =>
                {
                    // Read-only toggles between "R" and "N" and leaves "Y" unchanged.
                    if (p.Value == "R")
                    {
                        p.Value = "N";
                        return;
                    }
                    if (p.Value == "N")
                    {
                        p.Value = "R";
                        
                    }
                }));
            }
        }

        public System.Windows.Input.ICommand ExpandTreeCommand
        {
            get
            {
                return _expandTreeCommand ?? (_expandTreeCommand = new RelayCommand<string>(b =>
                {
                    // Only the exact string "true" expands the tree; any other parameter, null
                    // included, collapses it.
                    ExpandTreeView = (b == "true");

                }));
            }
        }

        public System.Windows.Input.ICommand ResetPermissionsCommand
        {
            get
            {
                return _resetPermissionsCommand ?? (_resetPermissionsCommand = new RelayCommand(() =>
                {
                    if (SelectedRole == null)
                        return;

                    // The baseline is padded to 130 characters with "N" so GetPermissionsString
                    // can write every position up to 129 after a role reset; its stored characters
                    // are kept.
                    if (orgPermissions.Length < PermissionTypes.PermissionsLength)
                    {
                        orgPermissions = orgPermissions.PadRight(PermissionTypes.PermissionsLength, 'N');
                    }
                    // The leading "N" shifts the role string by one, so its first character lands
                    // at position 1 and position 0 is set to "N". Role "YR" gives position 1 "Y",
                    // position 2 "R" and every later leaf "N". Clearing SelectedRole afterwards
                    // makes picking the same role again raise a change notice, since the setter
                    // ignores an equal value.
                    SetPermissions("N" + SelectedRole.Value);
                    SelectedRole = null;
                }));
            }
        }
        public System.Windows.Input.ICommand UndoChangesCommand
        {
            get
            {
                return _undoChangesCommand ?? (_undoChangesCommand = new RelayCommand(() =>
                {
                    // Undo restores the baseline from Init.
                    SetPermissions(orgPermissions);
                }));
            }
        }

        #endregion
        #region validation
        private bool IsValid(bool showMsg = true)
        {
            return true;
        }

        private void ConfigureValidationRules()
        {

        }
        #endregion

        /// <summary>
        /// One type serves both levels: groups use Header, Position and SubPermissions, while
        /// leaves use Header, Position and Value, a single-character state string.
        /// </summary>
        internal class EmployeePermissionsDTO : BaseDTO
        {
            #region misc
            private String _value;
            #endregion

            #region properties
            public String Header { get; set; }
            public int? Position { get; set; }
            public String Value
            {
                get { return _value; }
                // Raises a change notice on every set, including when the new value equals the old
                // one.
                set
                {
                    _value = value;
                    RaisePropertyChanged(() => Value);
                }
            }

            public ICollection<EmployeePermissionsDTO> SubPermissions { get; set; }
            #endregion
        }


    }
}
