/*
 * Builds a notification action record from a numeric action id, setting a localized name and, for
 * ids 2 and 3, an automatic-action description through resource lookups. An optional dynamic
 * source object then fills the remaining flag fields.
 */
using RenvoVel.Helpers;
using System;

namespace RenvoVel.Model
{
    public class NotificationActionDTO : BaseDTO
    {
        public NotificationActionDTO() { }

        /// <summary>
        /// Ids outside 1 to 5 keep Id but leave Name and AutoActionDescription null; obj is read
        /// only after the id switch.
        /// </summary>
        public NotificationActionDTO(int id, dynamic obj = null) {
            this.Id = id;
            switch (id)
            {
                case 1:
                    this.Name = ResourcesHelper.Get("Dict_Sending");
                    break;
                case 2:
                    this.Name = ResourcesHelper.Get("Dict_Approval");
                    this.AutoActionDescription = ResourcesHelper.Get("Dict_AutoApproval");
                    break;
                case 3:
                    this.Name = ResourcesHelper.Get("Dict_Decline");
                    this.AutoActionDescription = ResourcesHelper.Get("Dict_AutoDecline");
                    break;
                case 4:
                    this.Name = ResourcesHelper.Get("Dict_Contact");
                    break;
                case 5:
                    this.Name = ResourcesHelper.Get("Dict_Invalid");
                    break;
                default:
                    break;
            }

            // With no source object, AutoAction, NotifyMessage, IsReservation and Flag all stay
            // null.
            if (obj == null) {
                return;
            }

            // These two record only whether the source's Action and SystemMessagesMetaId are
            // non-null, not their values.
            this.AutoAction = obj.Action != null;
            this.NotifyMessage = obj.SystemMessagesMetaId != null;
            this.IsReservation = obj.IsReservation;
            this.Flag = obj.Flag;

        }

        public int? Id { get; set; }

        public string Name { get; set; }

        public bool? AutoAction { get; set; }

        public bool? NotifyMessage { get; set; }

        public bool? IsReservation { get; set; }

        public long? Flag { get; set; }

        public string AutoActionDescription { get; set; }
    }
}
