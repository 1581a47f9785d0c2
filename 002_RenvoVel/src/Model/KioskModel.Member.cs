/*
 * Builds a MemberDto from a JObject, or copies an existing one. The copy gets fresh
 * MemberTranslationDTO objects in a new list, so editing the copy's translations leaves the
 * original's untouched.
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
        /// obj must be a JObject with a MemberTranslations array. Otherwise item is null or raw is
        /// null, and the code throws. The shape matches the member types parsed inside
        /// CreateBrand(dynamic).
        /// </summary>
        private MemberDto CreateMember(dynamic obj)
        {
            dynamic item = obj as JObject;
            var raw = (JArray)item["MemberTranslations"];
            var translations = new List<MemberTranslationDTO>();

            foreach (dynamic rawTranslation in raw)
            {
                translations.Add(new MemberTranslationDTO()
                {
                    LanguageCode = rawTranslation["LanguageCode"],
                    Name = rawTranslation["Name"]
                });
            }

            return new MemberDto()
            {
                Id = item["Id"],
                Name = item["Name"],
                MemberTranslations = translations

            };
        }

        /// <summary>
        /// entity.MemberTranslations must be non-null. The copy has the same number of
        /// translations, in the same order.
        /// </summary>
        private MemberDto CreateMember(MemberDto entity)
        {
            var translations = new List<MemberTranslationDTO>();

            foreach (var translation in entity.MemberTranslations)
            {
                translations.Add(new MemberTranslationDTO()
                {
                    LanguageCode = translation.LanguageCode,
                    Name = translation.Name
                });
            }

            return new MemberDto()
            {
                Id = entity.Id,
                Name = entity.Name,
                MemberTranslations = translations
            };
        }
   }
}
