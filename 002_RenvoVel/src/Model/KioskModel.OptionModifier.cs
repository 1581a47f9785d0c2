/*
 * Builds an OptionModifierDto three levels deep: the option modifier, its Modifiers, and each
 * modifier's MemberTypes with their MemberTranslations. Each level also has page or member
 * translations. The JObject path reads by indexer and requires every nested array key; a missing
 * one yields a null JArray and the foreach throws. The copy path rebuilds every list and every DTO
 * at each level, so no list is shared between the original and the copy.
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

        /// <summary>
        /// obj must be a JObject. The `as` cast gives null for any other type, and the first
        /// indexer call then throws.
        /// </summary>
        private OptionModifierDto CreateOptionModifier(dynamic obj)
        {
            dynamic item = obj as JObject;
            var rawOption = (JArray)item["PageTranslations"];
            var option = new List<PageTranslationDTO>();
            foreach (dynamic rawTranslation in rawOption)
            {
                option.Add(new PageTranslationDTO()
                {
                    LanguageCode = rawTranslation["LanguageCode"],
                    Title = rawTranslation["Title"]
                });
            }

            // Each modifier has its own PageTranslations and MemberTypes arrays, parsed in the two
            // inner loops below.
            var rawModifier = (JArray)item["Modifiers"];
            var modifiers = new List<ModifierDto>();
            foreach (dynamic modifier in rawModifier)
            {
                var translationsModifier = new List<PageTranslationDTO>();
                dynamic rawTranslationsModifier = (JArray)modifier["PageTranslations"];
                foreach (dynamic translations in rawTranslationsModifier)
                {
                    translationsModifier.Add(new PageTranslationDTO()
                    {
                        LanguageCode = translations["LanguageCode"],
                        Title = translations["Title"]
                    });
                }

                // Member types here use the same Id, Name and MemberTranslations shape as
                // CreateMember(dynamic).
                var rawTranslationsMemberType = (JArray)modifier["MemberTypes"];
                var memberTypes = new List<MemberDto>();
                foreach (dynamic memberType in rawTranslationsMemberType)
                {
                    var memberTranslations = new List<MemberTranslationDTO>();
                    dynamic rawMemberTranslations = (JArray)memberType["MemberTranslations"];
                    foreach (var memberTranslation in rawMemberTranslations)
                    {
                        memberTranslations.Add(new MemberTranslationDTO()
                        {
                            LanguageCode = memberTranslation["LanguageCode"],
                            Name = memberTranslation["Name"]
                        });
                    }

                    memberTypes.Add(new MemberDto()
                    {
                        Id = memberType["Id"],
                        Name = memberType["Name"],
                        MemberTranslations = memberTranslations
                    });
                }

                // Mode and Priority are converted from the JSON tokens at run time on assignment.
                modifiers.Add(new ModifierDto()
                {
                    Id = modifier["Id"],
                    Mode = modifier["Mode"],
                    MemberTypes = memberTypes,
                    Priority = modifier["Priority"],
                    PageTranslations = translationsModifier
                });
            }

            // Top-level Priority and translations are attached together with the modifiers built
            // above.
            return new OptionModifierDto()
            {
                Id = item["Id"],
                Name = item["Name"],
                Priority = item["Priority"],
                PageTranslations = option,
                Modifiers = modifiers
            };

        }
        /// <summary>
        /// Copy path: it mirrors the JSON path level by level, copying field values into new DTOs.
        /// entity.Modifiers, entity.PageTranslations and every nested list must be non-null.
        /// </summary>
        private OptionModifierDto CreateOptionModifier(OptionModifierDto entity)
        {
            var modifiers = new List<ModifierDto>();
            foreach (var modifier in entity.Modifiers)
            {
                var pageTranslations = new List<PageTranslationDTO>();
                foreach (var pageTranslation in modifier.PageTranslations)
                {
                    pageTranslations.Add(new PageTranslationDTO()
                    {
                        LanguageCode = pageTranslation.LanguageCode,
                        Title = pageTranslation.Title
                    });
                }

                // Member types are rebuilt here inline rather than through
                // CreateMember(MemberDto), but they produce the same structure.
                var memberTypes = new List<MemberDto>();
                foreach (var memberType in modifier.MemberTypes)
                {
                    var translationsMemberTypes = new List<MemberTranslationDTO>();
                    foreach (var memberTranslation in memberType.MemberTranslations)
                    {
                        translationsMemberTypes.Add(new MemberTranslationDTO()
                        {
                            LanguageCode = memberTranslation.LanguageCode,
                            Name = memberTranslation.Name
                        });
                    }

                    memberTypes.Add(new MemberDto()
                    {
                        Id = memberType.Id,
                        Name = memberType.Name,
                        MemberTranslations = translationsMemberTypes
                    });
                }

                // The new modifier has the same Id, Mode and Priority and receives the freshly
                // built lists.
                modifiers.Add(new ModifierDto()
                {
                    Id = modifier.Id,
                    Mode = modifier.Mode,
                    Priority = modifier.Priority,
                    PageTranslations = pageTranslations,
                    MemberTypes = memberTypes
                });
            }

            // Top-level page translations are copied last. The order does not matter, since each
            // list is built independently.
            var pTranslations = new List<PageTranslationDTO>();
            foreach (var pTranslation in entity.PageTranslations)
            {
                pTranslations.Add(new PageTranslationDTO()
                {
                    LanguageCode = pTranslation.LanguageCode,
                    Title = pTranslation.Title
                });
            }

            return new OptionModifierDto()
            {
                Id = entity.Id,
                Name = entity.Name,
                Priority = entity.Priority,
                PageTranslations = pTranslations,
                Modifiers = modifiers

            };
        }

    }
}
