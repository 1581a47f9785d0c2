using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using MvvmFoundation.Wpf;
using Newtonsoft.Json.Linq;
using RenvoVel.Helpers;
using RenvoVel.Helpers.Controls;
using RenvoVel.Model;

namespace RenvoVel.ViewModel
{
    /// <summary>
    /// The live page's message dialogs: messages to the live event's parties, and the summary of a
    /// reservation just booked.
    /// </summary>
    internal partial class LiveViewModel : BaseViewModel
    {
        private RelayCommand<string> _sendMessageCommand;

        /// <summary>
        /// The parameter is the message the dialog starts on (1 approval, 2 survey, 3 free text).
        /// The recipients are the parties listed, with the selected one ticked; the status filter
        /// ticks its parties, else the list opens for a manual choice.
        /// </summary>
        public ICommand SendMessageCommand
        {
            get
            {
                return _sendMessageCommand ?? (_sendMessageCommand = new RelayCommand<string>(type =>
                {
                    if (Event == null)
                    {
                        return;
                    }

                    var eventTime = (Event.EventDateTime ?? Event.EventStartDateTime).Value;
                    DialogService.ShowDialog(typeof(SendMessageViewModel), request => SendMessageClosed(request, eventTime), _model, new
                    {
                        // The dialog adds its Manual entry to the list it is given.
                        Statuses = _model.Data.Metadata.PartyStatuses.ToList(),
                        Type = int.Parse(type),
                        Recipients = Parties.Select(x => new RecipientDTO
                        {
                            Id = x.Id,
                            Name = x.Title,
                            PhoneNumber = x.ContactPatron?.PhoneNumber,
                            Size = x.Size,
                            Status = x.PartyStatus,
                            Table = x.TablesStr,
                            TableArea = x.TablesAreaStr,
                            ExpectedDateTime = x.ExpectedDateTime,
                            ExpectedDurationDateTime = x.ExpectedDurationDateTime,
                            ApprovedStatusId = x.ApprovedStatusId
                        }).ToList(),
                        RecipientId = SelectedParty?.Id,
                        Status = StatusFilter?.Id ?? -1
                    });
                }));
            }
        }

        /// <summary>
        /// Free text goes out as typed (with the template it came from); the approval and survey
        /// messages go out as the venue's template of the reservation (2) and arrived (256)
        /// message groups.
        /// </summary>
        private void SendMessageClosed(DialogServiceRequest request, DateTimeOffset eventTime)
        {
            var result = request.Result as JObject;
            if (result == null || (bool)result["Result"] != true)
            {
                return;
            }

            int type = (int)result["Type"];
            int group = type == 1 ? NotificationTypes.Reservation : NotificationTypes.ArrivedList;
            var templateId = type == 3
                ? (long?)result["MetadataItemId"]
                : _model.Data.Metadata.Notifications.Where(x => x.MessageGroup == group).Select(x => x.MetadataItemId).FirstOrDefault();

            Send(result["Recipients"].ToObject<List<Guid>>(), eventTime, (int?)templateId, (string)result["Text"]);
        }

        /// <summary>
        /// After a reservation is booked, the venue's summary (metadata 18, item 2) is read back to
        /// the guest; saved with "send", it also goes to the contact by SMS. A venue without a
        /// summary text shows none.
        /// </summary>
        private void InvitationSummary(PartyDTO party, JObject saved, EventDTO partyEvent)
        {
            var summary = _model.GetMetadataValue(MetadataSections.InvitationSummary, 2);
            if (summary == null || saved == null)
            {
                return;
            }

            DialogService.ShowDialog(typeof(InvitationSummaryViewModel), request =>
            {
                var result = request.Result as JObject;
                if (result == null || (bool)result["DialogResult"] != true || (bool)result["SendSms"] != true)
                {
                    return;
                }

                var text = _model.ToParsePartyMessage(summary, null, party.ExpectedDateTime, party.ExpectedDurationDateTime, party.Title, party.Size, party.TablesAreaStr, party.ContactPatron?.PhoneNumber);
                Send(new List<Guid> { (Guid)saved["Id"] }, (partyEvent?.EventDateTime ?? party.ExpectedDateTime).Value, null, text);
            }, _model, new { Party = party, InvitationChecklist = (List<CheckListDTO>)null });
        }

        private void Send(List<Guid> parties, DateTimeOffset eventTime, int? templateId, string text)
        {
            RunBusy(() =>
            {
                try
                {
                    var response = _model.PostNotificationSend(parties, eventTime, templateId, text) as JObject;
                    if ((string)response?["Status"] == "Error")
                    {
                        _model.AddToast((string)response["Message"], ToastsTypes.FailToast);
                    }
                    else
                    {
                        _model.AddToast(ResourcesHelper.Get("Dict_OperationCompletedSuccessfully"), ToastsTypes.SuccessToast);
                    }
                }
                catch (Exception e)
                {
                    Logger.WriteMessage("LiveViewModel.Send()", e);
                    _model.AddToast(ResourcesHelper.Get("Dict_Err_UnableToAccessServer"), ToastsTypes.FailToast);
                }
            });
        }
    }
}
