/*
 * Converts a dynamic object holding Scripts and Filters collections into a PrintableObjectsDTO.
 */
using System.Collections.Generic;
using System.Net.Http;
using System.Windows.Threading;
using RenvoVel.Helpers;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Net.Http.Headers;
using System.Xml.Serialization;
using System.Collections.Concurrent;
using System.Windows;
using Excel;
using RenvoVel.Helpers;

using System.Management;
using RenvoVel.Helpers.Converters;
using Microsoft.AspNet.SignalR.Client;
using System.Resources;

namespace RenvoVel.Model
{
    partial class KioskModel
    {

        #region DTO
        /// <summary>
        /// obj.Scripts and obj.Filters must both be enumerable; a null throws in the foreach. Empty
        /// collections give empty lists, and item order is kept.
        /// </summary>
        private PrintableObjectsDTO CreatePrintableObjects(dynamic obj)
        {
            List<ScriptDTO> scripts = new List<ScriptDTO>();
            foreach (var script in obj.Scripts)
            {
                scripts.Add(new ScriptDTO()
                {
                    Id = script.Id,
                    Name = script.Name,
                    Script = script.Script
                });
                
            }
            List<FilterDTO> filters = new List<FilterDTO>();
            foreach (var filter in obj.Filters)
            {
                // Filters carry Mode in addition to the Id, Name and Script fields that scripts
                // have.
                filters.Add(new FilterDTO()
                {
                    Id = filter.Id,
                    Name = filter.Name,
                    Mode = filter.Mode,
                    Script = filter.Script
                });

            }
            return new PrintableObjectsDTO() { Filters = filters, Scripts = scripts };
        }
        #endregion
    }
}
