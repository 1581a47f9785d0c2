using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Windows.Input;
using Microsoft.Win32;
using MvvmFoundation.Wpf;
using Newtonsoft.Json.Linq;
using RenvoVel.Helpers;
using RenvoVel.Model;

namespace RenvoVel.ViewModel
{
    /// <summary>
    /// Settings page for the venue's tables: the layout editor with three ways to show the tables
    /// (main: click and drag to edit, grid, comp), the list where tables are added, edited and
    /// removed until the save, the venue's areas with the slider that adds one, and the layout
    /// image behind the tables.
    /// </summary>
    class SettingsTablesViewModel : TablesLayoutViewModel
    {
        private bool _isMain = true;
        private bool _isGrid;
        private bool _isComp;
        private RelayCommand _mainStyleCommand;
        private RelayCommand _gridStyleCommand;
        private RelayCommand _compStyleCommand;
        private RelayCommand<VenueTableDTO> _clickCommand;
        private RelayCommand _addAreaCommand;
        private RelayCommand _saveAreaCommand;
        private RelayCommand _addTableCommand;
        private RelayCommand _removeTablesCommand;
        private RelayCommand _loadLayoutImageCommand;
        private ObservableCollection<TableAreaDTO> _tableAreas;
        private TableAreaDTO _selectedArea;
        private byte[] _layoutImage;

        public SettingsTablesViewModel(KioskModel model) : base(model)
        {
        }

        /// <summary>
        /// Besides the tables, the page shows the venue's areas (the stored ones, edited in place
        /// until SaveAreaCommand sends them) and the stored layout image.
        /// </summary>
        protected override void LoadTables()
        {
            base.LoadTables();
            TableAreas = new ObservableCollection<TableAreaDTO>(_model.Data.TableAreas);
            SelectedArea = TableAreas.FirstOrDefault();
            ShowLayoutImage();
        }

        /// <summary>
        /// The stored image is base64 text; none stored shows none.
        /// </summary>
        private void ShowLayoutImage()
        {
            LayoutImage = _model.Data.LayoutImage?.Image == null ? null : Convert.FromBase64String(_model.Data.LayoutImage.Image);
        }

        public ObservableCollection<TableAreaDTO> TableAreas
        {
            get { return _tableAreas; }
            set
            {
                _tableAreas = value;
                RaisePropertyChanged(() => TableAreas);
            }
        }

        /// <summary>
        /// The area whose name and size are edited, and the one a new table is put in.
        /// </summary>
        public TableAreaDTO SelectedArea
        {
            get { return _selectedArea; }
            set
            {
                _selectedArea = value;
                RaisePropertyChanged(() => SelectedArea);
            }
        }

        public byte[] LayoutImage
        {
            get { return _layoutImage; }
            set
            {
                _layoutImage = value;
                RaisePropertyChanged(() => LayoutImage);
            }
        }

        public bool IsMain
        {
            get { return _isMain; }
            set
            {
                _isMain = value;
                RaisePropertyChanged(() => IsMain);
            }
        }

        public bool IsGrid
        {
            get { return _isGrid; }
            set
            {
                _isGrid = value;
                RaisePropertyChanged(() => IsGrid);
            }
        }

        public bool IsComp
        {
            get { return _isComp; }
            set
            {
                _isComp = value;
                RaisePropertyChanged(() => IsComp);
            }
        }

        private void SetStyle(bool isMain, bool isGrid, bool isComp)
        {
            IsMain = isMain;
            IsGrid = isGrid;
            IsComp = isComp;
        }

        public ICommand MainStyleCommand => _mainStyleCommand ?? (_mainStyleCommand = new RelayCommand(() => SetStyle(true, false, false)));

        public ICommand GridStyleCommand => _gridStyleCommand ?? (_gridStyleCommand = new RelayCommand(() => SetStyle(false, true, false)));

        public ICommand CompStyleCommand => _compStyleCommand ?? (_compStyleCommand = new RelayCommand(() => SetStyle(false, false, true)));

        /// <summary>
        /// A right press (the view sets IsRightClick around it) only selects the table, so the
        /// drag that follows moves it; a click selects or deselects it.
        /// </summary>
        public ICommand ClickCommand => _clickCommand ?? (_clickCommand = new RelayCommand<VenueTableDTO>(table =>
        {
            if (table.Extended.IsRightClick == true)
                table.Extended.IsChecked = true;
            else
                SelectTable(table);
        }));

        /// <summary>
        /// Opens the add-area slider with the venue's areas, against which it checks the new name.
        /// The slider gets this page's collection, so the area it adds shows here at once.
        /// </summary>
        public ICommand AddAreaCommand => _addAreaCommand ?? (_addAreaCommand = new RelayCommand(() =>
        {
            var sliderAddArea = new SliderAddAreaViewModel(_model);
            sliderAddArea.TableAreas = TableAreas;

            _model.Data.Main.Sliders.Add(sliderAddArea);
        }));

        /// <summary>
        /// Sends the selected area's name and size, then keeps the stored areas in the local file.
        /// </summary>
        public ICommand SaveAreaCommand => _saveAreaCommand ?? (_saveAreaCommand = new RelayCommand(() =>
        {
            if (SelectedArea == null) return;
            try
            {
                _model.PutTableArea(SelectedArea.Id, JObject.FromObject(new { SelectedArea.Name, SelectedArea.Width, SelectedArea.Height }));
            }
            catch
            {
                _model.AddToast(ResourcesHelper.Get("Dict_Err_NoInternetConnectionAvailable"), ToastsTypes.FailToast);
                return;
            }
            _model.InitTableAreas(FileAction.SaveToFile);
            _model.AddToast(ResourcesHelper.Get("Dict_OperationCompletedSuccessfully"), ToastsTypes.SuccessToast);
        }));

        /// <summary>
        /// Adds a new table, selected, at the canvas's top left in the selected area, in the first
        /// size the venue offers; it is posted by the next save, once it has a name and seats.
        /// </summary>
        public ICommand AddTableCommand => _addTableCommand ?? (_addTableCommand = new RelayCommand(() =>
        {
            var size = int.Parse(ShapesConstants.ShapeSizes1);
            var table = new VenueTableDTO
            {
                TableArea = SelectedArea,
                Top = 0,
                Left = 0,
                Width = size,
                Height = size
            };
            table.Extended.IsNew = true;
            table.Extended.IsChecked = true;
            Tables.Add(table);
        }));

        /// <summary>
        /// Takes the selected tables off the list; the next save deletes the stored ones.
        /// </summary>
        public ICommand RemoveTablesCommand => _removeTablesCommand ?? (_removeTablesCommand = new RelayCommand(() =>
        {
            foreach (var table in Tables.Where(x => x.Extended.IsChecked == true).ToList())
                Tables.Remove(table);
        }));

        /// <summary>
        /// Uploads a picked PNG as the venue's layout image, under the name GetLayoutImage reads,
        /// then reads it back into the local store and shows it.
        /// </summary>
        public ICommand LoadLayoutImageCommand => _loadLayoutImageCommand ?? (_loadLayoutImageCommand = new RelayCommand(() =>
        {
            var dialog = new OpenFileDialog { Filter = "Images (*.png)|*.png" };
            if (dialog.ShowDialog() != true) return;
            try
            {
                _model.PostFileToStorage(StorageContainers.Layout, _model.Data.VenueGuid + ".png", File.ReadAllBytes(dialog.FileName));
                _model.SyncAndSaveData<LayoutImageDTO>(true);
            }
            catch
            {
                _model.AddToast(ResourcesHelper.Get("Dict_Err_NoInternetConnectionAvailable"), ToastsTypes.FailToast);
                return;
            }
            ShowLayoutImage();
        }));
    }
}
