/*
 * Reads and writes employee records through KioskServer, building OData-style query URLs on
 * EmployeesUrl. The read paths turn the JSON reply into EmployeeModel objects, copy each onto an
 * EmployeeDTO with SerializerHelper.Map, and most then resolve the role and gender ids against the
 * Data.Metadata lookup lists. The grid and lookup queries also hand back the server's total match
 * count through a ref or out parameter. Post, put and delete pass the JSON body or id straight
 * through and return the server reply unchanged.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using RenvoVel.Helpers;
using RenvoVel.Server;

namespace RenvoVel.Model
{
    internal partial class KioskModel : IDisposable
    {
        #region Employees
        internal List<EmployeeDTO> GetEmployeesForGrid(ref int? count, string filter, string orderBy, int? skip, int? take)
        {
            // With filter "IsActive eq true", orderBy "Name", skip 20 and take 10, the query ends
            // in "&$filter=<encoded filter>&$orderby=Name&$skip=20&$top=10&$count=true". A null
            // skip or take formats as empty text, giving "$skip=".
            var url = String.Format("{0}?$select=Id,Name,PhoneNumber,Email,EmployeeRole,IsActive,ModifiedDateTime{1}{2}&$skip={3}&$top={4}&$count=true",
                EmployeesUrl, (filter != null ? "&$filter=" + EncodeUrl(filter) : String.Empty), (orderBy != null ? "&$orderby=" + orderBy : String.Empty), skip, take);

            dynamic result = KioskServer.Get(url);

            // On a null reply the list is empty and count keeps the caller's value, because it is
            // a ref parameter.
            if (result == null)
                return new List<EmployeeDTO>();

            var json = (JArray)ToJArray(result);
            // With $count=true, OData's @odata.count is the total of all matching rows, not just
            // this page, so the grid can size its pager.
            count = (int)result["@odata.count"];

            var list = new List<EmployeeDTO>();

            foreach (var employee in json.ToObject<List<EmployeeModel>>(jsonSerializer))
            {
                var employeeDTO = new EmployeeDTO();
                SerializerHelper.Map(employee, employeeDTO);

                if (employee.EmployeeRole.HasValue)
                {
                    // FirstOrDefault leaves Role null when the id has no entry in the metadata
                    // list.
                    employeeDTO.Role = Data.Metadata.EmployeeRoles.FirstOrDefault(x => x.Id == employee.EmployeeRole);
                }

                if (employee.Gender.HasValue)
                {
                    employeeDTO.GenderDTO = Data.Metadata.Genders.FirstOrDefault(x => x.Id == employee.Gender);
                }

                list.Add(employeeDTO);
            }

            return list;
        }

        internal object GetEmployees()
        {
            // This query selects PinCode and applies no filter, ordering or paging.
            var url = String.Format("{0}?$select=Id,Name,Email,PinCode", EmployeesUrl);
            dynamic result = KioskServer.Get(url);

            var json = (JArray)ToJArray(result);

            var list = new List<EmployeeDTO>();

            foreach (var employee in json.ToObject<List<EmployeeModel>>(jsonSerializer))
            {
                var employeeDTO = new EmployeeDTO();
                SerializerHelper.Map(employee, employeeDTO);

                list.Add(employeeDTO);
            }

            return list;
        }

        internal EmployeeDTO GetEmployee(Guid Id)
        {            
            var result = KioskServer.Get(String.Format("{0}({1})", EmployeesUrl, Id));
            var employee = result.ToObject<EmployeeModel>(jsonSerializer);

            var employeeDTO = new EmployeeDTO();
            // Single records use the same role and gender lookup as the grid, through
            // SetEmployeeDtoFromModel.
            SetEmployeeDtoFromModel(employeeDTO, employee);
            
            return employeeDTO;
        }

        internal List<EmployeeDTO> GetEmployeesList(out int? count, string filter, int take = 100)
        {
            // Single quotes are doubled to form a valid OData string literal before escaping, so
            // "O'Neil" becomes "O''Neil".
            var url = String.Format("{0}?$select=Id,Name{1}&$orderby=Name&$top={2}&$count=true", EmployeesUrl, filter != null ? "&$filter=contains(Name, '" + Uri.EscapeDataString(filter.Replace("'", "''")) + "')" : String.Empty, take);
            var result = KioskServer.Get(url);
            var json = (JArray)ToJArray(result);
            count = (int)result["@odata.count"];

            // Only Id and Name are selected, so the reply maps straight onto EmployeeDTO without
            // any lookups.
            return json.ToObject<List<EmployeeDTO>>(jsonSerializer);
        }

        internal object PostEmployee(JObject content)
        {
            var result = KioskServer.Post(EmployeesUrl, content);
            return result;
        }

        internal object PutEmployee(Guid id, JObject content)
        {
            // The key goes in parentheses after the collection URL, as in EmployeesUrl +
            // "(<guid>)".
            var url = String.Format(EmployeesUrl + "({0})", id);
            var result = KioskServer.Put(url, content);
            return result;
        }

        internal object DeleteEmployee(Guid id)
        {
            var url = String.Format(EmployeesUrl + "({0})", id);
            var result = KioskServer.Delete(url);
            return result;
        }

        /// <devdoc>
        /// Sets the Employee DTO from model
        /// </devdoc>
        internal void SetEmployeeDtoFromModel(EmployeeDTO dto, EmployeeModel model)
        {
            SerializerHelper.Map(model, dto);

            if (model.EmployeeRole != null)
            {
                dto.Role = Data.Metadata.EmployeeRoles.FirstOrDefault(x => x.Id == model.EmployeeRole);
            }

            if (model.Gender.HasValue)
            {
                dto.GenderDTO = Data.Metadata.Genders.FirstOrDefault(x => x.Id == model.Gender);
            }
        }
        #endregion
    }
}
