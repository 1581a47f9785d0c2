/*
 * Drives a slider form that adds a table area. The user types a name, and it is validated on every
 * edit. The add command posts a new area through the shared KioskModel, records it in the model's
 * data, saves it to file, appends it to the bound TableAreas list and closes the slider.
 * TableAreas must be assigned before a non-empty name is validated, because the uniqueness rule
 * reads it.
 */
using MvvmFoundation.Wpf;
using MvvmValidation;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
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
    class SliderAddAreaViewModel : ValidatableViewModelBase
    {

        /// <summary>
        /// Rules are registered here, so validation triggered by the AreaName setter works from the
        /// first edit.
        /// </summary>
        public SliderAddAreaViewModel(KioskModel model)
        {
            _model = model;
            ConfigureValidationRules();
        }

        #region Properties
        private ObservableCollection<TableAreaDTO> _tableAreas;
        public ObservableCollection<TableAreaDTO> TableAreas
        {
            get { return _tableAreas; }
            set
            {
                _tableAreas = value;
                RaisePropertyChanged(() => TableAreas);
            }
        }

        private string _areaName;
        public string AreaName
        {
            get { return _areaName; }
            set
            {
                _areaName = value;
                RaisePropertyChanged("AreaName");
                Validator.Validate(() => AreaName);
            }
        }

        #endregion

        #region Methods

        public override void OnClosing()
        {
            _model.CloseSlider();
        }

        /// <summary>
        /// Builds the request body for a new area: the entered name, a head position of 0,0 and a
        /// fixed 700 by 700 size.
        /// </summary>
        JObject ToTableAreaModel()
        {
            return JObject.FromObject(new
            {
                Name = AreaName,
                HeadPositionX = 0,
                HeadPositionY = 0,
                Width = 700,
                Height = 700
            });
        }


        #endregion

        #region Commands
        private RelayCommand _addNewTableAreaCommand;
        public ICommand AddNewTableAreaCommand
        {
            get
            {
                return _addNewTableAreaCommand ?? (_addNewTableAreaCommand = new RelayCommand(() =>
                   {
                       // Re-checking every rule here means a click with an untouched, empty name
                       // still shows the required-name error as a toast instead of posting.
                       ValidationResult result = Validator.ValidateAll();
                       if (!result.IsValid)
                       {
                           _model.AddToast(result.ToString(), ToastsTypes.FailToast);
                           return;
                       }
                       TableAreaDTO newArea = _model.PostTableArea(ToTableAreaModel());
                       _model.Data.TableAreas.Add(newArea);
                       // Runs after the new area is added to Data.TableAreas, so the saved file
                       // includes it; the bound TableAreas collection is updated in the next step.
                       _model.InitTableAreas(FileAction.SaveToFile);
                       TableAreas.Add(newArea);
                       _model.CloseSlider();
                   }));
            }
        }

        #endregion

        private void ConfigureValidationRules()
        {
            Validator.AddRequiredRule(() => AreaName,
                String.Format(ResourcesHelper.Get("Dict_Valid_IsRequired"), ResourcesHelper.Get("Dict_AreaName")));

            Validator.AddRule(() => AreaName,
                () =>
                {
                    if (!string.IsNullOrEmpty(AreaName))
                    {
                        string message = String.Format(ResourcesHelper.Get("Dict_Valid_AlreadyExist"),
                            ResourcesHelper.Get("Dict_AreaName"), AreaName);
                        // The name must exactly match an entry in TableAreas to fail, so "Bar" and
                        // "bar" count as different names; a name already in TableAreas fails with
                        // the AlreadyExist message.
                        return RuleResult.Assert(!TableAreas.Select(x => x.Name).Contains(AreaName),
                            message);
                    }

                    return RuleResult.Valid();
                });
        }
    }
}
