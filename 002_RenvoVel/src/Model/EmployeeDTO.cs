/*
 * Carries an employee record and builds the partial JSON sent when the employee is saved. Setting
 * Role or GenderDTO raises a change notification and copies the chosen item's Id into EmployeeRole
 * or Gender, which are the plain values that get serialized. ToServerModel projects a fixed set of
 * editable fields into a JObject and serializes the original employee, or a blank one. It keeps
 * only the properties the comparer finds different, so unchanged fields are left out of the
 * request.
 */
using Newtonsoft.Json.Linq;
using System;
using System.Linq;

namespace RenvoVel.Model
{
    public class EmployeeDTO : BaseDTO
    {
        /// <summary>
        /// note : need to be override the Equals method because after convert the employee object to json and compere it to the org it showed that are not the same
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public override bool Equals(object obj)
        {
            EmployeeDTO other = obj as EmployeeDTO;
            if (other == null)
                return false;

            // Only Id decides equality, so two copies of one employee with different edits still
            // compare equal.
            return Id == other.Id;
        }

        public override int GetHashCode()
        {
            return Id.GetHashCode();
        }

        /// <summary>
        /// These backing fields exist so that the setters below can keep EmployeeRole and Gender in
        /// step with the selected items.
        /// </summary>
        private MetadataBaseDTO _role;
        private MetadataBaseDTO _genderDTO;

        public Guid Id { get; set; }
        public string Name { get; set; }
        public string Email { get; set; }
        public string NickName { get; set; }
        public int? Gender { get; set; }
        public DateTimeOffset? DateOfBirth { get; set; }
        public int? EmployeeNumber { get; set; }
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
        public bool? IsNew { get; set; }


        public MetadataBaseDTO Role
        {
            get { return _role; }
            set
            {
                _role = value;
                RaisePropertyChanged(nameof(Role));

                // Clearing the role also clears EmployeeRole, so the server model sends null
                // rather than a stale number.
                if (_role == null)
                    EmployeeRole = null;
                else
                    EmployeeRole = (int?)_role.Id;
            }
        }

        public MetadataBaseDTO GenderDTO
        {
            get { return _genderDTO; }
            set
            {
                _genderDTO = value;
                RaisePropertyChanged(nameof(GenderDTO));

                // Gender follows the selected item the same way, so the integer sent never drifts
                // from the picker.
                if (_genderDTO == null)
                    Gender = null;
                else
                    Gender = (int?)_genderDTO.Id;
            }
        }

        /// <summary>
        /// With no original, the comparison runs against a blank EmployeeDTO, so mostly fields that
        /// were set survive the diff.
        /// </summary>
        internal JObject ToServerModel(EmployeeDTO orgEmployee = null)
        {
            // Only these fields can reach the result; Id, NickName, Picture and the other
            // properties are never sent from here.
            var employeeToUpdate = JObject.FromObject(new
            {
                Name,
                PhoneNumber,
                Gender,
                Email,
                EmployeeRole,
                DateOfBirth,
                IsActive,
                Comments,
                Facebook,
                GooglePlus,
                Twitter,
                Instagram,
                Address,
                City,
                State,
                ZipCode,
                Permissions
            });

            var original = JObject.FromObject(orgEmployee ?? new EmployeeDTO(), jsonSerializer);

            // get list of items that updated from orignal 
            var res = new JObject();
            // Except yields each property of the update that has no equal in the original, as the
            // comparer judges. For example, if only Name went from "A" to "B", the result is
            // {"Name":"B"}.
            foreach (var item in employeeToUpdate.Except(original, Helpers.EqualityHelper.JObjectComparer.Instance))
            {
                res.Add(item.Key, item.Value);
            }
            return res;
        }
    }
}
