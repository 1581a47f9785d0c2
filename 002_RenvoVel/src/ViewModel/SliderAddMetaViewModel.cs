/*
 * Drives a slider form that adds one metadata item either to an existing section chosen in
 * SelectedMetadata or to a new section whose id is typed into NewMetadata. The two inputs exclude
 * each other: setting either one clears the other. The add command first matches a typed id
 * against existing sections and validates the order field. It then builds the item and appends it
 * to the matched or new section in the Metadata collection before closing the slider.
 */
using MvvmFoundation.Wpf;
using MvvmValidation;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Linq.Expressions;
using System.Windows;
using System.Windows.Input;
using RenvoVel.Helpers;
using RenvoVel.Model;

namespace RenvoVel.ViewModel
{
    class SliderAddMetaViewModel : ValidatableViewModelBase
    {

        public SliderAddMetaViewModel(KioskModel model)
        {
            _model = model;
            ConfigureValidationRules();
        }

        /// <summary>
        /// Sections shown by the form; the add command both searches and appends to it, so it must
        /// be set before the command runs.
        /// </summary>
        public ObservableCollection<MetadataDTO> Metadata { get; set; }

        private MetadataDTO _selectedMetadata;
        public MetadataDTO SelectedMetadata
        {
            get
            {
                return _selectedMetadata;
            }
            set
            {
                _selectedMetadata = value;
                // Clearing NewMetadata re-enters its setter with null, which skips its own
                // clearing branch, so the two setters never loop.
                if (_selectedMetadata != null && NewMetadata != null)
                {
                    NewMetadata = null;
                }
                RaisePropertyChanged(() => SelectedMetadata);
            }
        }

        private string _newMetadata;
        public string NewMetadata
        {
            get
            {
                return _newMetadata;
            }
            set
            {
                _newMetadata = value;
                // A null or empty value leaves the selection alone, so the clearing done by the
                // SelectedMetadata setter does not undo the selection.
                if (!String.IsNullOrEmpty(_newMetadata) && SelectedMetadata != null)
                {
                    SelectedMetadata = null;
                }
                RaisePropertyChanged(() => NewMetadata);
            }
        }

        private string _itemName;
        public string ItemName
        {
            get {
                return _itemName;
            }
            set
            {
                _itemName = value;
                RaisePropertyChanged(() => ItemName);
            }
        }

        private string _itemOrder;
        public string ItemOrder
        {
            get
            {
                return _itemOrder;
            }
            set
            {
                _itemOrder = value;
                RaisePropertyChanged(() => ItemOrder);
            }
        }
        private string _itemValue;
        public string ItemValue
        {
            get
            {
                return _itemValue;
            }
            set
            {
                _itemValue = value;
                RaisePropertyChanged(() => ItemValue);
            }
        }
        #region Methods

        public override void OnClosing()
        {
            _model.CloseSlider();
        }
        #endregion

        #region Commands

        private RelayCommand _addNewMetaCommand;
        public ICommand AddNewMetaCommand
        {
            get
            {
                return _addNewMetaCommand ?? (_addNewMetaCommand = new RelayCommand(() =>
                {
                    if (!String.IsNullOrEmpty(NewMetadata))
                    {
                        // A typed id that matches a section's MetadataId selects that section, and
                        // the setter then clears NewMetadata, so the item joins that section. With
                        // no match, SelectedMetadata becomes null while NewMetadata keeps the
                        // text, which leads to the new-section branch below.
                        SelectedMetadata = Metadata.FirstOrDefault(x => x.MetadataId == NewMetadata) ;
                    }
                    ValidationResult result = Validator.ValidateAll();
                    if (!result.IsValid)
                    {
                        _model.AddToast(result.ToString(), ToastsTypes.FailToast);
                        return;
                    }
                    // ItemId -1 and IsSystem false mark a user-added item. An empty ItemOrder gives
                    // order 0; non-numeric text fails the ItemOrder rule validated above.
                    var item = new MetadataItemDTO()
                    {
                        IsSystem = false,
                        ItemId = -1,
                        ItemName = ItemName,
                        ItemOrder = int.Parse(String.IsNullOrEmpty(ItemOrder) ? "0" : ItemOrder),
                        ItemValue = ItemValue
                    };
                    if (SelectedMetadata != null)
                    {
                        SelectedMetadata.MetadataItems.Add(item);
                    } else
                    {
                        // The new section gets an empty Guid as Id and a display name looked up
                        // from a key built on the typed id, e.g. id "Tags" gives key
                        // "Dict_Metadata_Section_Tags".
                        Metadata.Add(new MetadataDTO()
                        {
                            Id = Guid.Empty,
                            MetadataItems = new ObservableCollection<MetadataItemDTO>() { item },
                            MetadataId = NewMetadata,
                            MetadataName = ResourcesHelper.Get(String.Format("Dict_Metadata_Section_{0}", NewMetadata))
                        });
                    }
                    _model.CloseSlider();
                }));
            }
        }

        #endregion

        /// <summary>
        /// Only ItemOrder has a rule, so ItemName and ItemValue reach the new item unchecked,
        /// whether empty or not.
        /// </summary>
        private void ConfigureValidationRules()
        {
            // The order box (ItemOrder) takes a whole number or nothing.
            Validator.AddRule(() => ItemOrder,
                () => RuleResult.Assert(String.IsNullOrEmpty(ItemOrder) || int.TryParse(ItemOrder, out _), ResourcesHelper.Get("Dict_Valid_InvalidInput")));
        }
    }
}
