using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using MvvmFoundation.Wpf;
using RenvoVel.Helpers;
using RenvoVel.Model;

namespace RenvoVel.ViewModel
{
    /// <summary>
    /// The venue's tables on the layout canvas: selected and moved as the view's mouse handlers
    /// drive it, and saved to the server: new tables with PostTable, changed ones with PutTable,
    /// removed ones with DeleteTable.
    /// </summary>
    class TablesLayoutViewModel : BaseViewModel
    {
        private ObservableCollection<VenueTableDTO> _tables;
        private RelayCommand _saveTablesCommand;

        public TablesLayoutViewModel(KioskModel model)
        {
            _model = model;
        }

        public override void OnAdded()
        {
            IsBusy = true;
            Task.Run(() =>
            {
                LoadTables();
                IsBusy = false;
            });
        }

        public ObservableCollection<VenueTableDTO> Tables
        {
            get { return _tables; }
            set
            {
                _tables = value;
                RaisePropertyChanged(() => Tables);
            }
        }

        /// <summary>
        /// Refreshes the venue's areas and tables from the server into the local store; the
        /// tables shown are copies, so moves stay local until saved.
        /// </summary>
        protected virtual void LoadTables()
        {
            try
            {
                _model.InitTableAreas(FileAction.LoadFromServer);
                _model.InitTables(FileAction.LoadFromServer);
            }
            catch
            {
                _model.AddToast(ResourcesHelper.Get("Dict_Err_NoInternetConnectionAvailable"), ToastsTypes.FailToast);
            }
            Tables = new ObservableCollection<VenueTableDTO>(_model.Data.Tables.Select(x => (VenueTableDTO)x.Clone()));
        }

        /// <summary>
        /// Selects an unselected table and deselects a selected one.
        /// </summary>
        internal void SelectTable(VenueTableDTO table)
        {
            table.Extended.IsChecked = table.Extended.IsChecked != true;
        }

        internal void ClearSelectedTables()
        {
            foreach (var table in Tables)
                table.Extended.IsChecked = false;
        }

        /// <summary>
        /// Moves every selected table by the same offset. The selection moves as one, so a move
        /// that would put any of its tables outside the canvas is dropped.
        /// </summary>
        internal void MultipleTablesTopLeftChanged(int top, int left, double height, double width)
        {
            var selected = Tables.Where(x => x.Extended.IsChecked == true).ToList();
            if (selected.Any(x => x.Top + top < 0 || x.Left + left < 0 || x.Top + top + x.Height > height || x.Left + left + x.Width > width))
                return;

            foreach (var table in selected)
            {
                table.Top += top;
                table.Left += left;
            }
        }

        /// <summary>
        /// The views pass the selection box's edges: the Rect they build holds the right and
        /// bottom edges in its Width and Height. Every table whose top-left corner lies in the box
        /// is selected.
        /// </summary>
        internal void SelectTablesInArea(double top, double left, double bottom, double right)
        {
            foreach (var table in Tables.Where(x => x.Top >= top && x.Top <= bottom && x.Left >= left && x.Left <= right))
                table.Extended.IsChecked = true;
        }

        /// <summary>
        /// Posts the new tables, sends each changed table's changed fields, and deletes the
        /// tables removed from the list unless the server says a current or future party uses
        /// them; then reloads the tables from the server, so a refused table shows again.
        /// </summary>
        public ICommand SaveTablesCommand
        {
            get
            {
                return _saveTablesCommand ?? (_saveTablesCommand = new RelayCommand(() =>
                {
                    var added = Tables.Where(x => x.Extended.IsNew == true).ToList();
                    var changed = Tables.Where(x => x.Extended.IsNew != true).Except(_model.Data.Tables, EqualityHelper.TablesEqualityComparer.Instance).ToList();
                    var removed = _model.Data.Tables.Where(x => !Tables.Contains(x)).ToList();
                    if (!added.Any() && !changed.Any() && !removed.Any())
                    {
                        _model.AddToast(ResourcesHelper.Get("Dict_NoChangesWereFound"), ToastsTypes.SystemToast);
                        return;
                    }
                    if (added.Concat(changed).Any(x => !x.IsValid()))
                    {
                        _model.AddToast(ResourcesHelper.Get("Dict_FixValidationErrors"), ToastsTypes.FailToast);
                        return;
                    }
                    var refused = new List<string>();
                    try
                    {
                        foreach (var table in added)
                            _model.PostTable(table.ToServerModel());
                        foreach (var table in changed)
                            _model.PutTable(table.Id, table.ToServerModel(_model.Data.Tables.First(x => x.Id == table.Id)));
                        foreach (var table in removed)
                        {
                            if (_model.CanDeleteTables(table.Id).CanDelete == true)
                                _model.DeleteTable(table.Id);
                            else
                                refused.Add(table.Name);
                        }
                    }
                    catch
                    {
                        _model.AddToast(ResourcesHelper.Get("Dict_Err_NoInternetConnectionAvailable"), ToastsTypes.FailToast);
                        return;
                    }
                    if (refused.Any())
                        _model.AddToast(string.Format(ResourcesHelper.Get("Dict_Err_TablesInUse"), string.Join(", ", refused)), ToastsTypes.FailToast);
                    else
                        _model.AddToast(ResourcesHelper.Get("Dict_OperationCompletedSuccessfully"), ToastsTypes.SuccessToast);
                    LoadTables();
                }));
            }
        }
    }
}
