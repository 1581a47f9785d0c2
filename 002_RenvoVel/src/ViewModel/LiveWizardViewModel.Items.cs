/*
 * Fills the live wizard with the choices for whichever wizard type is active, and marks the entry
 * that matches the party's current value. SetWizardItems branches on _wizardType. In most branches
 * it points WizardItems at that type's list and finds _wizardSelectedItem from the party's
 * matching field. It then flags the found item, raises the WizardSelectedItem change and sets a
 * scroll request for the view. The selected argument is read only by the two filter types, which
 * match against it instead of the party.
 */
#region

using System;
using System.Linq;
using RenvoVel.Helpers;
using RenvoVel.Model;

#endregion

namespace RenvoVel.ViewModel
{
    internal partial class LiveWizardViewModel : ValidatableViewModelBase
    {
        private void SetWizardItems(object selected)
        {
            // Cleared first, so types that assign no list, such as Time and Duration, end with no
            // items.
            WizardItems = null;
            if (_wizardType == WizardTypes.Size)
            {
                // A party larger than MinSizeList switches to MaxSizeList. Otherwise the length is
                // reset to MinSizeList only when no list exists yet or its count differs, so an
                // existing short list is kept.
                if (_party.Size > MinSizeList)
                {
                    _sizeList = null;
                    CurrentSizeList = MaxSizeList;
                }
                else if (_sizeList == null || _sizeList.Count != MinSizeList)
                {
                    CurrentSizeList = MinSizeList;
                    _sizeList = null;
                }
                WizardItems = SizeList;
                // If no entry's Size equals the party size, nothing is selected.
                _wizardSelectedItem = SizeList.FirstOrDefault(x => x.Size == _party.Size);
            }
            else if (_wizardType == WizardTypes.Date)
            {
                WizardItems = DateList;
                // A party with no date set yet starts with no date selected.
                _wizardSelectedItem = DateList.FirstOrDefault(x => x.Date == _party.ExpectedDateTime?.Date);
            }
            else if (_wizardType == WizardTypes.Status ||
                     _wizardType == WizardTypes.StatusSave)
            {
                WizardItems = StatusList;
                _wizardSelectedItem = StatusList.FirstOrDefault(x => x.Status.Id == _party.PartyStatus.Id);
            }
            else if (_wizardType == WizardTypes.Time ||
                     _wizardType == WizardTypes.Duration)
            {
                // These types need the party to have an expected date, because Value throws
                // InvalidOperationException when it is null. The event is set first, then the
                // capacity list, then BlockBySize.
                SetEvent(_party.ExpectedDateTime.Value);
                SetCapacityList();
                BlockBySize();
            }
            else if (_wizardType == WizardTypes.LockedTables)
            {
                WizardItems = LockedTablesList;
                _wizardSelectedItem = LockedTablesList.FirstOrDefault(x => x.Option == _party.IsLockedTables);
            }
            else if (_wizardType == WizardTypes.Flag ||
                     _wizardType == WizardTypes.FlagSave)
            {
                WizardItems = FlagList;
                _wizardSelectedItem = FlagList.FirstOrDefault(x => x.Flag.Id == _party.Flag);
            }
            else if (_wizardType == WizardTypes.Referrer)
            {
                WizardItems = ReferrerList;
                _wizardSelectedItem = ReferrerList.FirstOrDefault(x => x.Referrer.Id == _party.ReferredById);
            }
            else if (_wizardType == WizardTypes.Occasion)
            {
                WizardItems = OccasionList;
                _wizardSelectedItem = OccasionList.FirstOrDefault(x => x.Occasion.Id == _party.OccasionId);
            }
            else if (_wizardType == WizardTypes.Stage)
            {
                WizardItems = StageList;
                _wizardSelectedItem = StageList.FirstOrDefault(x => x.Stage.Id == _party.PartyStageId);
            }
            else if (_wizardType == WizardTypes.Notes)
            {
                WizardItems = NoteTemplateList;
                _wizardSelectedItem = null;
            }
            else if (_wizardType == WizardTypes.RemovePatrons)
            {
                _removedPatrons = null;
                WizardItems = RemovedPatrons;
            }
            else if (_wizardType == WizardTypes.Tables)
            {
                IsRecommendations = true;
                WizardItems = null;
                _wizardSelectedItem = null;
            }
            else if (_wizardType == WizardTypes.StatusFilter)
            {
                WizardItems = StatusFilterList;
                // The dynamic cast makes the Id comparison resolve at runtime against whatever
                // type the caller passed.
                _wizardSelectedItem = StatusFilterList.FirstOrDefault(x => x.Status.Id == (dynamic) selected);
            }
            else if (_wizardType == WizardTypes.FlagFilter)
            {
                WizardItems = FlagList;
                _wizardSelectedItem = FlagList.FirstOrDefault(x => x.Flag.Id == (dynamic) selected);
            }
            else if (_wizardType == WizardTypes.AddContact)
            {
                WizardItems = null;
                _wizardSelectedItem = null;
            }
            else if (_wizardType == WizardTypes.Attributes)
            {
                _attributeList = null;
                WizardItems = AttributeList;
	            // Several attributes can be marked here, one for each of the party's attributes
	            // whose Id is found in AttributeList. Ids with no match are skipped.
	            foreach (var item in _party.PartyAttributes)
	            {
		            var attribute = AttributeList.FirstOrDefault(x => item.Id == x.Attribute.Id);
		            if (attribute != null)
		            {
			            attribute.Attribute.IsSelected = true;
		            }
	            }
	            // Called after the loop, so the party raises its property notifications once all
	            // attributes are marked.
	            _party.RaiseProperties();
            }
            else if (_wizardType == WizardTypes.BookedBy)
            {
                WizardItems = BookedByList;
                _wizardSelectedItem = BookedByList.FirstOrDefault(x => x.BookedBy.Id == _party.BookedById);
            }
            else
            {
                WizardItems = null;
            }
	        // The item types differ per list, so IsSelected is set through dynamic. Whatever item
	        // is selected must expose a writable IsSelected at runtime.
	        if (_wizardSelectedItem != null)
	        {
		        ((dynamic) _wizardSelectedItem).IsSelected = true;
	        }
            RaisePropertyChanged(() => WizardSelectedItem);
            // Time scrolls to the marked entry, while every other type scrolls back to the top.
            if (_wizardType == WizardTypes.Time)
            {
                ScrollToSelection = true;
            }
            else
            {
                ScrollToTop = true;
            }
        }
    }
}
