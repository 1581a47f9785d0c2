/*
 * Helper methods for the live wizard view model that move values between the active wizard step
 * and the party being edited. Selection steps (date, time, duration, size) copy the party's
 * expected time, duration and size into a JSON object, replace the field for the active step, and
 * send the copy with the party on "Notify Live ViewModel". Text-box steps load a party field into
 * TbxText with SetTbxText, and TbxTextSelection writes the parsed number back. SetEvent resets the
 * time and duration lists when the event changes. DiscardChanges resets the view model and
 * notifies the wizard and live listeners.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RenvoVel.Helpers;
using RenvoVel.Model;
using System.Windows;
using RenvoVel.Generics;

namespace RenvoVel.ViewModel
{
    partial class LiveWizardViewModel : ValidatableViewModelBase
    {
        #region private methodes
        void NotifySelection(dynamic obj = null, bool setNull = false)
        {
            // The party is not changed here: listeners get the unchanged _party together with this
            // copy, in which only the active step's field differs.
            dynamic partyjson = Newtonsoft.Json.Linq.JObject.FromObject(new
            {
                ExpectedDateTime = _party.ExpectedDateTime,
                ExpectedDurationDateTime = _party.ExpectedDurationDateTime,
                Size = _party.Size,
            });

            if (_wizardType == WizardTypes.Date)
            {
                // A value passed in as obj takes priority over the selected list item.
                if (obj != null)
                {
                    partyjson.ExpectedDateTime = obj;
                }
                else
                {
                    // Only the date changes and the current time of day is kept: picking a new day
                    // with 21:30 set gives that day at 21:30, and with no time set yet at 00:00.
                    partyjson.ExpectedDateTime = ((WizardDate)_wizardSelectedItem).Date.Add(_party.ExpectedDateTime.GetValueOrDefault().TimeOfDay);
                }
            }
            else if (_wizardType == WizardTypes.Time)
            {
                if (obj != null)
                {
                    partyjson.ExpectedDateTime = obj;
                }
                else
                {
                    partyjson.ExpectedDateTime = ((WizardTime)_wizardSelectedItem).Time;
                }
            }
            else if (_wizardType == WizardTypes.Duration)
            {
                // The selected item must have the type that matches the step, or the cast throws
                // InvalidCastException.
                partyjson.ExpectedDurationDateTime = ((WizardDuration)_wizardSelectedItem).Duration;
            }
            else if (_wizardType == WizardTypes.Size)
            {
                partyjson.Size = ((WizardSize)_wizardSelectedItem).Size;
            }
            App.Messenger.NotifyColleagues("Notify Live ViewModel", new
            {
                Place = default(int?),
                Type = _wizardType,
                Party = _party,
                partyjson = partyjson
            });
        }


        void ClearIsSelected()
        {
            {
                // Selected items are set to null rather than false, which clears their three-state
                // IsSelected flag.
                if (WizardItems != null && WizardItems is IEnumerable<WizardBase>)
                    foreach (var item in ((IEnumerable<WizardBase>)WizardItems).Where(x => x.IsSelected == true))
                    {
                        item.IsSelected = null;
                    }
            }
        }

        void SetTbxText()
        {
            if (_wizardType == WizardTypes.Spending)
            {
                TbxText = ConverterHelper.ToString(_party.Spending);
            }
            else if (_wizardType == WizardTypes.MinimumSpending)
            {
                // A stored minimum of -1 is shown as "0". Any other value, including null, is
                // formatted by ConverterHelper.ToString.
                if (_party.MinimumSpending == -1 && _party.MinimumSpending != null)
                    TbxText = "0";
                else
                    TbxText = ConverterHelper.ToString(_party.MinimumSpending);
            }
            else if (_wizardType == WizardTypes.MinimumBottles)
            {
                TbxText = ConverterHelper.ToString(_party.MinimumBottles);
            }
            else if (_wizardType == WizardTypes.Notes)
            {
                TbxText = _party.Notes;
            }
            else
            {
                TbxText = null;
            }
        }

        bool TbxTextSelection(double? obj = null)
        {
            if (obj != null)
            {
                // The passed number is written to the backing field rather than through the
                // TbxText setter, and the checks below then read the text.
                _tbxText = ConverterHelper.ToString(obj);
            }

            if (!String.IsNullOrWhiteSpace(TbxText))
            {
                // Text that is not empty and does not parse shows a failure toast and returns
                // false, so the party stays unchanged. Empty or whitespace text skips this check.
                if (TbxText.ToDouble() == null)
                {
                    _model.AddToast("Dict_Valid_InvalidInput".Get(), ToastsTypes.FailToast);
                    return false;
                }
            }

            double? number = TbxText.ToDouble();

            if (_wizardType == WizardTypes.Spending)
            {
                _party.Spending = number;
            }
            else if (_wizardType == WizardTypes.MinimumSpending)
            {
                // Entering -1 turns on NoMinimum and keeps the previous MinimumSpending, instead
                // of storing -1 as an amount.
                if (number == -1 && number != null)
                {
                    _party.NoMinimum = true;
                }
                else
                {
                    _party.MinimumSpending = number;
                }
            }
            else if (_wizardType == WizardTypes.MinimumBottles)
            {
                // The explicit cast truncates toward zero, so 2.7 becomes 2 bottles.
                _party.MinimumBottles = (int?)number;
            }

            // Other steps, including Notes, return true without storing anything here.
            return true;
        }


        void SetSearchPatrons()
        {
            // The search fields and counters are cleared only for the patron and contact steps.
            if (_wizardType == WizardTypes.AddPatron || _wizardType == WizardTypes.AddContact)
            {
                TbxPatronName = string.Empty;
                TbxPatronPhone = string.Empty;
                SearchCount = 0;
                SearchTotal = 0;
            }
        }

        void ChangeMainView()
        {
            // Visible is sent as 2 while recommendations are shown and 0 otherwise, always with
            // Place 0.
            var visible = 2;
            if (!IsRecommendations)
            {
                visible = 0;
            }

            App.Messenger.NotifyColleagues("Notify Live ViewModel", new { Place = 0, Visible = visible, Party = _party });
        }

        void DiscardChanges(DialogDTO obj)
        {
            // A null dialog result is treated as a confirmation, so calling this with null
            // discards at once.
            if (obj == null || obj.Result)
            {
                ResetVM();
                App.Messenger.NotifyColleagues("Wizard Live", new LiveWizardDTO());
                App.Messenger.NotifyColleagues("Notify Live ViewModel", new { Visible = 2, Party = default(PartyDTO) });
            }
        }
        #endregion


        #region public methodes

        internal void CloseWizard()
        {
            SetIsVisible(false);
        }

        internal void SetEvent(EventDTO vEvent)
        {
            // If the event has the same Id, the method returns early and the current lists and
            // selection are kept.
            if (_vEvent != null && _vEvent.Id == vEvent.Id)
                return;

            _vEvent = vEvent;
            _timeList = null;
            _durationList = null;

            if (_wizardType == WizardTypes.Time)
            {
                _timeList = null;
                WizardItems = TimeList;
                // The item is matched by exact DateTime equality with the party's expected time.
                // If none matches, the selection becomes null.
                _wizardSelectedItem = TimeList.FirstOrDefault(x => x.Time == _party.ExpectedDateTime);
            }
            else if (_wizardType == WizardTypes.Duration)
            {
                _durationList = null;
                WizardItems = DurationList;
                _wizardSelectedItem = DurationList.FirstOrDefault(x => x.Duration == _party.ExpectedDurationDateTime);
            }

            // This is raised for every step type, including steps where the selection was not
            // changed.
            RaisePropertyChanged(() => WizardSelectedItem);
        }

        #endregion
    }
}
