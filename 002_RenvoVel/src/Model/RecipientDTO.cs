/*
 * Describes one message recipient: the party's contact, size, status, table and time window. Only
 * SendSms notifies on change, so a bound send checkbox updates.
 */
using System;
using System.Linq.Expressions;

namespace RenvoVel.Model
{
    public class RecipientDTO : BaseDTO
    {
        private bool _sendSms;
        public Guid? Id { get; set; }
        public string Name { get; set; }
        public string PhoneNumber { get; set; }
        public int? Size { get; set; }
        public PartyStatusDTO Status { get; set; }
        public string Table { get; set; }
        public string TableArea { get; set; }
        public DateTimeOffset? ExpectedDateTime { get; set; }
        public DateTimeOffset? ExpectedDurationDateTime { get; set; }
        /// <summary>
        /// Kept as a raw id, not a status object like Status.
        /// </summary>
        public int? ApprovedStatusId { get; set; }

        public bool SendSms
        {
            get { return _sendSms; }
            set { _sendSms = value; RaisePropertyChanged(() => SendSms); }
        }
    }
}
