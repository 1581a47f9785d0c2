/*
 * Converts a dynamic printer description into a PrinterDTO and copies existing PrinterDTOs. Both
 * paths build a new PrintTemplateDTO for each template. Each template's Language, when present, is
 * duplicated as a new LanguageDTO. The dynamic path does not read Id, while the copy path does.
 */
namespace RenvoVel.Model {
    using System;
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
    using Helpers;

    using System.Management;
    using Helpers.Converters;
    using Microsoft.AspNet.SignalR.Client;
    using System.Resources;

    partial class KioskModel {
        /// <summary>
        /// Scalar connection fields are read by member name. obj must expose a PrintTemplate member
        /// that can be enumerated.
        /// </summary>
        private PrinterDTO CreatePrinter(dynamic obj) {
            PrinterDTO res = new PrinterDTO() {
                AppId = obj.AppId,
                Name = obj.Name,
                Protocol = obj.Protocol,
                Address = obj.Address,
                Port = obj.Port,
                Ssl = obj.Ssl,
                SocketPort = obj.SocketPort,
                Type = obj.Type,
                MacAddress = obj.MacAddress
            };

            // Templates are read from the member named PrintTemplate and stored in PrintTemplates.
            // A null there makes the foreach throw.
            dynamic printtemplates = obj.PrintTemplate;
            res.PrintTemplates = new List<PrintTemplateDTO>();
            foreach(var printtemplate in printtemplates) {
                // All fifteen template fields are copied by name, in the same order as in the copy
                // path.
                PrintTemplateDTO template = new PrintTemplateDTO
                {
                    //balancers
                    BalanceCashbookTemplate = printtemplate.BalanceCashbookTemplate,
                    BalancePolzaTemplate = printtemplate.BalancePolzaTemplate,
                    BalanceTemplate = printtemplate.BalanceTemplate,

                    DescriptionTemplate = printtemplate.DescriptionTemplate,
                    DescriptionParameters = printtemplate.DescriptionParameters,
                    InstructEnabled = printtemplate.InstructEnabled,
                    InstructTemplate = printtemplate.InstructTemplate,
                    NoTipTemplate = printtemplate.NoTipTemplate,
                    PageSize = printtemplate.PageSize,
                    ShowTips = printtemplate.ShowTips,
                    TitleTemplate = printtemplate.TitleTemplate,
                    TitleParameters = printtemplate.TitleParameters,
                    TipTemplate = printtemplate.TipTemplate,
                    TotalTemplate = printtemplate.TotalTemplate
                };

                // When Language is null, template.Language keeps its default. Otherwise its five
                // fields are copied into a new LanguageDTO.
                if(printtemplate.Language != null) {
                    template.Language = new LanguageDTO();
                    template.Language.Active = printtemplate.Language.Active;
                    template.Language.Code = printtemplate.Language.Code;
                    template.Language.DateCreated = printtemplate.Language.DateCreated;
                    template.Language.DateLastModified = printtemplate.Language.DateLastModified;
                    template.Language.Id = printtemplate.Language.Id;
                }
                res.PrintTemplates.Add(template);
            }
            return res;
        }
        /// <summary>
        /// Copy path: it copies Id and the scalar fields, then rebuilds every template.
        /// entity.PrintTemplates must be non-null.
        /// </summary>
        private PrinterDTO CreatePrinter(PrinterDTO entity) {
            PrinterDTO res = new PrinterDTO() {
                Id = entity.Id,
                AppId = entity.AppId,
                Name = entity.Name,
                Protocol = entity.Protocol,
                Address = entity.Address,
                Port = entity.Port,
                Ssl = entity.Ssl,
                SocketPort = entity.SocketPort,
                Type = entity.Type,
                MacAddress = entity.MacAddress
            };

            // A new list is built, so adding or removing templates on the copy does not change the
            // original.
            res.PrintTemplates = new List<PrintTemplateDTO>();
            foreach(var printtemplate in entity.PrintTemplates) {
                PrintTemplateDTO template = new PrintTemplateDTO
                {
                    //balancers
                    BalanceCashbookTemplate = printtemplate.BalanceCashbookTemplate,
                    BalancePolzaTemplate = printtemplate.BalancePolzaTemplate,
                    BalanceTemplate = printtemplate.BalanceTemplate,

                    DescriptionTemplate = printtemplate.DescriptionTemplate,
                    DescriptionParameters = printtemplate.DescriptionParameters,
                    InstructEnabled = printtemplate.InstructEnabled,
                    InstructTemplate = printtemplate.InstructTemplate,
                    NoTipTemplate = printtemplate.NoTipTemplate,
                    PageSize = printtemplate.PageSize,
                    ShowTips = printtemplate.ShowTips,
                    TitleTemplate = printtemplate.TitleTemplate,
                    TitleParameters = printtemplate.TitleParameters,
                    TipTemplate = printtemplate.TipTemplate,
                    TotalTemplate = printtemplate.TotalTemplate
                };
                // The same null check as the dynamic path. A template without a Language stays
                // without one in the copy.
                if(printtemplate.Language != null) {
                    template.Language = new LanguageDTO();
                    template.Language.Active = printtemplate.Language.Active;
                    template.Language.Code = printtemplate.Language.Code;
                    template.Language.DateCreated = printtemplate.Language.DateCreated;
                    template.Language.DateLastModified = printtemplate.Language.DateLastModified;
                    template.Language.Id = printtemplate.Language.Id;
                }
                res.PrintTemplates.Add(template);
            }
            return res;
        }
    }
}
