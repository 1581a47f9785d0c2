using System;
using System.Dynamic;
using System.Linq;
using RenvoVel.Model;
using RenvoVel.Helpers;
using Newtonsoft.Json.Linq;

namespace RenvoVel.ViewModel
{
    internal partial class LiveWizardViewModel : ValidatableViewModelBase
    {
        #region Private Methods

        /// <summary>
        /// Chooses the step type to show. In chain mode it reads the current entry of _wizardArr,
        /// and returns null once the index runs past the end.
        /// </summary>
        private string GetWizardType(LiveWizardDTO lwDto)
        {
            string type = null;

            if (IsWizardArrMode)
            {
                // _wizardArrIndex is nullable, so if it is null the lifted comparison is false and
                // the else branch runs.
                if (_wizardArr.Count > _wizardArrIndex && _wizardArrIndex != null)
                {
                    type = _wizardArr[(int)_wizardArrIndex].ToString();

                    if (HandledWizardSelection)
                    {
                        // HandledWizardSelection stays true only while a "7" remains at or after
                        // the current step. Once it turns false, nothing here sets it back to true
                        // for the rest of the chain.
                        HandledWizardSelection = _wizardArr.Skip((int)_wizardArrIndex).Any(x => (string)x == "7");
                    }
                }
                else
                {
                    type = null;
                }
            }
            else if (lwDto.Type == null && lwDto.Value != null && lwDto.Value != "[]")
            {
                IsWizardArrMode = true;
                _wizardArr = JArray.Parse(lwDto.Value.ToString());
                _wizardArrIndex = 0;
                type = "" + _wizardArr[0];

                // Checks the whole chain from the start, so this is true if any step is a "7".
                HandledWizardSelection = _wizardArr.Any(x => (string)x == "7");
            }
            else
            {
                type = lwDto.Type;
            }

            // WizardType still holds the previous step here. Leaving a "3" step for any other type
            // clears IsRecommendations.
            if (WizardType == "3" && type != "3")
            {
                IsRecommendations = false;
            }
            
            return type;
        }

        #endregion

        #region Internal Methods

        /// <summary>
        /// Hiding a chained wizard moves to the next step instead of closing. With three steps,
        /// hiding at index 1 advances to index 2, and hiding at index 2 does the full reset.
        /// </summary>
        internal void SetIsVisible(bool isVisible)
        {
            if (isVisible == false)
            {
                // If _wizardArrIndex is null, the sum is null and the comparison is false, so the
                // wizard resets.
                if (IsWizardArrMode && _wizardArr.Count > _wizardArrIndex + 1)
                {
                    _wizardArrIndex += 1;
                    // Re-runs Init for the same party with an empty DTO. Its null Type and null
                    // Value leave the chain mode set above in charge.
                    Init(_party, new LiveWizardDTO());
                    // Returns before the IsVisible assignment, so the wizard stays shown while the
                    // chain continues.
                    return;
                }

                WizardType = null;
                WizardItems = null;
                WizardSelectedItem = null;
                TbxText = null;
                IsWizardArrMode = false;
                HandledWizardSelection = false;
                IsRecommendations = false;
                _wizardArrIndex = 0;

                // Raises the party's properties so its bindings show any edits made during the
                // wizard.
                if (_party != null) _party.RaiseProperties();
            }

            // This should always be after the previous ifs
            IsVisible = isVisible;
        }

        #endregion

        #region Private Helpers

        /// <summary>
        /// Every known step gets Cancel except "11", which gets Close. Any other type clears the
        /// caption to null.
        /// </summary>
        private void SetRightBtnText()
        {
            if (_wizardType == "1" ||
                _wizardType == "6" ||
                _wizardType == "12" ||
                _wizardType == "7" ||
                _wizardType == "5" ||
                _wizardType == "4" ||
                _wizardType == "15" ||
                _wizardType == "9" ||
                _wizardType == "13" ||
                _wizardType == "14" ||
                _wizardType == "16" ||
                _wizardType == "18" ||
                _wizardType == "17" ||
                _wizardType == "10" ||
                _wizardType == "19" ||
                _wizardType == "3" ||
                _wizardType == "100" ||
                _wizardType == "101" ||
                _wizardType == "0" ||
                _wizardType == "102" ||
                _wizardType == "103" ||
                _wizardType == "2" ||
                _wizardType == "8")
            {
                RightBtnText = ResourcesHelper.Get("Dict_Cancel");
            }
            else if (_wizardType == "11")
            {
                RightBtnText = ResourcesHelper.Get("Dict_Close");
            }
            else
            {
                RightBtnText = null;
            }
        }

        /// <summary>
        /// Each type gets at most one left caption. Types listed in no branch, such as "12", "4"
        /// and "5", get null.
        /// </summary>
        private void SetLeftBtnText()
        {
            if (_wizardType == "6")
            {
                LeftBtnText = ResourcesHelper.Get("Dict_Today");
            }
            else if (_wizardType == "7")
            {
                LeftBtnText = ResourcesHelper.Get("Dict_Now");
            }
            else if (_wizardType == "9" ||
                     _wizardType == "15" ||
                     _wizardType == "13" ||
                     _wizardType == "14" ||
                     _wizardType == "101" ||
                     _wizardType == "103")
            {
                LeftBtnText = ResourcesHelper.Get("Dict_Clear");
            }
            else if (_wizardType == "19" ||
                     _wizardType == "0" ||
                     _wizardType == "8")
            {
                LeftBtnText = ResourcesHelper.Get("Dict_New");
            }
            else if (_wizardType == "16" ||
                     _wizardType == "18" ||
                     _wizardType == "17" ||
                     _wizardType == "10" ||
                     _wizardType == "3" ||
                     _wizardType == "2")
            {
                LeftBtnText = ResourcesHelper.Get("Dict_Save");
            }
            else if (_wizardType == "11")
            {
                LeftBtnText = ResourcesHelper.Get("Dict_Remove");
            }
            else if (_wizardType == "100")
            {
                LeftBtnText = ResourcesHelper.Get("Dict_General");
            }
            else if (_wizardType == "1")
            {
                LeftBtnText = ResourcesHelper.Get("Dict_Add");
            }
            else
            {
                LeftBtnText = null;   
            }
        }

        private void SetTitle()
        {
            if (_wizardType == "1")
            {
                Title = ResourcesHelper.Get("Dict_SelectNumberOfGuest");
            }
            else if (_wizardType == "6")
            {
                Title = ResourcesHelper.Get("Dict_SelectPartyDate");
            }
            else if (_wizardType == "12" ||
                     _wizardType == "100" || 
                     _wizardType == "102")
            {
                Title = ResourcesHelper.Get("Dict_SelectStatus");
            }
            else if (_wizardType == "7")
            {
                Title = ResourcesHelper.Get("Dict_SelectPartyTime");
            }
            else if (_wizardType == "5")
            {
                Title = ResourcesHelper.Get("Dict_SelectEndTime");
            }
            else if (_wizardType == "4")
            {
                Title = ResourcesHelper.Get("Dict_IsTablesLocked");
            }
            else if (_wizardType == "15" ||
                     _wizardType == "101" ||
                     _wizardType == "103")
            {
                Title = ResourcesHelper.Get("Dict_SelectFlag");
            }
            else if (_wizardType == "9")
            {
                Title = ResourcesHelper.Get("Dict_SelectReferrer");
            }
            else if (_wizardType == "13")
            {
                Title = ResourcesHelper.Get("Dict_SelectOccasionType");
            }
            else if (_wizardType == "14")
            {
                Title = ResourcesHelper.Get("Dict_SelectOrderStatus");
            }
            else if (_wizardType == "16")
            {
                Title = ResourcesHelper.Get("Dict_EnterSpending");
            }
            else if (_wizardType == "18")
            {
                Title = ResourcesHelper.Get("Dict_EnterMinimumSpending");
            }
            else if (_wizardType == "17")
            {
                Title = ResourcesHelper.Get("Dict_EnterMinimumBottles");
            }
            else if (_wizardType == "10")
            {
                Title = ResourcesHelper.Get("Dict_EnterPartyNotes");
            }
            else if (_wizardType == "11")
            {
                Title = ResourcesHelper.Get("Dict_GuestList");
            }
            else if (_wizardType == "19" ||
                     _wizardType == "0")
            {
                Title = ResourcesHelper.Get("Dict_SearchPatron");
            }
            else if (_wizardType == "3")
            {
                Title = ResourcesHelper.Get("Dict_SelectTables");
            }
            else if (_wizardType == "2")
            {
                Title = ResourcesHelper.Get("Dict_SelectAttribute");
            }
            else if (_wizardType == "8")
            {
                Title = ResourcesHelper.Get("Dict_SelectBookedBy");
            }
            else
            {
                Title = null;
            }
        }

        /// <summary>
        /// Types "0", "100" and "101" get no subtitle.
        /// </summary>
        private void SetSubTitle()
        {
            if (_wizardType == "1" ||
                _wizardType == "6" ||
                _wizardType == "12" ||
                _wizardType == "7" ||
                _wizardType == "5" ||
                _wizardType == "4" ||
                _wizardType == "15" ||
                _wizardType == "9" ||
                _wizardType == "13" ||
                _wizardType == "14" ||
                _wizardType == "16" ||
                _wizardType == "18" ||
                _wizardType == "17" ||
                _wizardType == "10" ||
                _wizardType == "11" ||
                _wizardType == "19" ||
                _wizardType == "3" ||
                _wizardType == "102" ||
                _wizardType == "103" ||
                _wizardType == "2" ||
                _wizardType == "8")
            {
                // This needs _party to be set; a null ExpectedDateTime shows as empty and a null
                // Size as 0. TrimStart drops the leading comma and space that remain when the
                // format starts with the party title and that title is empty.
                SubTitle = string.Format(ResourcesHelper.Get("Dict_LiveSubTitle"), _party.Title,(_party.Size ?? 0), _party.ExpectedDateTime?.ToString(ResourcesHelper.Get("Dict_Date_DateTime1"))).TrimStart(',', ' ');
            }
            else
            {
                SubTitle = null;
            }
        }

        #endregion
    }
}
