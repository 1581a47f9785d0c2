using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using MvvmFoundation.Wpf;
using Newtonsoft.Json.Linq;
using RenvoVel.Helpers;
using RenvoVel.Helpers.Controls;
using RenvoVel.Model;

namespace RenvoVel.ViewModel
{
    internal partial class LiveViewModel : BaseViewModel
    {
        /// <summary>
        /// The steps a new reservation goes through: its contact, size, date, time and tables.
        /// </summary>
        private static readonly string[] NewPartySteps = { WizardTypes.AddContact, WizardTypes.Size, WizardTypes.Date, WizardTypes.Time, WizardTypes.Tables };

        /// <summary>
        /// The party the wizard works on, and the copy it is compared with when the wizard closes
        /// (null for a new party, which is sent whole).
        /// </summary>
        private PartyDTO _wizardParty;
        private PartyDTO _orgParty;

        private RelayCommand _newPartyCommand;
        private RelayCommand<string> _wizardCommand;
        private RelayCommand _partiesManagerCommand;
        private RelayCommand _eventManagerCommand;

        #region Commands

        /// <summary>
        /// Starts a reservation on the live event, arriving at the live time's quarter hour (or at
        /// the event start), and walks the wizard through NewPartySteps.
        /// </summary>
        public ICommand NewPartyCommand
        {
            get
            {
                return _newPartyCommand ?? (_newPartyCommand = new RelayCommand(() =>
                {
                    if (Event == null || Wizard.IsVisible)
                    {
                        return;
                    }

                    var expected = Event.EventStartDateTime <= LiveTime && LiveTime < Event.EventEndDateTime ? _model.ToNearest(LiveTime) : Event.EventStartDateTime.Value;
                    var party = new PartyDTO
                    {
                        Id = Guid.NewGuid(),
                        IsNew = true,
                        IsReservation = true,
                        ExpectedDateTime = expected,
                        PartyStatus = _model.Data.Metadata.PartyStatuses.FirstOrDefault(x => x.Id == PartyStatuses.Invited),
                        BookedBy = _model.Data.LiveLoggedEmployee ?? _model.Data.LoggedEmployee
                    };
                    party.ExpectedDurationDateTime = expected + Duration(Event, expected, party.Size);

                    OpenWizard(party, new LiveWizardDTO { Value = new JArray(NewPartySteps).ToString() });
                }));
            }
        }

        /// <summary>
        /// Opens the wizard on one step (a WizardTypes value) for the selected party; the status
        /// and flag filters of the party list need no party.
        /// </summary>
        public ICommand WizardCommand
        {
            get
            {
                return _wizardCommand ?? (_wizardCommand = new RelayCommand<string>(type =>
                {
                    if (Wizard.IsVisible)
                    {
                        return;
                    }

                    if (type == WizardTypes.StatusFilter)
                    {
                        OpenWizard(SelectedParty, new LiveWizardDTO { Type = type, Value = StatusFilter?.Id });
                    }
                    else if (type == WizardTypes.FlagFilter)
                    {
                        OpenWizard(SelectedParty, new LiveWizardDTO { Type = type, Value = FlagFilter?.Id });
                    }
                    else if (SelectedParty != null)
                    {
                        OpenWizard(SelectedParty, new LiveWizardDTO { Type = type });
                    }
                }));
            }
        }

        /// <summary>
        /// The parties manager lists the coming parties, filtered by the live status filter; the
        /// party picked there comes back through "Notify Live ViewModel" (SelectParty).
        /// </summary>
        public ICommand PartiesManagerCommand
        {
            get
            {
                return _partiesManagerCommand ?? (_partiesManagerCommand = new RelayCommand(() =>
                {
                    DialogService.ShowDialog(typeof(PartiesManagerViewModel), null, _model, new { FilterStatusId = StatusFilter?.Id, CanSelectParty = true });
                }));
            }
        }

        /// <summary>
        /// The event manager shows the statistics of the live event; its name, note and the
        /// statistics interval come back when it is saved.
        /// </summary>
        public ICommand EventManagerCommand
        {
            get
            {
                return _eventManagerCommand ?? (_eventManagerCommand = new RelayCommand(() =>
                {
                    if (Event == null)
                    {
                        return;
                    }

                    DialogService.ShowDialog(typeof(EventManagerViewModel), EventManagerClosed, _model, new { EventStartDateTime = Event.EventStartDateTime.Value });
                }));
            }
        }

        #endregion

        #region Messages

        private void RegisterMessages()
        {
            App.Messenger.Register<object>("Notify Live ViewModel", x => NotifyLiveViewModel(x));
            App.Messenger.Register<LiveWizardDTO>("Wizard Live", x => WizardLive(x));
            App.Messenger.Register<object>("Broadcast Hub", x => BroadcastHub(x));
        }

        /// <summary>
        /// A member of a message's payload; the senders send anonymous objects of several shapes.
        /// </summary>
        private static object Member(object message, string name)
        {
            return message?.GetType().GetProperty(name)?.GetValue(message);
        }

        /// <summary>
        /// Type and partyjson: the wizard previews a size, date, time or end time (Type 1, 6, 7,
        /// 5) for Party; it is applied here and the step closes. LiveEventTypeId SelectParty (the
        /// parties manager), Selected (the recurring party slider's Queued page) and partyId (the
        /// patron slider, opened from the wizard) show a party. Action RecurRemove: parties of a
        /// recurring group were deleted. Visible: the view mode to show (LiveViewModeTypes; the
        /// wizard's tables step asks for the scheduler), with the party it concerns; the page has
        /// one place for its views, so Place (0) needs nothing more.
        /// </summary>
        private void NotifyLiveViewModel(object message)
        {
            var party = Member(message, "Party") as PartyDTO;
            var partyjson = Member(message, "partyjson") as JObject;

            if (partyjson != null)
            {
                ApplyWizardSelection(party, (string)Member(message, "Type"), partyjson);
            }
            else if (Member(message, "LiveEventTypeId") as int? == (int)LiveEventType.SelectParty)
            {
                ShowParty(party);
            }
            else if (Member(message, "Action") as int? == (int)KioskModel.PartiesListAction.RecurRemove)
            {
                Refresh();
            }
            else if (Member(message, "Selected") as int? == (int)KioskModel.PartyPageSelected.Queued)
            {
                ShowParty(party);
            }
            else if (Member(message, "partyId") is Guid partyId)
            {
                ShowParty(_model.Data.LiveParties.FirstOrDefault(x => x.Id == partyId));
            }
            else if (Member(message, "Visible") is int viewMode)
            {
                ViewMode = viewMode;
                SelectedParty = party;
                RefreshFloor();
            }
        }

        /// <summary>
        /// 100 and 101 set the party list's status and flag filters (null, or the status "All",
        /// shows every party); 102 and 103 give a status or flag to the parties marked in the list,
        /// or to the wizard's party when none is marked; an empty message drops the reservation the
        /// wizard discarded.
        /// </summary>
        private void WizardLive(LiveWizardDTO lwDto)
        {
            if (lwDto.Type == WizardTypes.StatusFilter)
            {
                var status = lwDto.Value as PartyStatusDTO;
                StatusFilter = status == null || status.Id == -1 ? null : status;
                Refresh();
            }
            else if (lwDto.Type == WizardTypes.FlagFilter)
            {
                FlagFilter = lwDto.Value as MetadataBaseDTO;
                Refresh();
            }
            else if (lwDto.Type == WizardTypes.StatusSave || lwDto.Type == WizardTypes.FlagSave)
            {
                var marked = Parties.Where(x => x.IsSelected == true && x != _wizardParty).ToList();
                if (!marked.Any())
                {
                    // Saved with the rest of the wizard's changes when it closes.
                    SetStatusOrFlag(_wizardParty, lwDto);
                    return;
                }

                foreach (var party in marked)
                {
                    var orgParty = new PartyDTO();
                    SerializerHelper.Map(party, orgParty);
                    SetStatusOrFlag(party, lwDto);
                    party.IsSelected = null;
                    RunBusy(() => SaveParty(party, orgParty, new List<PatronDTO>()));
                }
            }
            else if (lwDto.Type == null)
            {
                _wizardParty = null;
                Refresh();
            }
        }

        private static void SetStatusOrFlag(PartyDTO party, LiveWizardDTO lwDto)
        {
            if (party == null)
            {
                return;
            }

            if (lwDto.Type == WizardTypes.StatusSave)
            {
                party.PartyStatus = lwDto.Value as PartyStatusDTO;
            }
            else
            {
                party.PartyFlag = lwDto.Value as MetadataBaseDTO;
            }
        }

        /// <summary>
        /// The hub's IpPhone calls go to IncomingCalls; its OpenTables news refreshes the open
        /// orders shown on the tables.
        /// </summary>
        private void BroadcastHub(object message)
        {
            var hub = message as JObject;
            var function = (string)hub?["Function"];

            if (function == "ipphone")
            {
                var call = hub.ToObject<IpPhoneDTO>();
                Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() => IncomingCalls.Insert(0, call)));
            }
            else if (function == "opentables")
            {
                Task.Run(() =>
                {
                    try
                    {
                        _model.SyncAndSaveData<OrderDTO>();
                    }
                    catch (Exception e)
                    {
                        Logger.WriteMessage("LiveViewModel.BroadcastHub() orders", e);
                    }
                    RefreshFloor();
                });
            }
        }

        #endregion

        #region Wizard

        private void OpenWizard(PartyDTO party, LiveWizardDTO lwDto)
        {
            _wizardParty = party;
            _orgParty = null;

            if (party != null && party.IsNew != true)
            {
                // The tables the party holds now are marked, so a table taken off stays listed
                // as removed.
                foreach (var table in party.Tables)
                {
                    table.IsOriginal = true;
                }

                _orgParty = new PartyDTO();
                SerializerHelper.Map(party, _orgParty);
            }

            SelectedParty = party;
            Wizard.Init(party, lwDto);
        }

        /// <summary>
        /// Seat length from the event's shift for that arrival and size, two hours without shifts.
        /// </summary>
        private static TimeSpan Duration(EventDTO partyEvent, DateTimeOffset expected, int? size)
        {
            return partyEvent?.EventShifts != null ? partyEvent.GetDuration(expected, size) : TimeSpan.FromHours(2);
        }

        /// <summary>
        /// A time the wizard hands over: a date picked from its day list is a venue wall clock
        /// time without offset.
        /// </summary>
        private DateTimeOffset? VenueTime(JToken token)
        {
            var value = (token as JValue)?.Value;
            if (value is DateTime)
            {
                return _model.ToVenueOffset((DateTime)value);
            }

            return token?.ToObject<DateTimeOffset?>();
        }

        /// <summary>
        /// Applies the size, arrival or end the wizard previewed. A new arrival or size takes the
        /// seat length its shift gives; a new day moves the page to that day's event. Then the
        /// step closes, which moves a chain of steps on.
        /// </summary>
        private void ApplyWizardSelection(PartyDTO party, string type, JObject partyjson)
        {
            if (party == null)
            {
                return;
            }

            if (type == WizardTypes.Duration)
            {
                party.ExpectedDurationDateTime = VenueTime(partyjson["ExpectedDurationDateTime"]);
            }
            else
            {
                var expected = VenueTime(partyjson["ExpectedDateTime"]).Value;
                var partyEvent = EventOf(expected);

                party.Size = partyjson["Size"].ToObject<int?>();
                party.ExpectedDateTime = expected;
                party.ExpectedDurationDateTime = expected + Duration(partyEvent, expected, party.Size);

                if (partyEvent != null && partyEvent != Event)
                {
                    SetLiveDate(partyEvent.EventDateTime?.Date ?? expected.Date, partyEvent);
                }

                SetLiveTime(expected, false);
            }

            party.RaiseProperties();
            Wizard.CloseWizard();
            RefreshFloor();
        }

        /// <summary>
        /// The wizard hid: its party is saved. The save waits for the dispatcher, because a
        /// discarded reservation is dropped by the "Wizard Live" message the wizard sends right
        /// after it hides.
        /// </summary>
        private void WizardClosed()
        {
            Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(SaveWizardParty));
        }

        /// <summary>
        /// A new reservation that PartyDTO.IsValid refuses goes back to the step that completes it:
        /// the tables step when it has none, the contact step for a title and a phone number.
        /// </summary>
        private void SaveWizardParty()
        {
            var party = _wizardParty;
            if (party == null || Wizard.IsVisible)
            {
                RefreshFloor();
                return;
            }

            if (party.IsNew == true)
            {
                dynamic valid = party.IsValid();
                if (!valid.IsValid)
                {
                    string step = valid.Type == 2 ? WizardTypes.Tables : WizardTypes.AddContact;
                    OpenWizard(party, new LiveWizardDTO { Value = new JArray(step).ToString() });
                    return;
                }
            }

            _wizardParty = null;
            var orgParty = _orgParty;
            var patrons = Wizard.UpdatePatrons.ToList();
            Wizard.UpdatePatrons.Clear();

            RunBusy(() => SaveParty(party, orgParty, patrons));
        }

        /// <summary>
        /// Saves the patrons the wizard's patron slider handed over, then the party's changes: a
        /// new party on its event (created first when it is still only the workplan's), posted
        /// the way the party details slider posts one. Offline, or when the server cannot be
        /// reached, the change is queued (SyncParty) and the party kept as a local party.
        /// </summary>
        private void SaveParty(PartyDTO party, PartyDTO orgParty, List<PatronDTO> patrons)
        {
            bool isNew = party.IsNew == true;
            bool offline = DataGlobals.IsOfflineMode == true;

            foreach (var patron in patrons)
            {
                offline = SavePatron(patron, party, offline);
            }

            var content = party.ToServerModel(orgParty);
            if (!content.HasValues)
            {
                return;
            }

            var partyEvent = isNew ? EventOf(party.ExpectedDateTime.Value) : null;
            if (partyEvent != null && partyEvent.IsNew != true)
            {
                content["EventId"] = partyEvent.Id;
            }

            if (!offline)
            {
                try
                {
                    object response;
                    if (isNew)
                    {
                        if (partyEvent != null && partyEvent.IsNew == true)
                        {
                            PostNewEvent(partyEvent);
                            content["EventId"] = partyEvent.Id;
                        }

                        content["InviteTypeId"] = 1;
                        response = _model.PostParty(content);
                    }
                    else
                    {
                        response = _model.PutParty(party.Id, content);
                    }

                    var reply = response as JObject;
                    if ((string)reply?["Status"] == "Error")
                    {
                        DialogService.ShowMessage((string)reply["Message"]);
                        return;
                    }

                    if (isNew)
                    {
                        InvitationSummary(party, reply, partyEvent);

                        // The party is the server's now, under the id it gave.
                        party.Id = (Guid)reply["Id"];
                        party.IsNew = null;
                    }
                }
                catch (Exception e)
                {
                    Logger.WriteMessage("LiveViewModel.SaveParty()", e);
                    offline = true;
                }
            }

            if (offline)
            {
                party.IsLocalParty = true;
                party.IsNew = null;
                if (!_model.Data.LiveParties.Contains(party))
                {
                    _model.Data.LiveParties.Add(party);
                }
                _model.SyncParty(party.Id, content, isNew ? "POST" : "PUT");
                Refresh();
                return;
            }

            // The saved party comes back with the pull; a new one is then selected as the pull
            // listed it.
            try
            {
                _model.SyncLiveData();
            }
            catch (Exception e)
            {
                Logger.WriteMessage("LiveViewModel.SaveParty() SyncLiveData", e);
            }
            if (SelectedParty == party)
            {
                SelectedParty = _model.Data.LiveParties.FirstOrDefault(x => x.Id == party.Id) ?? party;
            }
            Refresh();
        }

        /// <summary>
        /// An event that is still only the workplan's is created on the server, under the id it
        /// gives, and joins the live events.
        /// </summary>
        private void PostNewEvent(EventDTO newEvent)
        {
            dynamic created = _model.PostEvent(newEvent.ToServerModel());
            newEvent.Id = (Guid)created.Id;
            newEvent.IsNew = null;
            _model.Data.LiveEvents.Add(newEvent);
        }

        /// <summary>
        /// A patron created or changed in the wizard's patron slider, which leaves saving it to the
        /// party. A new patron's rows in the party carry its empty id until it gets one. Returns
        /// whether the kiosk is (now) offline.
        /// </summary>
        private bool SavePatron(PatronDTO patron, PartyDTO party, bool offline)
        {
            bool isNew = patron.IsNew == true;
            var oldId = patron.Id;
            var local = _model.Data.Patrons.FirstOrDefault(x => !isNew && x.Id == patron.Id);
            var content = patron.ToServerModel(isNew ? null : local);

            if (!content.HasValues)
            {
                return offline;
            }

            if (!offline)
            {
                try
                {
                    if (isNew)
                    {
                        dynamic created = _model.PostPatron(content);
                        patron.Id = (Guid)created.Id;
                    }
                    else
                    {
                        _model.PutPatron(patron.Id, content);
                    }
                }
                catch (Exception e)
                {
                    Logger.WriteMessage("LiveViewModel.SavePatron()", e);
                    offline = true;
                }
            }

            if (offline)
            {
                if (isNew)
                {
                    patron.Id = Guid.NewGuid();
                    patron.IsLocalPatron = true;
                    _model.Data.Patrons.Add(patron);
                }
                else if (local != null)
                {
                    SerializerHelper.Map(patron, local);
                    local.IsLocalPatron = true;
                }
                _model.SyncPatron(patron.Id, content, isNew ? "POST" : "PUT");
            }

            patron.IsNew = null;

            if (patron.Id != oldId)
            {
                foreach (var row in party.Patrons.Where(x => x.PatronId == oldId && x.Name == patron.Name))
                {
                    row.PatronId = patron.Id;
                }

                if (party.ContactPatron != null && party.ContactPatronId == oldId)
                {
                    party.ContactPatron.Id = patron.Id;
                    party.ContactPatronId = patron.Id;
                }
            }

            return offline;
        }

        #endregion

        #region Dialogs and parties

        /// <summary>
        /// Moves the page to the party's event and selects it at its arrival.
        /// </summary>
        private void ShowParty(PartyDTO party)
        {
            if (party == null || party.ExpectedDateTime == null)
            {
                return;
            }

            var partyEvent = EventOf(party.ExpectedDateTime.Value);
            if (partyEvent != null && partyEvent != Event)
            {
                SetLiveDate(partyEvent.EventDateTime?.Date ?? party.ExpectedDateTime.Value.Date, partyEvent);
            }

            SelectedParty = party;
            SetLiveTime(party.ExpectedDateTime.Value, false);
            RefreshFloor();
        }

        /// <summary>
        /// A saved event manager renames the live event and sets its note (saved to the server) and
        /// keeps its statistics interval in the settings.
        /// </summary>
        private void EventManagerClosed(DialogServiceRequest request)
        {
            var result = request.Result as JObject;
            if (result == null || (bool?)result["_dialogResult"] != true || Event == null)
            {
                return;
            }

            _model.Data.SystemSettings.StatisticsHoursInterval = (double)result["HoursInterval"];
            _model.SyncAndSaveData<SettingsModel>();

            var liveEvent = Event;
            var orgEvent = new EventDTO();
            SerializerHelper.Map(liveEvent, orgEvent);
            liveEvent.Title = (string)result["EventName"];
            liveEvent.Description = (string)result["EventNote"];

            RunBusy(() =>
            {
                try
                {
                    if (liveEvent.IsNew == true)
                    {
                        PostNewEvent(liveEvent);
                    }
                    else
                    {
                        _model.PutEvent(liveEvent.Id, liveEvent.ToServerModel(orgEvent));
                    }
                }
                catch (Exception e)
                {
                    Logger.WriteMessage("LiveViewModel.EventManagerClosed()", e);
                    _model.AddToast(ResourcesHelper.Get("Dict_Err_UnableToAccessServer"), ToastsTypes.FailToast);
                }
            });
        }

        #endregion
    }
}
