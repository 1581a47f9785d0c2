using System;

namespace RenvoVel.Model
{
    /// <summary>
    /// Employee record as the server sends it and the local employee file holds it. Role and
    /// gender are metadata ids.
    /// </summary>
    public class EmployeeModel
    {
        /// <summary>
        /// Every field but Id is nullable, so a record may carry any subset of them.
        /// </summary>
        public Guid Id { get; set; }
        public string Name { get; set; }
        public string Email { get; set; }
        public string NickName { get; set; }
        public int? Gender { get; set; }
        public DateTimeOffset? DateOfBirth { get; set; }
        public int? EmployeeNumber { get; set; }
        /// <summary>
        /// Held as a number, so leading zeros are lost: a PIN typed as 0123 is stored as 123.
        /// </summary>
        public int? PinCode { get; set; }
        public string PhoneNumber { get; set; }
        public bool? IsActive { get; set; }
        public int? EmployeeRole { get; set; }
        public string Permissions { get; set; }
        public string Picture { get; set; }
        public string Company { get; set; }
        public string Comments { get; set; }
        public string Traits { get; set; }
        public string Facebook { get; set; }
        public string GooglePlus { get; set; }
        public string LinkedIn { get; set; }
        public string Twitter { get; set; }
        public string Instagram { get; set; }
        public string Address { get; set; }
        public string City { get; set; }
        public string State { get; set; }
        public string ZipCode { get; set; }
        public Guid? ManagerId { get; set; }
        public DateTimeOffset? ModifiedDateTime { get; set; }
    }
}
