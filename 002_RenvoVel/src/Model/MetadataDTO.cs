/*
 * Holds a metadata record with its items and turns those items into view models: notification
 * settings, party status styles, or plain entries. Each item's ItemValue is a JSON string parsed
 * with Json.NET, and a null value is read as an empty object. The three conversions walk
 * MetadataItems in its current order, produce one output per item, and need MetadataItems to be
 * non-null.
 */
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using RenvoVel.Helpers;

namespace RenvoVel.Model
{
    public class MetadataDTO : BaseDTO
    {
        public Guid Id { get; set; }

        public string MetadataId { get; set; }

        public ObservableCollection<MetadataItemDTO> MetadataItems { get; set; }

        public string MetadataName { get; set; }

        public string DisplayName
        {
            // For example, MetadataId "7" and MetadataName "Status" give "(7) Status"; a null part
            // renders as empty text.
            get { return $"({MetadataId}) {MetadataName}"; }
        }

        /// <summary>
        /// The new instance gets its contents from SerializerHelper.Map, so how deep the copy goes
        /// depends on that helper.
        /// </summary>
        internal MetadataDTO DeepCopy()
        {
            var copy = new MetadataDTO();

            SerializerHelper.Map(this, copy);

            return copy;
        }

        public List<NotificationDTO> ToNotificationDTO()
        {
            var list = new List<NotificationDTO>();

            foreach (var item in MetadataItems)
            {
                var notificationDTO = new NotificationDTO
                {
                    MetadataItemId = item.ItemId,
                    MetadataItemName = item.ItemName,
                    MetadataItemOrder = item.ItemOrder
                };

                // Read through dynamic, a key that is absent from the JSON yields null instead of
                // throwing.
                dynamic itemValue = JObject.Parse(item.ItemValue ?? "{}");
                notificationDTO.TypeId = itemValue.NotificationTypeId;

                // The message group comes from the first flag that matches, checked in the order
                // Reservation, WaitingList, ArrivedList. A TypeId carrying both the Reservation
                // and WaitingList bits lands in Reservation, and a TypeId matching none leaves
                // MessageGroup at its default.
                if ((notificationDTO.TypeId & NotificationTypes.Reservation) == NotificationTypes.Reservation)
                {
                    notificationDTO.MessageGroup = NotificationTypes.Reservation;
                }
                else if ((notificationDTO.TypeId & NotificationTypes.WaitingList) == NotificationTypes.WaitingList)
                {
                    notificationDTO.MessageGroup = NotificationTypes.WaitingList;
                }
                else if ((notificationDTO.TypeId & NotificationTypes.ArrivedList) == NotificationTypes.ArrivedList)
                {
                    notificationDTO.MessageGroup = NotificationTypes.ArrivedList;
                }

                // The SMS and email flags are tested independently, so one item can be marked as
                // both.
                notificationDTO.IsSms = ((notificationDTO.TypeId & NotificationTypes.Notification) > 0);
                notificationDTO.IsEmail = ((notificationDTO.TypeId & NotificationTypes.Email) > 0);

                notificationDTO.Template = itemValue.NotificationTemplate;
                notificationDTO.ApprovalTemplate = itemValue.ApprovalNotificationTemplate;

                if (notificationDTO.IsEmail)
                {
                    // For email items, the description is the same text as the template.
                    notificationDTO.EmailDescription = notificationDTO.Template;
                }

                // Each action is built from a fixed index and its own JSON section, which may be
                // null.
                notificationDTO.ActionSend = new NotificationActionDTO(1, itemValue.ActionSend);
                // A missing ActionReply is replaced by an empty object, so the four reads below
                // yield null rather than failing on a null dynamic.
                dynamic actionReply = itemValue.ActionReply ?? new JObject();
                notificationDTO.ActionReplyApprove = new NotificationActionDTO(2, actionReply.Approve);
                notificationDTO.ActionReplyDecline = new NotificationActionDTO(3, actionReply.Decline);
                notificationDTO.ActionReplyContact = new NotificationActionDTO(4, actionReply.Contact);
                notificationDTO.ActionReplyInvalid = new NotificationActionDTO(5, actionReply.Invalid);

                // The flag is set if any of the five actions reports IsReservation; the comparison
                // with true counts only an explicit true.
                notificationDTO.IsApproveStatus = notificationDTO.ActionSend.IsReservation == true ||
                    notificationDTO.ActionReplyApprove.IsReservation == true ||
                    notificationDTO.ActionReplyDecline.IsReservation == true ||
                    notificationDTO.ActionReplyContact.IsReservation == true ||
                    notificationDTO.ActionReplyInvalid.IsReservation == true;

                notificationDTO.EmailTemplate = itemValue.MetadataTemplateId;

                list.Add(notificationDTO);
            }

            return list;
        }

        public List<PartyStatusDTO> ToPartyStatusDTO()
        {
            var list = new List<PartyStatusDTO>();

            foreach (var item in MetadataItems)
            {
                var itemDTO = new PartyStatusDTO()
                {
                    Id = (int)item.ItemId,
                    Name = item.ItemName,
                    Order = item.ItemOrder
                };

                dynamic itemValue = JObject.Parse(item.ItemValue ?? "{}");
                // These string casts on JSON tokens give null for absent keys, so a partial style
                // object leaves those fields null.
                itemDTO.Background = (string)itemValue.Background;
                itemDTO.Foreground = (string)itemValue.Foreground;
                itemDTO.Border = (string)itemValue.Border;
                itemDTO.Icon = (string)itemValue.Icon;

                itemDTO.FontSize = (string)itemValue.FontSize;

                list.Add(itemDTO);
            }

            return list;
        }

        public List<MetadataBaseDTO> ToBaseMetadataDTO()
        {
            var list = new List<MetadataBaseDTO>();

            foreach (var item in MetadataItems)
            {
                // Unlike the other conversions, this one copies the raw ItemValue JSON without
                // parsing it.
                var itemDTO = new MetadataBaseDTO()
                {
                    Id = item.ItemId,
                    Name = item.ItemName,
                    Value = item.ItemValue,
                    Order = item.ItemOrder
                };

                list.Add(itemDTO);
            }

            return list;
        }
    }
}
