using System.Collections.ObjectModel;
using System.Windows.Input;
using MvvmFoundation.Wpf;
using RenvoVel.Model;

namespace RenvoVel.ViewModel
{
    /// <summary>
    /// Settings page for the venue's tables: the layout editor with three ways to show the tables
    /// (main: click and drag to edit, grid, comp), and the slider that adds a table area.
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

        public SettingsTablesViewModel(KioskModel model) : base(model)
        {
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
        /// </summary>
        public ICommand AddAreaCommand => _addAreaCommand ?? (_addAreaCommand = new RelayCommand(() =>
        {
            var sliderAddArea = new SliderAddAreaViewModel(_model);
            sliderAddArea.TableAreas = new ObservableCollection<TableAreaDTO>(_model.Data.TableAreas);

            _model.Data.Main.Sliders.Add(sliderAddArea);
        }));
    }
}
