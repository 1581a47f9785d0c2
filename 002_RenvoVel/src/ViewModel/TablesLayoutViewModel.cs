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
    /// drive it, and saved to the server with PutTable.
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
        private void LoadTables()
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
        /// Sends each moved table's changed fields, then reloads the tables from the server.
        /// </summary>
        public ICommand SaveTablesCommand
        {
            get
            {
                return _saveTablesCommand ?? (_saveTablesCommand = new RelayCommand(() =>
                {
                    var changed = Tables.Select(x => new { table = x, org = _model.Data.Tables.FirstOrDefault(o => o.Id == x.Id) })
                        .Where(x => x.org != null && (x.table.Top != x.org.Top || x.table.Left != x.org.Left))
                        .ToList();
                    if (!changed.Any())
                    {
                        _model.AddToast(ResourcesHelper.Get("Dict_NoChangesWereFound"), ToastsTypes.SystemToast);
                        return;
                    }
                    try
                    {
                        foreach (var x in changed)
                            _model.PutTable(x.table.Id, x.table.ToServerModel(x.org));
                    }
                    catch
                    {
                        _model.AddToast(ResourcesHelper.Get("Dict_Err_NoInternetConnectionAvailable"), ToastsTypes.FailToast);
                        return;
                    }
                    _model.AddToast(ResourcesHelper.Get("Dict_OperationCompletedSuccessfully"), ToastsTypes.SuccessToast);
                    LoadTables();
                }));
            }
        }
    }
}
