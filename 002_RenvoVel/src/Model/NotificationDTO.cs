/*
 * Holds one notification's editable settings, raising change notifications so bound views refresh,
 * and turns them into the request the server expects. Setting Template or ApprovalTemplate also
 * signals TemplateLength, whose summary depends on both, and the IsEmail and IsSms setters keep
 * the two from both being true. DeepCopy gives an independent copy, including its five actions,
 * for editing. ToServerModel builds a JSON plugin object from the templates, actions and flags,
 * computes a type bitmask along the way, and wraps the plugin object as a string next to the
 * metadata item fields.
 */
using Newtonsoft.Json;
using System;
using RenvoVel.Helpers;

namespace RenvoVel.Model
{
    /// <summary>
    /// Change notification comes from RaisePropertyChanged inherited from BaseDTO, which is called
    /// here both with a property name string and with a property expression.
    /// </summary>
    public class NotificationDTO : BaseDTO
    {
        #region Constructor
        public NotificationDTO()
        {
        }

        #endregion

        #region Properties
        /// <summary>
        /// Auto-properties such as this one raise no change notification, so a bound view does not
        /// refresh when code sets them.
        /// </summary>
        public long? MetadataItemId
        { get; set; }

        private String _metadataItemName;

        public String MetadataItemName
        {
            get { return _metadataItemName; }
            set
            {
                _metadataItemName = value;
                RaisePropertyChanged("MetadataItemName");
            }
        }
        public Int32? MetadataItemOrder
        { get; set; }

        public Int32? TypeId
        { get; set; }

        private Boolean _isEmail = false;
        public Boolean IsEmail
        {
            get { return _isEmail; }
            set 
            {
                // The early return stops the two setters from recursing into each other: setting
                // IsEmail to true sets IsSms to false, and that nested call returns at once if
                // IsSms was already false.
                if (_isEmail == value) return;
                _isEmail = value;
                // Only turning the flag on clears the other one; turning it off leaves both false.
                if (_isEmail == true)
                {
                    IsSms = false;
                }
                RaisePropertyChanged(() => IsEmail);
            }
        }

        private Boolean _isSms = false;
        public Boolean IsSms
        {
            get { return _isSms; }
            set
            {
                // Same guard as IsEmail: setting IsSms to true from IsEmail true runs IsEmail =
                // false, which changes the field and then stops because the new value is false.
                if (_isSms == value) return;
                _isSms = value;
                if (_isSms == true)
                {
                    IsEmail = false;
                }
                RaisePropertyChanged(() => IsSms);
            }
        }

        public Int32? MessageGroup { get; set; }
        public String EmailDescription { get; set; }

        private String _template;
        public String Template
        {
            get { return _template; }
            set
            {

                _template = value;
                RaisePropertyChanged("Template");
                // TemplateLength is computed from both templates and has no setter, so each
                // template setter must signal it or its display goes stale.
                RaisePropertyChanged("TemplateLength");
            }

        }

        private String _approvalTemplate;
        public String ApprovalTemplate
        {

            get { return _approvalTemplate; }
            set
            {

                _approvalTemplate = value;
                RaisePropertyChanged("ApprovalTemplate");
                // Without this second notification, editing the approval text would leave the
                // shown length unchanged.
                RaisePropertyChanged("TemplateLength");
            }
        }

        public Boolean? IsApproveStatus { get; set; }

        private NotificationActionDTO _actionSend;
        public NotificationActionDTO ActionSend
        {
            get { return _actionSend; }
            set
            {
                _actionSend = value;
                RaisePropertyChanged("ActionSend");
            }
        }
        public NotificationActionDTO ActionReplyApprove { get; set; }
        public NotificationActionDTO ActionReplyDecline { get; set; }
        public NotificationActionDTO ActionReplyContact { get; set; }
        public NotificationActionDTO ActionReplyInvalid { get; set; }

        /// <summary>
        /// Sums the lengths of both templates, treating null as empty, and adds how many
        /// 72-character segments that total spans; for example 150 characters gives "~150 (3)"
        /// because 150/72 is 2 in integer division, and no text gives "~0 (1)".
        /// </summary>
        public String TemplateLength 
        {
            get
            {
                int total = 0;

                if (Template != null)
                {
                    total += Template.Length;
                }

                if (ApprovalTemplate != null) 
                {
                    total += ApprovalTemplate.Length;
                }

                return "~"+ total.ToString() +" ("+(total/72+1)+")";
            } 
        }

        private Boolean? _isNew;
        public Boolean? IsNew 
        {
            get { return _isNew; }
            set
            {
                _isNew = value;
                RaisePropertyChanged(() => IsNew);
            }
        }

        private Boolean? _isDeleted;
        public Boolean? IsDeleted 
        {
            get { return _isDeleted; }
            set
            {
                _isDeleted = value;
                RaisePropertyChanged(() => IsDeleted);
            }
        }

        public Int64? EmailTemplate
        { get; set; }
        #endregion

        #region Internal Methods
        /// <summary>
        /// Returns a new instance with the values copied by SerializerHelper.Map, and copies of the
        /// actions, so an edit of the copy's flags leaves this notification unchanged.
        /// </summary>
        internal NotificationDTO DeepCopy()
        {
            NotificationDTO copy = new NotificationDTO();
            SerializerHelper.Map(this, copy);
            // Map runs first, so these assignments overwrite whatever action references it put on
            // the copy.
            copy.ActionSend = Copier.Clone(ActionSend);
            copy.ActionReplyApprove = Copier.Clone(ActionReplyApprove);
            copy.ActionReplyDecline = Copier.Clone(ActionReplyDecline);
            copy.ActionReplyContact = Copier.Clone(ActionReplyContact);
            copy.ActionReplyInvalid = Copier.Clone(ActionReplyInvalid);
            return copy;
        }


        internal Newtonsoft.Json.Linq.JObject ToServerModel()
        {
            // Declared dynamic so that assigning a property name adds that JSON property to the
            // object.
            dynamic request = new Newtonsoft.Json.Linq.JObject();
            // Each reply action that ends up with content ORs in its own bit and clears Plain, so
            // Plain survives only when no Approve, Decline or Contact reply is sent.
            int notificationType = NotificationTypes.Plain; //Default All type

            //Notification template to be sent
            request.NotificationTypeId = 0;
            // For email notifications this value is replaced by EmailDescription further down.
            request.NotificationTemplate = Template;
            // The approval template is sent only when it has visible text; otherwise the key is
            // left out entirely.
            if (!string.IsNullOrWhiteSpace(ApprovalTemplate)) 
            {
                request.ApprovalNotificationTemplate = ApprovalTemplate;
            }
            

            // ActionSend is attached only if it received at least one property, so with no approve
            // status and no flag the key is omitted.
            if (ActionSend != null)
            {
                dynamic actionSend = new Newtonsoft.Json.Linq.JObject();

                // Comparing a bool? with true already excludes null, so the second test changes
                // nothing.
                if (IsApproveStatus == true && IsApproveStatus != null)
                {
                    actionSend.IsReservation = true;
                }
                
                if (ActionSend.Flag!=null)
                {
                    actionSend.Flag = ActionSend.Flag;
                }
                
                if ((Newtonsoft.Json.Linq.JObject)actionSend != null && ((Newtonsoft.Json.Linq.JObject)actionSend).HasValues)
                {
                    request.ActionSend = actionSend;
                }
            }




            // Collects the Approve, Decline, Contact and Invalid reply objects; it is added to the
            // request only if one of them was attached.
            dynamic actionReply = new Newtonsoft.Json.Linq.JObject(); 
            if (ActionReplyApprove != null)
            {
                dynamic replyApproveAction = new Newtonsoft.Json.Linq.JObject();

                if (IsApproveStatus == true && IsApproveStatus != null)
                {
                    replyApproveAction.IsReservation = true;
                }

                // Only an AutoAction of true marks the reply for automatic approval; false and
                // null add nothing.
                if (ActionReplyApprove.AutoAction == true && ActionReplyApprove.AutoAction != null)
                { 
                    replyApproveAction.Action = "autoapprove";
                }

                if (ActionReplyApprove.Flag != null)
                {
                    replyApproveAction.Flag = ActionReplyApprove.Flag;
                }

                //Check if approve value is present
                if ((Newtonsoft.Json.Linq.JObject)replyApproveAction != null && ((Newtonsoft.Json.Linq.JObject)replyApproveAction).HasValues)
                {
                    actionReply.Approve = replyApproveAction;
                    // With both Approve and Decline present, the type becomes Approval | Decline
                    // with the Plain bit removed.
                    notificationType = notificationType | NotificationTypes.Approval;
                    notificationType = notificationType & ~NotificationTypes.Plain;
                }
            }

            if (ActionReplyDecline != null)
            {
                dynamic replyDeclineAction = new Newtonsoft.Json.Linq.JObject();

                if (IsApproveStatus == true && IsApproveStatus != null)
                {
                    replyDeclineAction.IsReservation = true;
                }

                if (ActionReplyDecline.AutoAction == true && ActionReplyDecline.AutoAction != null)
                {
                    replyDeclineAction.Action = "autodecline";
                }

                if (ActionReplyDecline.Flag != null)
                {
                    replyDeclineAction.Flag = ActionReplyDecline.Flag;
                }

                // Only a NotifyMessage of true attaches the system message id.
                if (ActionReplyDecline.NotifyMessage == true && ActionReplyDecline.NotifyMessage != null)
                {
                    replyDeclineAction.SystemMessagesMetaId = 7; //Decline option == 7
                }

                if ((Newtonsoft.Json.Linq.JObject)replyDeclineAction != null && ((Newtonsoft.Json.Linq.JObject)replyDeclineAction).HasValues)
                {
                    actionReply.Decline = replyDeclineAction;
                    notificationType = notificationType | NotificationTypes.Decline;
                    notificationType = notificationType & ~NotificationTypes.Plain;
                }
            }

            if (ActionReplyContact != null)
            {
                dynamic replyAction = new Newtonsoft.Json.Linq.JObject();

                if (IsApproveStatus == true && IsApproveStatus != null)
                {
                    replyAction.IsReservation = true;
                }

                if (ActionReplyContact.Flag != null)
                {
                    replyAction.Flag = ActionReplyContact.Flag;
                }

                if (ActionReplyContact.NotifyMessage == true && ActionReplyContact.NotifyMessage != null)
                {
                    replyAction.SystemMessagesMetaId = 3; //Contact option == 3
                }

                if ((Newtonsoft.Json.Linq.JObject)replyAction != null && ((Newtonsoft.Json.Linq.JObject)replyAction).HasValues)
                {
                    actionReply.Contact = replyAction;
                    notificationType = notificationType | NotificationTypes.Contact;
                    notificationType = notificationType & ~NotificationTypes.Plain;
                }
            }


            // Unlike the other three replies, an Invalid reply is attached without changing
            // notificationType.
            if (ActionReplyInvalid != null)
            {
                dynamic replyInvalidAction = new Newtonsoft.Json.Linq.JObject();

                if (IsApproveStatus == true && IsApproveStatus != null)
                {
                    replyInvalidAction.IsReservation = true;
                }

                if (ActionReplyInvalid.Flag != null)
                {
                    replyInvalidAction.Flag = ActionReplyInvalid.Flag;
                }

                if (ActionReplyInvalid.NotifyMessage == true && ActionReplyInvalid.NotifyMessage != null)
                {
                    replyInvalidAction.SystemMessagesMetaId = 4; //Invalid input
                }

                if ((Newtonsoft.Json.Linq.JObject)replyInvalidAction != null && ((Newtonsoft.Json.Linq.JObject)replyInvalidAction).HasValues)
                {
                    actionReply.Invalid = replyInvalidAction;
                }
            }


            if ((Newtonsoft.Json.Linq.JObject)actionReply != null && ((Newtonsoft.Json.Linq.JObject)actionReply).HasValues)
            {
                request.ActionReply = actionReply;
            }


            // IsSms is checked first, so it decides the channel if both flags are somehow true.
            if (IsSms == true)
            {
                notificationType = notificationType | NotificationTypes.Notification;
            }
            else if (IsEmail == true)
            {
                notificationType = notificationType | NotificationTypes.Email;
                // The email description replaces the template text set earlier, even when the
                // description is null.
                request.NotificationTemplate = EmailDescription;
            }

            // MessageGroup adds its bits on top of the computed type; null contributes nothing.
            notificationType = notificationType | (MessageGroup ?? 0);
            // Replaces the placeholder 0 written when the request was started.
            request.NotificationTypeId = notificationType;

            // The email template id goes out as MetadataTemplateId only when one is set.
            if (EmailTemplate != null)
            {
                request.MetadataTemplateId = EmailTemplate;
            }

            // The plugin request is embedded as its serialized JSON text, so PluginObject is a
            // string value rather than a nested object.
            var result = new
                {
                    MetadataItemId = MetadataItemId,
                    MetadataItemName = MetadataItemName,
                    MetadataItemOrder = MetadataItemOrder,
                    PluginObject = request.ToString()
                };

            // FromObject turns the anonymous object into a JObject, keeping null metadata fields
            // as null values.
            return Newtonsoft.Json.Linq.JObject.FromObject(result);
        }
        #endregion
    }
}
