/*
 * View model for an invitation summary dialog. It builds a summary message from a metadata
 * template, shows a checklist that must be fully ticked before saving, and reports how the dialog
 * was closed. The constructor takes the party and the checklist from a dynamic argument. It wraps
 * each %...% placeholder in bold markup and passes the result to the model's ToParsePartyMessage
 * along with the party's fields. The commands set InvitationSummaryResult first and DialogResult
 * second, so code that watches DialogResult can already read the stored choice.
 */
using MvvmFoundation.Wpf;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows.Input;
using RenvoVel.Model;
using RenvoVel.ViewModel;

namespace RenvoVel.Helpers.Controls
{
    class InvitationSummaryViewModel : BaseViewModel
    {
        /// <summary>
        /// This is null until a cancel or close command runs; after that it holds DialogResult and
        /// SendSms as JSON properties.
        /// </summary>
        public JObject InvitationSummaryResult;

        private PartyDTO _party;

        private bool? _dialogResult;
        public bool? DialogResult
        {
            get { return _dialogResult; }
            set
            {
                // An equal value raises no change notification, so setting the same result twice
                // notifies only once.
                if (value == _dialogResult)
                    return;

                _dialogResult = value;

                RaisePropertyChanged("DialogResult");
            }
        }

        private string _summaryText;
        private bool? _showSendSms;

        /// <summary>
        /// Creates and initialized a summary view model 
        /// </summary>
        public InvitationSummaryViewModel(KioskModel model, dynamic obj)
        {
            _model = model;
            _party = obj.Party;
            // Because obj is dynamic, a missing Party or InvitationChecklist member fails only at
            // run time.
            InvitationChecklist = obj.InvitationChecklist;

            var parseText = _model.GetMetadataValue(MetadataSections.InvitationSummary, 2);
            var contactPhoneNumber = _party.ContactPatron?.PhoneNumber;

            // Splitting on '%' puts the placeholder names at odd indexes. For example, 'Hi %Name%
            // at %Time%' gives ['Hi ','Name',' at ','Time',''], and the loop rebuilds it as 'Hi
            // <b>%Name%</b> at <b>%Time%</b>'. The markup is balanced only when the template holds
            // an even number of '%' signs.
            var splits = parseText.Split(new string[] { "%" }, StringSplitOptions.None);
            var len = splits.Count();
            bool even = false;

            System.Text.StringBuilder sb = new System.Text.StringBuilder();

            for (int i = 0; i < len; i++)
            {
                var current = splits[i];

                // The last piece is appended bare, since no '%' follows it.
                if (i + 1 == len)
                {
                    sb.Append(current);
                    continue;
                }

                if (!even)
                {
                    sb.Append(current + "<b>%");
                }
                else if (even)
                {
                    sb.Append(current + "%</b>");
                }

                even = !even;
            }

            _summaryText = sb.ToString();

            // The setter replaces the marked-up template with the parsed message and raises the
            // change notification.
            SummaryText = _model.ToParsePartyMessage(_summaryText, null, _party.ExpectedDateTime, _party.ExpectedDurationDateTime, _party.Title, _party.Size, _party.TablesAreaStr, contactPhoneNumber);

            var isMarketingPermission = _model.GetMetadataValue(MetadataSections.InvitationSummary, 3) ?? "false";
            // The SMS option is offered only when metadata value 3 is 'true' in any letter case
            // and the contact has a phone number; otherwise ShowSendSms stays null.
            if (isMarketingPermission.ToLower() == "true" && contactPhoneNumber != null)
            {
                ShowSendSms = true;
            }
        }

        public string SummaryText
        {
            get { return _summaryText; }
            set
            {
                _summaryText = value;
                RaisePropertyChanged(() => SummaryText);
            }
        }

        public bool? ShowSendSms
        {
            get { return _showSendSms; }
            set
            {
                _showSendSms = value;
                RaisePropertyChanged(() => ShowSendSms);
            }
        }

        /// <summary>
        /// Gets whether the Invitation Visit Summary can be saved on not
        /// </summary>
        public bool CanSave
        {
            get
            {
                // A null checklist counts as nothing to tick, so saving is allowed; an empty list
                // also allows saving.
                if (_invitationChecklist != null)
                {
                    if (_invitationChecklist.Any(x => x.IsChecked == false)) return false;
                    return true;
                }
                return true;
            }
        }

        private List<CheckListDTO> _invitationChecklist;

        public List<CheckListDTO> InvitationChecklist
        {
            get { return _invitationChecklist; }
            set
            {
                _invitationChecklist = value;
                RaisePropertyChanged(() => InvitationChecklist);
            }
        }


        private RelayCommand<CheckListDTO> _checklistCheckedCommand;

        /// <summary>
        /// Gets the command which is executed when we any check box in check list is checked or unChecked
        /// </summary>
        public ICommand ChecklistCheckedCommand
        {
            get
            {
                return _checklistCheckedCommand ?? (_checklistCheckedCommand = new RelayCommand<CheckListDTO>(
                    (cl) =>
                    {
                        if (cl == null) return;
                        // The command toggles the item itself and then announces CanSave again,
                        // because CanSave is computed and has no setter of its own to raise the
                        // notification.
                        cl.IsChecked = !cl.IsChecked;
                        RaisePropertyChanged(() => CanSave);
                    }));
            }
        }

        private RelayCommand _clickedCancelCommand;

        /// <summary>
        /// This will be called on cancel button click
        /// </summary>
        public ICommand ClickedCancelCommand
        {
            get
            {
                return _clickedCancelCommand ?? (_clickedCancelCommand = new RelayCommand(() =>
                {
                    SetDialogServiceRequest(false);
                }));
            }
        }

        private RelayCommand<string> _closeCommand;

        /// <summary>
        /// This will be called on save button click
        /// </summary>
        public ICommand CloseCommand
        {
            get
            {
                return _closeCommand ?? (_closeCommand = new RelayCommand<string>((send) =>
                {
                    // Only the parameter string 'send' requests an SMS; any other value, including
                    // null, closes with SendSms false.
                    SetDialogServiceRequest(true, send == "send");
                }));
            }
        }

        /// <summary>
        /// Stores the dialog result and whether an SMS should be sent
        /// </summary>
        private void SetDialogServiceRequest(bool dialogResult, bool sendSms = false)
        {
            InvitationSummaryResult = JObject.FromObject(new { DialogResult = dialogResult, SendSms = sendSms });
            DialogResult = dialogResult;
        }
    }
}
