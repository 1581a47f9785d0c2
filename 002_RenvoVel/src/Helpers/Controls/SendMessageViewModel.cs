/*
 * Backs a dialog that sends a text message to a chosen set of recipients. The constructor reads a
 * model and a dynamic argument with statuses, recipients and an optional preset type, recipient
 * and status, and turns them into selections. Choosing a message kind, a template or a status then
 * rewrites the message text or the SendSms tick on each recipient. Recipients, RecipientsNames,
 * RecipientsCount and CanSend are recomputed on every read, so each change to ticks or filtering
 * is followed by change notifications for them. Cancel or Send fills SendMessageResult as JSON and
 * then sets DialogResult.
 */
using MvvmFoundation.Wpf;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using RenvoVel.Model;
using RenvoVel.ViewModel;

namespace RenvoVel.Helpers.Controls
{
    internal class SendMessageViewModel : BaseViewModel
    {
        /// <summary>
        /// Holds the full, unfiltered recipient list; the Recipients getter sorts and filters it on
        /// each read.
        /// </summary>
        List<RecipientDTO> _recipients = new List<RecipientDTO>();
        /// <summary>
        /// Filled by SetDialogServiceRequest just before DialogResult is set, so it is complete by
        /// the time DialogResult changes.
        /// </summary>
        public JObject SendMessageResult;

        #region Properties

        bool? _dialogResult;
        public bool? DialogResult
        {
            get
            {
                return _dialogResult;
            }
            set
            {
                if (value == _dialogResult)
                {
                    return;
                }

                _dialogResult = value;
                RaisePropertyChanged("DialogResult");
            }
        }

        string _textMsg;
        public string TextMsg
        {
            get
            {
                return _textMsg;
            }
            set
            {
                if (value == _textMsg)
                {
                    return;
                }

                _textMsg = value;
                RaisePropertyChanged("TextMsg");
                // CanSend depends on the text being non-blank, so it is re-announced with every
                // text change.
                RaisePropertyChanged("CanSend");
            }
        }
        List<MessageDTO> _messages;
        public List<MessageDTO> Messages
        {
            get
            {
                return _messages;
            }
            set
            {
                _messages = value;
                RaisePropertyChanged("Messages");
            }
        }

        List<NotificationDTO> _notificationsMeta;
        public List<NotificationDTO> NotificationsMeta
        {
            get
            {
                return _notificationsMeta;
            }
            set
            {
                _notificationsMeta = value;
                RaisePropertyChanged("NotificationsMeta");
                // TextTemplates is derived from this list, so its notification goes out too.
                RaisePropertyChanged("TextTemplates");
            }
        }
        public IEnumerable<NotificationDTO> TextTemplates
        {
            get
            {
                // Reading this requires NotificationsMeta to be set. It leaves out metadata item 2
                // and every entry whose TypeId has bit 256 set, which are the entries that message
                // kind 2 draws its text from.
                return NotificationsMeta.Where(x => x.MetadataItemId != 2 && (x.TypeId & 256) == 0).OrderBy(x => x.MetadataItemId);
            }
        }

        MessageDTO _selectedMessage;
        public MessageDTO SelectedMessage
        {
            get
            {
                return _selectedMessage;
            }
            set
            {
                if (value == _selectedMessage)
                {
                    return;
                }

                _selectedMessage = value;
                RaisePropertyChanged("SelectedMessage");
                // SelectedMessageChanged runs only after a real change, because of the equality
                // guard above.
                SelectedMessageChanged();
            }
        }
        NotificationDTO _selectedTemplate;
        public NotificationDTO SelectedTemplate
        {
            get
            {
                return _selectedTemplate;
            }
            set
            {
                if (value == _selectedTemplate)
                {
                    return;
                }

                _selectedTemplate = value;
                RaisePropertyChanged("SelectedTemplate");
                SelectedTemplateChanged();
            }
        }

        bool _showRecipients;
        public bool ShowRecipients
        {
            get
            {
                return _showRecipients;
            }
            set
            {
                _showRecipients = value;
                RaisePropertyChanged("ShowRecipients");
            }
        }

        public List<RecipientDTO> Recipients
        {
            get
            {
                // Builds a new list on each read: entries with a phone number come first, then
                // entries are ordered by TableArea. While HideInvalids is true (the default),
                // entries without a phone number are dropped; null or false shows all of them. For
                // example, [A no phone, B phone] gives [B] when hidden and [B, A] otherwise.
                return _recipients.OrderBy(x => x.PhoneNumber != null ? 0 : 1).ThenBy(x => x.TableArea).Where(x => HideInvalids != true || x.PhoneNumber != null).ToList();
            }
            set
            {
                _recipients = value;
                RaisePropertyChanged("Recipients");
                RaisePropertyChanged("RecipientsNames");
                RaisePropertyChanged("RecipientsCount");
                RaisePropertyChanged("CanSend");
            }
        }

        public string RecipientsNames
        {
            get
            {
                if (Recipients == null)
                {
                    return string.Empty;
                }
                // Only visible recipients are listed, so a ticked entry hidden by HideInvalids is
                // neither named here nor counted below.
                return string.Join("; ", Recipients.Where(x => x.SendSms == true).Select(x => string.Format("{0} <{1}>", x.Name, x.PhoneNumber)));
            }
        }

        public int RecipientsCount
        {
            get
            {
                if (Recipients == null)
                {
                    return 0;
                }
                return Recipients.Count(x => x.SendSms == true);
            }
        }

        List<PartyStatusDTO> _statuses;
        public List<PartyStatusDTO> Statuses
        {
            get
            {
                return _statuses;
            }
            set
            {
                _statuses = value;
                RaisePropertyChanged("Statuses");
            }
        }
        PartyStatusDTO _selectedStatus;
        public PartyStatusDTO SelectedStatus
        {
            get
            {
                return _selectedStatus;
            }
            set
            {
                _selectedStatus = value;
                RaisePropertyChanged("SelectedStatus");
                // This runs before the deferred reset is posted, so the ticks it sets remain after
                // SelectedStatus returns to null. The reset re-enters this setter with null;
                // SelectedStatusChanged then returns early and nothing further is posted.
                SelectedStatusChanged();
                // Hack to select nothing when selecting same as we want to use this as a filter.
                if (_selectedStatus != null)
                {
                    Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() =>
                    {
                        SelectedStatus = null;
                    }));
                }
            }
        }

        public bool CanSend
        {
            get
            {
                // Reads the backing field, so a message chosen in the constructor counts at once.
                return RecipientsCount > 0 && !string.IsNullOrWhiteSpace(TextMsg) && _selectedMessage != null;
            }
        }

        bool? _hideInvalids = true;
        public bool? HideInvalids
        {
            get
            {
                return _hideInvalids;
            }
            set
            {
                if (value == _hideInvalids)
                {
                    return;
                }

                _hideInvalids = value;
                RaisePropertyChanged(() => HideInvalids);
                RaisePropertyChanged("Recipients");
                RaisePropertyChanged("RecipientsNames");
                RaisePropertyChanged("RecipientsCount");
            }
        }

        #endregion

        #region HelperClass

        /// <summary>
        /// Message kinds used as Ids: 1 and 2 fill the text automatically, and 3 is free text that
        /// may start from a template.
        /// </summary>
        public class MessageDTO
        {
            public int Id { get; set; }
            public string Text { get; set; }
        }

        #endregion

        public SendMessageViewModel(KioskModel model, dynamic obj)
        {
            _model = model;

            Messages = new List<MessageDTO>()
            {
                new MessageDTO() { Id = 1, Text = ResourcesHelper.Get("Dict_MessageApproval") },
                new MessageDTO() { Id = 2, Text = ResourcesHelper.Get("Dict_MessageSurvey") },
                new MessageDTO() { Id = 3, Text = ResourcesHelper.Get("Dict_MessageText") }
            };

            #region FetchDataFromCaller

            // Must be set before SelectedMessage, because message kind 2 reads its text from these
            // notifications.
            NotificationsMeta = _model.Data.Metadata.Notifications;
            Statuses = obj.Statuses;
            // The entry with Id -1 is matched by SelectedStatusChanged to show the recipient list
            // instead of re-ticking recipients.
            Statuses.Insert(0, new PartyStatusDTO() { Id = -1, Foreground = "Black", Name = ResourcesHelper.Get("Dict_Manual"), Background = "#D2D2D2", Border = "Transparent" });
        
            #endregion

            if (obj.Type != null)
            {
                // If Type matches no Id, SelectedMessage stays null and the text stays empty.
                SelectedMessage = Messages.FirstOrDefault(x => x.Id == (int)obj.Type);
            }
            List<RecipientDTO> recipients = obj.Recipients ?? new List<RecipientDTO>();

            if (obj.RecipientId != null)
            {
                // Only a recipient with a phone number can be preselected; one without a phone
                // number is explicitly unticked.
                RecipientDTO recipient = recipients.FirstOrDefault(x => x.Id == obj.RecipientId);

                if (recipient != null && recipient.PhoneNumber != null)
                {
                    recipient.SendSms = true;
                }
                else if (recipient != null)
                {
                    recipient.SendSms = false;
                }
            }
            // Assigned after the ticks are set, so the first count, names and CanSend
            // notifications already reflect them.
            Recipients = recipients;

            // Picking a status re-ticks recipients to match it, and the first branch then clears
            // guests who already hold an approval. Without a Type, or a Status in the list, the
            // message or status stays null and nothing is unticked.
            SelectedStatus = Statuses.FirstOrDefault(x => x.Id == (int?)obj.Status);

            // Reads the backing fields: the posted reset of SelectedStatus has not run yet, so the
            // status chosen above is still visible here.
            if (_selectedMessage?.Id == 1 && _selectedStatus?.Id == PartyStatuses.Invited)
            {
                foreach (var recipient in Recipients.Where(x => x.SendSms == true && x.ApprovedStatusId.HasValue))
                {
                    recipient.SendSms = false;
                }
            }
        }
        void SelectedMessageChanged()
        {
            // Kind 3 starts from empty text for the user to write; a null message also clears the
            // text.
            if (_selectedMessage == null || _selectedMessage.Id == 3)
            {
                TextMsg = null;
            }
            else if (_selectedMessage.Id == 1)
            {
                TextMsg = _selectedMessage.Text;
            }
            else if (_selectedMessage.Id == 2)
            {
                // Takes the first notification whose TypeId has bit 256 set, or null if there is
                // none, which leaves CanSend false.
                TextMsg = NotificationsMeta.Where(x => (x.TypeId & 256) == 256).Select(x => x.Template).FirstOrDefault();
            }

            // Any earlier template no longer applies to the new message kind. Clearing the
            // template does not touch the text that was just set.
            SelectedTemplate = null;

            // Raised explicitly because the TextMsg setter skips notification when the text is
            // unchanged, yet CanSend also depends on the selected message.
            RaisePropertyChanged("CanSend");
        }
        void SelectedTemplateChanged()
        {
            if (_selectedTemplate != null)
            {
                TextMsg = SelectedTemplate.Template;

                IEnumerable<RecipientDTO> recipients = Recipients.Where(x => x.SendSms == true);
                // Placeholders are filled only when exactly one recipient is ticked. With none or
                // several ticked, the raw template text, including its % markers, stays as it is.
                if (TextMsg != null && TextMsg.Contains("%") && recipients.Count() == 1)
                {
                    RecipientDTO recipient = recipients.FirstOrDefault();
                    // The culture passed to the party message is the venue settings' culture
                    // value.
                    string culture = _model.GetMetadataValue(MetadataSections.VenueSettings, MetadataItemsId.Culture);
                    TextMsg = _model.ToParsePartyMessage(TextMsg, culture, recipient.ExpectedDateTime, recipient.ExpectedDurationDateTime, recipient.Name, recipient.Size, recipient.TableArea, null);
                }
            }
        }
        void SelectedStatusChanged()
        {
            if (SelectedStatus == null || Recipients == null)
            {
                return;
            }

            // The manual entry leaves every tick as it is and opens the recipient list for hand
            // editing.
            if (SelectedStatus.Id == -1)
            {
                ShowRecipients = true;
            }
            else
            {
                // Each visible recipient is ticked only if its status matches and it has a phone
                // number; every other visible recipient is unticked. Entries hidden by
                // HideInvalids are not touched.
                foreach (RecipientDTO recipient in Recipients)
                {
                    if (recipient.Status != null && recipient.Status.Id == SelectedStatus.Id && recipient.PhoneNumber != null)
                    {
                        recipient.SendSms = true;
                    }
                    else
                    {
                        recipient.SendSms = false;
                    }
                }

                RaisePropertyChanged("RecipientsCount");
                RaisePropertyChanged("RecipientsNames");
                RaisePropertyChanged("CanSend");
            }
        }

        void SetDialogServiceRequest(bool dialogResult)
        {
            // On cancel the result holds only the false response, with none of the fields below.
            SendMessageResult = JObject.FromObject(new LoginResponse<bool>(dialogResult));

            if (dialogResult)
            {
                // Only ticked, visible recipients are sent, by Id. The send command calls this
                // only when CanSend holds, so _selectedMessage is not null here.
                SendMessageResult.Add("Type", _selectedMessage.Id);
                SendMessageResult.Add("Recipients", JArray.FromObject(Recipients.Where(x => x.SendSms == true).Select(x => x.Id)));
                if (_selectedMessage.Id == 3)
                {
                    if (SelectedTemplate != null)
                    {
                        SendMessageResult.Add("MetadataItemId", SelectedTemplate.MetadataItemId);
                    }
                    // Each double quote becomes two single quotes, so He said "hi" becomes He said
                    // ''hi''. TextMsg itself is rewritten, which raises its change notification.
                    TextMsg = TextMsg.Replace("\"", "''");
                    SendMessageResult.Add("Text", TextMsg);
                }
            }

            // Set last so that observers of DialogResult find SendMessageResult already filled.
            DialogResult = dialogResult;
        }
        #region ICommand

        #region ClickedCancelCommand

        RelayCommand _clickedCancelCommand;
        public ICommand ClickedCancelCommand
        {
            get
            {
                // Created on first access and reused afterwards.
                return _clickedCancelCommand ?? (_clickedCancelCommand = new RelayCommand(() =>
                {
                    SetDialogServiceRequest(false);
                }));
            }
        }

        #endregion

        #region ClickedSendCommand

        RelayCommand _clickedSendCommand;
        public ICommand ClickedSendCommand
        {
            get
            {
                return _clickedSendCommand ?? (_clickedSendCommand = new RelayCommand(() =>
                {
                    // The button binding may not block the command, so CanSend is checked again
                    // here: at least one ticked recipient, text that is not blank and a message
                    // chosen.
                    if (!CanSend)
                    {
                        return;
                    }

                    SetDialogServiceRequest(true);
                }));
            }
        }

        #endregion

        #region ShowRecipientsCommand

        RelayCommand _showRecipientsCommand;
        public ICommand ShowRecipientsCommand
        {
            get
            {
                return _showRecipientsCommand ?? (_showRecipientsCommand = new RelayCommand(() =>
                {
                    ShowRecipients = !ShowRecipients;
                }));
            }
        }

        #endregion

        #region IsSendSmsCommand

        RelayCommand<RecipientDTO> _isSendSmsCommand;
        public ICommand IsSendSmsCommand
        {
            get
            {
                return _isSendSmsCommand ?? (_isSendSmsCommand = new RelayCommand<RecipientDTO>(recipient =>
                {
                    // A recipient without a phone number cannot be ticked or unticked by hand.
                    if (recipient.PhoneNumber == null)
                    {
                        return;
                    }

                    recipient.SendSms = !recipient.SendSms;

                    // Ticks are held on the recipient objects, so the derived properties must be
                    // re-announced by hand.
                    RaisePropertyChanged("RecipientsNames");
                    RaisePropertyChanged("RecipientsCount");
                    RaisePropertyChanged("CanSend");
                }));
            }
        }

        #endregion

        #endregion
    }
}
