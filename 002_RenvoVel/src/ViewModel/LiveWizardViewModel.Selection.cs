/*
 * Applies the item picked in the live wizard, choosing the action by the active wizard type. Date,
 * time, size and duration picks go to NotifySelection. Most other types write the pick onto the
 * shared _party object. Filter and save types instead send a LiveWizardDTO through App.Messenger
 * under the "Wizard Live" key. The setNull flag clears the target instead of copying the pick, and
 * setVisible decides whether the wizard hides at the end.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Interactivity;
using System.Windows.Threading;
using RenvoVel.Helpers;
using RenvoVel.Model;


namespace RenvoVel.ViewModel
{
    partial class LiveWizardViewModel : ValidatableViewModelBase
    {
        /// <summary>
        /// obj is used only by NotifySelection. setNull matters only for Flag, Referrer, Occasion,
        /// Stage and the four filter and save types. Passing setVisible as false keeps the wizard
        /// showing after the pick.
        /// </summary>
        private void WizardSelection(object obj = null, bool setNull = false, bool setVisible = true)
        {
            // These four types return here and skip every party write and the hiding step at the
            // end.
            if (_wizardSelectedItem != null && (_wizardType == WizardTypes.Date || _wizardType == WizardTypes.Time || _wizardType == WizardTypes.Size || _wizardType == WizardTypes.Duration))
            {
                NotifySelection(obj, setNull);

                return;
            }

            // An empty selection ends the call without changes, for every type.
            if (_wizardSelectedItem == null)
            {
                // RemovePatrons never hides the wizard from this method, whether the selection is
                // empty or filled.
                if (setVisible && _wizardType != WizardTypes.RemovePatrons)
                {
                    SetIsVisible(false);
                }

                return;
            }

            if (_wizardType == WizardTypes.Status)
            {
                // Status, locked tables and booked-by have no setNull branch, so they always copy
                // the pick.
                _party.PartyStatus = ((WizardStatus)_wizardSelectedItem).Status;
            }
            else if (_wizardType == WizardTypes.LockedTables)
            {
                _party.IsLockedTables = ((WizardLockedTables)_wizardSelectedItem).Option;

            }
            else if (_wizardType == WizardTypes.Flag)
            {
                if (setNull)
                {
                    _party.PartyFlag = null;
                }
                else
                {
                    _party.PartyFlag = ((WizardFlag)_wizardSelectedItem).Flag;
                }
            }
            else if (_wizardType == WizardTypes.Referrer)
            {
                if (setNull)
                {
                    _party.ReferredBy = null;
                }
                else
                {
                    _party.ReferredBy = ((WizardReferrer)_wizardSelectedItem).Referrer;
                }
            }

            else if (_wizardType == WizardTypes.Occasion)
            {
                if (setNull)
                {
                    _party.Occasion = null;
                }
                else
                {
                    _party.Occasion = ((WizardOccasion)_wizardSelectedItem).Occasion;
                }
            }

            else if (_wizardType == WizardTypes.Stage)
            {
                if (setNull)
                {
                    _party.PartyStage = null;
                }
                else
                {
                    _party.PartyStage = ((WizardStage)_wizardSelectedItem).Stage;
                }
            }

            else if (_wizardType == WizardTypes.Notes)
            {
                // Templates are appended to TbxText, so repeated picks build up the text. For
                // example, TbxText "Table 4 " plus the template "VIP" gives "Table 4 VIP", and a
                // null TbxText takes the template alone.
                string selected = ((WizardNoteTemplate)_wizardSelectedItem).NoteTemplate.Value;

                if (TbxText == null)
                {
                    TbxText = selected;
                }
                else
                {
                    TbxText += selected;
                }

                // The queued call runs only after this method has returned, and it uses the
                // default arguments.
                Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(()=>
                {
                    WizardSelection();
                }));

                // Returning here skips the hiding step, so the wizard stays open for more
                // templates.
                return;
            }

            else if (_wizardType == WizardTypes.AddPatron)
            {
                var patron = (PatronDTO)_wizardSelectedItem;

                // A patron with an empty Id is always added, with no duplicate check. A stored
                // patron is added only if the party does not already list it.
                if (patron.Id != Guid.Empty)
                {
                    var item = _party.Patrons.FirstOrDefault(x => x.PatronId == patron.Id);

                    if (item != null)
                    {
                        // A patron that is already listed but soft-deleted is restored by setting
                        // IsDeleted to null rather than false.
                        if (item.IsDeleted == true)
                        {
                            item.IsDeleted = null;
                        }

                        // An already listed patron returns early, so the wizard is not hidden in
                        // that case.
                        return;
                    }
                    else
                    {
                        AddPartyPatron(patron);
                    }

                }
                else
                {
                    AddPartyPatron(patron);
                }
            }
            else if (_wizardType == WizardTypes.StatusFilter)
            {
                // The value is declared dynamic so Status can be read without casting the selected
                // item. With setNull set, the message carries a null Value.
                dynamic selected = null;

                if (!setNull)
                {
                    selected = _wizardSelectedItem.Status;
                }

                App.Messenger.NotifyColleagues("Wizard Live", new LiveWizardDTO()

                {
                    Type = _wizardType,
                    Value = selected
                });
            }
            else if (_wizardType == WizardTypes.FlagFilter)
            {
                dynamic selected = null;

                if (!setNull)
                {
                    selected = _wizardSelectedItem.Flag;
                }

                App.Messenger.NotifyColleagues("Wizard Live", new LiveWizardDTO()

                {
                    Type = _wizardType,
                    Value = selected
                });
            }
            else if (_wizardType == WizardTypes.StatusSave)
            {
                dynamic selected = null;

                if (!setNull)
                {
                    selected = _wizardSelectedItem.Status;
                }

                App.Messenger.NotifyColleagues("Wizard Live", new LiveWizardDTO()

                {
                    Type = _wizardType,
                    Value = selected
                });
            }
            else if (_wizardType == WizardTypes.FlagSave)
            {
                dynamic selected = null;

                if (!setNull)
                {
                    selected = _wizardSelectedItem.Flag;
                }

                App.Messenger.NotifyColleagues("Wizard Live", new LiveWizardDTO()

                {
                    Type = _wizardType,
                    Value = selected
                });
            }
            else if (_wizardType == WizardTypes.AddContact)
            {
                var patron = (PatronDTO)_wizardSelectedItem;

                // An empty Id means a name with no stored patron behind it. The name becomes the
                // party title, and any previous contact leaves the patron list: it is removed
                // outright if new, otherwise only flagged as deleted.
                if (patron.Id == Guid.Empty)
                {
                    _party.Title = patron.Name;

                    if (_party.ContactPatron != null)
                    {
                        var item = _party.Patrons.FirstOrDefault(x => x.PatronId == _party.ContactPatron.Id);

                        if (item != null)
                        {
                            if (item.IsNew == true)
                            {
                                _party.Patrons.Remove(item);
                            }
                            else
                            {
                                item.IsDeleted = true;
                            }
                        }

                        _party.ContactPatron = null;
                    }
                }
                else
                {
                    // A fresh PatronDTO is filled by SerializerHelper.Map, so ContactPatron is a
                    // separate object from the picked item.
                    var contactPatron = new PatronDTO();

                    SerializerHelper.Map(patron, contactPatron);

                    _party.ContactPatron = contactPatron;

                    _party.Title = patron.Name;

                    // Makes sure the contact also appears among the party's patrons, restoring a
                    // soft-deleted entry or adding a new one.
                    var item = _party.Patrons.FirstOrDefault(x => x.PatronId == patron.Id);

                    if (item != null)
                    {
                        if (item.IsDeleted == true)
                        {
                            item.IsDeleted = null;
                        }
                    }
                    else
                    {
                        AddPartyPatron(patron);
                    }
                }

            }
            else if (_wizardType == WizardTypes.Attributes)
            {
                var item = (WizardAttribute)_wizardSelectedItem;

                var selectedAttribute = item.Attribute;

                // Null and false both count as unselected, and deselecting stores null. The
                // wrapper flag and the attribute flag are set together so they stay in step.
                if (selectedAttribute.IsSelected != true)
                {
                    item.IsSelected = true;
                    selectedAttribute.IsSelected = true;
                }
                else
                {
                    item.IsSelected = null;
                    selectedAttribute.IsSelected = null;
                }

                // The whole list is rebuilt from AttributeList on every pick. This keeps
                // PartyAttributes matching every checked attribute, not just the one toggled now.
                _party.PartyAttributes =
                    AttributeList.Where(x => x.Attribute.IsSelected == true)
                    .Select(x => x.Attribute.ToPartyAttribute()).ToList();


                // The attributes window is reopened after this call returns. The return below
                // skips the hiding step.
                Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() =>
                {
                    ShowAttributesWindow();
                }));

                return;
            }

            else if (_wizardType == WizardTypes.BookedBy)
            {
                _party.BookedBy = ((WizardBookedBy)_wizardSelectedItem).BookedBy;
            }

            // This hiding step is reached only by branches that fall through.
            if (setVisible && _wizardType != WizardTypes.RemovePatrons)
            {
                SetIsVisible(false);
            }
        }
    }
}
