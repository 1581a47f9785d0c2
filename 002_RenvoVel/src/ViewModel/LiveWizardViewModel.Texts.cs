/*
 * Works out which step a live wizard panel shows and fills in that step's localized button texts,
 * title and subtitle. A step type comes either straight from the DTO's Type or from a JSON array
 * in its Value. The array is walked one entry at a time through the shared IsWizardArrMode,
 * _wizardArr and _wizardArrIndex state. Hiding the panel moves on to the next array entry while
 * any remain, and only resets everything after the last one. The text helpers each read
 * _wizardType and pick a resource string, or null for types they do not list.
 */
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
        /// Returns the step type to show and updates the array-mode state along the way. An active
        /// array takes priority over the DTO, so a DTO passed while stepping through an array is
        /// ignored. A null Type with a non-empty Value starts array mode. Any other DTO yields its
        /// Type as is.
        /// </summary>
        private string GetWizardType(LiveWizardDTO lwDto)
        {
            string type = null;

            if (IsWizardArrMode)
            {
                // A null index makes the lifted comparison false on its own, and an index past the
                // end also lands in the else branch. Both cases give a null type.
                if (_wizardArr.Count > _wizardArrIndex && _wizardArrIndex != null)
                {
                    type = _wizardArr[(int)_wizardArrIndex].ToString();

                    // Once set, the flag is only ever narrowed here: it stays true while a Time
                    // entry remains at or after the current index. For example, with
                    // ["Size","Time","Notes"] it is true at index 1 and false at index 2, because
                    // Skip(2) leaves only "Notes".
                    if (HandledWizardSelection)
                    {
                        HandledWizardSelection = _wizardArr.Skip((int)_wizardArrIndex).Any(x => (string)x == WizardTypes.Time);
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
                // Concatenating with "" turns the first JToken into its string form, which is
                // compared against the WizardTypes strings.
                type = "" + _wizardArr[0];

                // Records whether any entry in the whole array is a Time step.
                HandledWizardSelection = _wizardArr.Any(x => (string)x == WizardTypes.Time);
            }
            else
            {
                type = lwDto.Type;
            }

            // Compares the step type that is still current against the new one, so the
            // recommendations flag is cleared when the wizard leaves a Tables step.
            if (WizardType == WizardTypes.Tables && type != WizardTypes.Tables)
            {
                IsRecommendations = false;
            }
            
            return type;
        }

        #endregion

        #region Internal Methods

        /// <summary>
        /// Hiding either advances to the next array step or fully resets the wizard. Showing simply
        /// sets IsVisible.
        /// </summary>
        internal void SetIsVisible(bool isVisible)
        {
            if (isVisible == false)
            {
                // For example, with 3 entries at index 1, 3 > 2 holds, so the index moves to 2 and
                // the wizard re-inits. At index 2, 3 > 3 fails and the reset below runs.
                if (IsWizardArrMode && _wizardArr.Count > _wizardArrIndex + 1)
                {
                    _wizardArrIndex += 1;
                    // The empty DTO is enough here because GetWizardType reads the array first
                    // while IsWizardArrMode is still true. Returning early skips the IsVisible
                    // assignment, so the panel stays shown for the next step.
                    Init(_party, new LiveWizardDTO());
                    return;
                }

                // Clears every piece of step state, so the next Init starts outside array mode at
                // index 0.
                WizardType = null;
                WizardItems = null;
                WizardSelectedItem = null;
                TbxText = null;
                IsWizardArrMode = false;
                HandledWizardSelection = false;
                IsRecommendations = false;
                _wizardArrIndex = 0;

                // Lets the party push its property changes after the wizard closes. This is
                // skipped when no party is set.
                if (_party != null) _party.RaiseProperties();
            }

            // This should always be after the previous ifs
            IsVisible = isVisible;
        }

        #endregion

        #region Private Helpers

        /// <summary>
        /// Types that are not listed, or a null _wizardType, get no right button because the text
        /// is null.
        /// </summary>
        private void SetRightBtnText()
        {
            if (_wizardType == WizardTypes.Size ||
                _wizardType == WizardTypes.Date ||
                _wizardType == WizardTypes.Status ||
                _wizardType == WizardTypes.Time ||
                _wizardType == WizardTypes.Duration ||
                _wizardType == WizardTypes.LockedTables ||
                _wizardType == WizardTypes.Flag ||
                _wizardType == WizardTypes.Referrer ||
                _wizardType == WizardTypes.Occasion ||
                _wizardType == WizardTypes.Stage ||
                _wizardType == WizardTypes.Spending ||
                _wizardType == WizardTypes.MinimumSpending ||
                _wizardType == WizardTypes.MinimumBottles ||
                _wizardType == WizardTypes.Notes ||
                _wizardType == WizardTypes.AddPatron ||
                _wizardType == WizardTypes.Tables ||
                _wizardType == WizardTypes.StatusFilter ||
                _wizardType == WizardTypes.FlagFilter ||
                _wizardType == WizardTypes.AddContact ||
                _wizardType == WizardTypes.StatusSave ||
                _wizardType == WizardTypes.FlagSave ||
                _wizardType == WizardTypes.Attributes ||
                _wizardType == WizardTypes.BookedBy)
            {
                RightBtnText = ResourcesHelper.Get("Dict_Cancel");
            }
            else if (_wizardType == WizardTypes.RemovePatrons)
            {
                RightBtnText = ResourcesHelper.Get("Dict_Close");
            }
            else
            {
                RightBtnText = null;
            }
        }

        /// <summary>
        /// Each type gets at most one left-button label. Status, Duration, LockedTables and
        /// StatusSave fall through to null, as does any type not listed.
        /// </summary>
        private void SetLeftBtnText()
        {
            if (_wizardType == WizardTypes.Date)
            {
                LeftBtnText = ResourcesHelper.Get("Dict_Today");
            }
            else if (_wizardType == WizardTypes.Time)
            {
                LeftBtnText = ResourcesHelper.Get("Dict_Now");
            }
            else if (_wizardType == WizardTypes.Referrer ||
                     _wizardType == WizardTypes.Flag ||
                     _wizardType == WizardTypes.Occasion ||
                     _wizardType == WizardTypes.Stage ||
                     _wizardType == WizardTypes.FlagFilter ||
                     _wizardType == WizardTypes.FlagSave)
            {
                LeftBtnText = ResourcesHelper.Get("Dict_Clear");
            }
            else if (_wizardType == WizardTypes.AddPatron ||
                     _wizardType == WizardTypes.AddContact ||
                     _wizardType == WizardTypes.BookedBy)
            {
                LeftBtnText = ResourcesHelper.Get("Dict_New");
            }
            else if (_wizardType == WizardTypes.Spending ||
                     _wizardType == WizardTypes.MinimumSpending ||
                     _wizardType == WizardTypes.MinimumBottles ||
                     _wizardType == WizardTypes.Notes ||
                     _wizardType == WizardTypes.Tables ||
                     _wizardType == WizardTypes.Attributes)
            {
                LeftBtnText = ResourcesHelper.Get("Dict_Save");
            }
            else if (_wizardType == WizardTypes.RemovePatrons)
            {
                LeftBtnText = ResourcesHelper.Get("Dict_Remove");
            }
            else if (_wizardType == WizardTypes.StatusFilter)
            {
                LeftBtnText = ResourcesHelper.Get("Dict_General");
            }
            else if (_wizardType == WizardTypes.Size)
            {
                LeftBtnText = ResourcesHelper.Get("Dict_Add");
            }
            else
            {
                LeftBtnText = null;   
            }
        }

        /// <summary>
        /// Some variant types share one title: the three Status types, the three Flag types, and
        /// AddPatron with AddContact.
        /// </summary>
        private void SetTitle()
        {
            if (_wizardType == WizardTypes.Size)
            {
                Title = ResourcesHelper.Get("Dict_SelectNumberOfGuest");
            }
            else if (_wizardType == WizardTypes.Date)
            {
                Title = ResourcesHelper.Get("Dict_SelectPartyDate");
            }
            else if (_wizardType == WizardTypes.Status ||
                     _wizardType == WizardTypes.StatusFilter || 
                     _wizardType == WizardTypes.StatusSave)
            {
                Title = ResourcesHelper.Get("Dict_SelectStatus");
            }
            else if (_wizardType == WizardTypes.Time)
            {
                Title = ResourcesHelper.Get("Dict_SelectPartyTime");
            }
            else if (_wizardType == WizardTypes.Duration)
            {
                Title = ResourcesHelper.Get("Dict_SelectEndTime");
            }
            else if (_wizardType == WizardTypes.LockedTables)
            {
                Title = ResourcesHelper.Get("Dict_IsTablesLocked");
            }
            else if (_wizardType == WizardTypes.Flag ||
                     _wizardType == WizardTypes.FlagFilter ||
                     _wizardType == WizardTypes.FlagSave)
            {
                Title = ResourcesHelper.Get("Dict_SelectFlag");
            }
            else if (_wizardType == WizardTypes.Referrer)
            {
                Title = ResourcesHelper.Get("Dict_SelectReferrer");
            }
            else if (_wizardType == WizardTypes.Occasion)
            {
                Title = ResourcesHelper.Get("Dict_SelectOccasionType");
            }
            else if (_wizardType == WizardTypes.Stage)
            {
                Title = ResourcesHelper.Get("Dict_SelectOrderStatus");
            }
            else if (_wizardType == WizardTypes.Spending)
            {
                Title = ResourcesHelper.Get("Dict_EnterSpending");
            }
            else if (_wizardType == WizardTypes.MinimumSpending)
            {
                Title = ResourcesHelper.Get("Dict_EnterMinimumSpending");
            }
            else if (_wizardType == WizardTypes.MinimumBottles)
            {
                Title = ResourcesHelper.Get("Dict_EnterMinimumBottles");
            }
            else if (_wizardType == WizardTypes.Notes)
            {
                Title = ResourcesHelper.Get("Dict_EnterPartyNotes");
            }
            else if (_wizardType == WizardTypes.RemovePatrons)
            {
                Title = ResourcesHelper.Get("Dict_GuestList");
            }
            else if (_wizardType == WizardTypes.AddPatron ||
                     _wizardType == WizardTypes.AddContact)
            {
                Title = ResourcesHelper.Get("Dict_SearchPatron");
            }
            else if (_wizardType == WizardTypes.Tables)
            {
                Title = ResourcesHelper.Get("Dict_SelectTables");
            }
            else if (_wizardType == WizardTypes.Attributes)
            {
                Title = ResourcesHelper.Get("Dict_SelectAttribute");
            }
            else if (_wizardType == WizardTypes.BookedBy)
            {
                Title = ResourcesHelper.Get("Dict_SelectBookedBy");
            }
            else
            {
                Title = null;
            }
        }

        private void SetSubTitle()
        {
            // StatusFilter, FlagFilter and AddContact are not in this list, so those steps show no
            // subtitle even though they have a title.
            if (_wizardType == WizardTypes.Size ||
                _wizardType == WizardTypes.Date ||
                _wizardType == WizardTypes.Status ||
                _wizardType == WizardTypes.Time ||
                _wizardType == WizardTypes.Duration ||
                _wizardType == WizardTypes.LockedTables ||
                _wizardType == WizardTypes.Flag ||
                _wizardType == WizardTypes.Referrer ||
                _wizardType == WizardTypes.Occasion ||
                _wizardType == WizardTypes.Stage ||
                _wizardType == WizardTypes.Spending ||
                _wizardType == WizardTypes.MinimumSpending ||
                _wizardType == WizardTypes.MinimumBottles ||
                _wizardType == WizardTypes.Notes ||
                _wizardType == WizardTypes.RemovePatrons ||
                _wizardType == WizardTypes.AddPatron ||
                _wizardType == WizardTypes.Tables ||
                _wizardType == WizardTypes.StatusSave ||
                _wizardType == WizardTypes.FlagSave ||
                _wizardType == WizardTypes.Attributes ||
                _wizardType == WizardTypes.BookedBy)
            {
                // This needs _party to be set; a null ExpectedDateTime shows as empty and a null
                // Size as 0. TrimStart drops the leading comma and space that remain when the
                // format starts with the party title and that title is empty.
                SubTitle = string.Format(ResourcesHelper.Get("Dict_LiveSubTitle"), _party.Title,(_party.Size ?? 0), _party.ExpectedDateTime?.ToString(ResourcesHelper.Get("Dict_Date_DateTime1"))).TrimStart(',', ' ');
            }
            else
            {
                // Unlisted types get no subtitle, and _party is not read for them.
                SubTitle = null;
            }
        }

        #endregion
    }
}
