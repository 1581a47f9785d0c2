/*
 * Backs the settings screen that edits notification templates. OnAdded fills the view's own list
 * from the model's notifications and clears the selection. The wrapper properties then edit
 * whichever notification is selected and keep a preview string up to date. Saving compares the
 * edited list with the model's list, posts or deletes each changed entry on the server, and
 * mirrors each result into the model's local metadata section. Retrieving rebuilds the list from
 * the model, first syncing from the server if asked.
 */
#region

using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using MvvmFoundation.Wpf;
using MvvmValidation;
using Newtonsoft.Json.Linq;
using RenvoVel.Helpers;
using RenvoVel.Model;

#endregion

namespace RenvoVel.ViewModel
{
    internal class SettingsSmsApprovalViewModel : ValidatableViewModelBase
    {
        #region Fields

        private ObservableCollection<NotificationDTO> _notifications;
        private NotificationDTO _selectedNotification;
        private List<MetadataBaseDTO> _flags;
        private List<MetadataBaseDTO> _emailTemplates;

        private RelayCommand _newNotificationCommand;
        private RelayCommand _saveNotificationsCommand;
        private RelayCommand _deleteNotificationCommand;
        private RelayCommand<string> _retrieveNotificationsCommand;

        #endregion

        #region CTOR

        public SettingsSmsApprovalViewModel(KioskModel model)
        {
            _model = model;

            // A fixed UTC instant gives the preview stable sample date and time text, formatted
            // with the venue's culture. %ENDTIME% is this instant plus two hours, so the preview
            // shows an end hour two hours after %TIME%.
            var date = new DateTimeOffset(2016, 12, 31, 18, 0, 0, TimeSpan.Zero);
            var culture = _model.GetMetadataValue(MetadataSections.VenueSettings, MetadataItemsId.Culture);
            DynamicText = new Dictionary<string, string>
            {
                {"%VENUENAME%", _model.Data.System.SelectedVenue.VenueName},
                {"%DATETIME%", _model.ToStringVenueDateTime(date, "Dict_Date_DateTime1", culture)},
                {"%DATE%", _model.ToStringVenueDateTime(date, "Dict_Date_DateTime2", culture)},
                {"%TIME%", _model.ToStringVenueDateTime(date, "Dict_Date_Hour", culture)},
                {"%SIZE%", "10"},
                {"%ENDTIME%", _model.ToStringVenueDateTime(date.AddHours(2), "Dict_Date_Hour", culture)},
                {"%APPROVEVALUE%", "1"},
                {"%DECLINEVALUE%", "2"},
                {"%CONTACTVALUE%", "3"}
            };

            // Rules registered here are what IsValid runs through Validator.ValidateAll.
            ConfigureValidationRules();
        }

        /// <summary>
        /// Runs whenever the view is added, so each visit reloads the list from the model's current
        /// metadata.
        /// </summary>
        public override void OnAdded()
        {
            // Each entry goes through DeepCopy into a new collection. Edits therefore change this
            // list, not the model's Notifications, until a save compares the two.
            _notifications = new ObservableCollection<NotificationDTO>(_model.Data.Metadata.Notifications.Select(x => x.DeepCopy()));
            _flags = _model.Data.Metadata.Flags;
            _emailTemplates = _model.Data.Metadata.EmailTemplates;
            MessageGroups = _model.MessageGroups;

            // Going through the setter refreshes every derived property, so the editor fields show
            // empty or false.
            SelectedNotification = null;
        }

        #endregion

        #region Properties

        public ObservableCollection<NotificationDTO> Notifications
        {
            get { return _notifications; }
            set
            {
                _notifications = value;
                RaisePropertyChanged(() => Notifications);
            }
        }

        /// <summary>
        /// NotificationTypeSms, NotificationTypeEmail, the template wrappers and
        /// NotificationExample all read from the selection. Each selection change raises change
        /// notifications for all of them.
        /// </summary>
        public NotificationDTO SelectedNotification
        {
            get { return _selectedNotification; }
            set
            {
                _selectedNotification = value;
                RaisePropertyChanged(() => SelectedNotification);

                RaisePropertyChanged(() => NotificationTypeSms);
                RaisePropertyChanged(() => NotificationTypeEmail);
                RaisePropertyChanged(() => NotificationTypeEmail);
                RaisePropertyChanged(() => NotificationTemplate);
                RaisePropertyChanged(() => NotificationApprovalTemplate);
                RaisePropertyChanged(() => NotificationExample);
            }
        }

        public List<MetadataBaseDTO> Flags
        {
            get { return _flags; }
            set
            {
                _flags = value;
                RaisePropertyChanged(() => Flags);
            }
        }

        public List<MetadataBaseDTO> EmailTemplates
        {
            get { return _emailTemplates; }
            set
            {
                _emailTemplates = value;
                RaisePropertyChanged(() => EmailTemplates);
            }
        }

        public JArray MessageGroups { get; set; }

        /// <summary>
        /// Reads false when nothing is selected. Writes are ignored without a selection, and also
        /// when the value is unchanged, so no change events are raised for them.
        /// </summary>
        public bool NotificationTypeSms
        {
            get { return SelectedNotification != null && SelectedNotification.IsSms; }
            set
            {
                if (SelectedNotification == null) return;
                if (SelectedNotification.IsSms == value) return;

                SelectedNotification.IsSms = value;
                // Both type properties are raised so bindings to either flag refresh together.
                RaisePropertyChanged(() => NotificationTypeSms);
                RaisePropertyChanged(() => NotificationTypeEmail);
            }
        }

        public bool NotificationTypeEmail
        {
            get { return SelectedNotification != null && SelectedNotification.IsEmail; }
            set
            {
                if (SelectedNotification == null) return;
                if (SelectedNotification.IsEmail == value) return;

                SelectedNotification.IsEmail = value;
                RaisePropertyChanged(() => NotificationTypeEmail);
                RaisePropertyChanged(() => NotificationTypeSms);
            }
        }

        /// <summary>
        /// Null when nothing is selected. Any change also re-raises NotificationExample so the
        /// preview follows the typed text.
        /// </summary>
        public string NotificationTemplate
        {
            get { return SelectedNotification?.Template; }
            set
            {
                if (SelectedNotification == null) return;
                if (SelectedNotification.Template == value) return;

                SelectedNotification.Template = value;
                RaisePropertyChanged(() => NotificationTemplate);
                RaisePropertyChanged(() => NotificationExample);
            }
        }
        
        public string NotificationApprovalTemplate
        {
            get { return SelectedNotification?.ApprovalTemplate; }
            set
            {
                if (SelectedNotification == null) return;
                if (SelectedNotification.ApprovalTemplate == value) return;

                SelectedNotification.ApprovalTemplate = value;
                RaisePropertyChanged(() => NotificationApprovalTemplate);
                RaisePropertyChanged(() => NotificationExample);
            }
        }

        /// <summary>
        /// Joins the template and the approval template, treating null as empty, then replaces each
        /// DynamicText key. For example, "Hi %VENUENAME% %APPROVEVALUE%" becomes the venue name
        /// followed by "1".
        /// </summary>
        public string NotificationExample
        {
            get
            {
                string res = (NotificationTemplate ?? "") + (NotificationApprovalTemplate ?? "");

                foreach (var kv in DynamicText)
                    res = res.Replace(kv.Key, kv.Value);

                return res;
            }
        }

        public Dictionary<string, string> DynamicText { get; set; }

        #endregion

        #region Private Methods

        /// <summary>
        /// Any argument other than true reloads only from the model's data, which throws away
        /// unsaved edits in the list.
        /// </summary>
        private void RetrieveNotifications(bool fromServer)
        {
            if (fromServer)
                _model.SyncAndSaveData<MetadataDTO>(true);

            Notifications = new ObservableCollection<NotificationDTO>(_model.Data.Metadata.Notifications.Select(x => x.DeepCopy()));
        }

        #endregion

        #region Commands

        public ICommand NewNotificationCommand => _newNotificationCommand ?? (_newNotificationCommand = new RelayCommand(() =>
        {
            // MetadataItemId is nullable, so Max returns null on an empty list and the first id is
            // 1. With a largest id of 7, the new id and order are 8.
            var newId = (Notifications.Max(x => x.MetadataItemId) ?? 0) + 1;

            var newNotification = new NotificationDTO
            {
                IsNew = true,

                MetadataItemId = newId,
                MetadataItemOrder = (int?)newId,

                TypeId = 5,
                IsSms = true,
                ActionSend = new NotificationActionDTO(1, null),
                ActionReplyApprove = new NotificationActionDTO(2, null),
                ActionReplyDecline = new NotificationActionDTO(3, null),
                ActionReplyContact = new NotificationActionDTO(4, null),
                ActionReplyInvalid = new NotificationActionDTO(5, null)
            };
            // Adding the item and selecting it at once puts the new entry straight into the
            // editor.
            Notifications.Add(newNotification);
            SelectedNotification = newNotification;
        }));

        public ICommand SaveNotificationsCommand => _saveNotificationsCommand ?? (_saveNotificationsCommand = new RelayCommand(() =>
        {
            var serverData = _model.Data.Metadata.Notifications;
            // Keeps only working entries that NotificationsEqualityComparer doesn't match against
            // the model's list, meaning new, edited or deleted ones. Except is deferred, so this
            // sequence is evaluated again each time it is enumerated below.
            var newData = _notifications.Except(serverData, EqualityHelper.NotificationsEqualityComparer.Instance);

            // This local metadata list is updated after each server call, so the model stays in
            // step without a full sync. A venue with no template yet has no section 3: its first
            // templates reach the model with the next sync.
            var metadata = _model.Data.Metadata.MetadataList.Where(x => x.MetadataId == MetadataSections.NotificationTemplates).Select(x => x.MetadataItems).FirstOrDefault() ?? new ObservableCollection<MetadataItemDTO>();

            foreach (var notification in newData)
            {
                dynamic item = null;
                var jsonItem = notification.ToServerModel();
                // Deleted entries only send a delete. All other entries are posted, and the object
                // the server returns is used to fill the local metadata item.
                if (notification.IsDeleted == true)
                {
                    _model.DeleteMetadata(MetadataSections.NotificationTemplates, jsonItem);
                }
                else
                {
                    item = _model.PostMetadata(MetadataSections.NotificationTemplates,  jsonItem);
                }

                // Local metadata items are matched to notifications by ItemId against
                // MetadataItemId.
                var existingItem = metadata.FirstOrDefault(x => x.ItemId == notification.MetadataItemId);
                if (existingItem == null)
                {
                    metadata.Add(new MetadataItemDTO
                    {
                        ItemId = item.ItemId,
                        ItemName = item.ItemName,
                        ItemOrder = item.ItemOrder,
                        ItemValue = item.ItemValue,
                    });
                }
                else
                {
                    if (notification.IsDeleted == true)
                        metadata.Remove(existingItem);
                    else
                    {
                        existingItem.ItemName = item.ItemName;
                        existingItem.ItemOrder = item.ItemOrder;
                        existingItem.ItemValue = item.ItemValue;
                    }
                }

                // Clearing IsNew means a later delete of this entry flags it for the server
                // instead of dropping it from the list.
                notification.IsNew = null;
            }

            // The loop has already run by this point. An empty change set only shows the "no
            // changes" toast and returns.
            if (!newData.Any())
            {
                _model.AddToast(ResourcesHelper.Get("Dict_NoChangesWereFound"), ToastsTypes.SystemToast);
                return;
            }

            _model.AddToast(ResourcesHelper.Get("Dict_OperationCompletedSuccessfully"), ToastsTypes.SuccessToast);

            // ToList fixes the deleted set first, because newData is built from the collection
            // that Remove modifies.
            foreach (var deleted in newData.Where(x => (x.IsDeleted == true)).ToList())
                Notifications.Remove(deleted);
        }));
        
        /// <summary>
        /// An unsaved new entry is simply removed from the list. A saved entry is only flagged
        /// IsDeleted and stays in the list until a save sends its delete.
        /// </summary>
        public ICommand DeleteNotificationCommand => _deleteNotificationCommand ?? (_deleteNotificationCommand = new RelayCommand(() =>
        {
            if (SelectedNotification == null) return;

            if (SelectedNotification.IsNew == true)
                Notifications.Remove(SelectedNotification);
            else
                SelectedNotification.IsDeleted = true;
        }));
        
        /// <summary>
        /// The command parameter "server" syncs from the server before reloading; any other string,
        /// or null, reloads from local data.
        /// </summary>
        public ICommand RetrieveNotificationsCommand => _retrieveNotificationsCommand ?? (_retrieveNotificationsCommand = new RelayCommand<string>(fromServer => RetrieveNotifications(fromServer == "server")));
        #endregion

        #region Validation

        /// <summary>
        /// Every call runs all rules. On failure it shows the result text as a fail toast and
        /// returns false.
        /// </summary>
        private bool IsValid
        {
            get
            {
                var results = Validator.ValidateAll();
                if (!results.IsValid)
                {
                    _model.AddToast(results.ToString(), ToastsTypes.FailToast);
                    return false;
                }

                return true;
            }
        }

        private void ConfigureValidationRules()
        {
        }

        #endregion
    }
}
