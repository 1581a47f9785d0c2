/*
 * Builds BrandDTO graphs in two ways: from a JObject, by walking its nested arrays, and from an
 * existing BrandDTO, by producing a new instance. Both paths send the four scalar fields (Id,
 * LogoUrl, Name, OrderIdFormatting) through CreateBrandBase and then attach the collections. On
 * the JSON path, values are read by indexer and converted to the DTO property types at run time
 * through dynamic binding.
 */
namespace RenvoVel.Model {
    using System.Collections.Generic;
    using System.Net.Http;
    using System.Windows.Threading;
    using RenvoVel.Helpers;
    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;
    using System.Net.Http.Headers;
    using System.ComponentModel;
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
        /// obj must be a JObject; otherwise item is null and the first indexer call throws. Each of
        /// the four arrays, and each nested translation or active-time array, must be present: a
        /// missing key casts to a null JArray and the foreach throws. Empty arrays give empty
        /// lists.
        /// </summary>
        private BrandDTO CreateBrand(dynamic obj) {
            var item = obj as JObject;
            var rawTranslations = (JArray)item["MemberTranslations"];
            var translations = new List<MemberTranslationDTO>();
            foreach (dynamic rawTranslation in rawTranslations) {
                translations.Add(new MemberTranslationDTO() {
                    LanguageCode = rawTranslation["LanguageCode"],
                    Name = rawTranslation["Name"]
                });
            }

            // Each member type is parsed with the same shape that CreateMember(dynamic) expects:
            // Id, Name and a nested MemberTranslations array.
            var rawMembers = (JArray)item["MemberTypes"];
            var memberTypes = new List<MemberDto>();
            foreach (dynamic rawMemberType in rawMembers) {
                var translationsMemberTypes = new List<MemberTranslationDTO>();
                dynamic rawTranslationsMemberTypes = (JArray)rawMemberType["MemberTranslations"];
                foreach (dynamic translationsMemberType in rawTranslationsMemberTypes) {
                    translationsMemberTypes.Add(new MemberTranslationDTO() {
                        LanguageCode = translationsMemberType["LanguageCode"],
                        Name = translationsMemberType["Name"]
                    });
                }
                memberTypes.Add(new MemberDto() {
                    Id = rawMemberType["Id"],
                    Name = rawMemberType["Name"],
                    MemberTranslations = translationsMemberTypes
                });
            }

            // Only Id, Name, Priority and PageTranslations are read for each option modifier here.
            // The nested Modifiers array that CreateOptionModifier(dynamic) reads is not set on
            // this path.
            var rawOptionsModifiers = (JArray)item["OptionModifiers"];
            var optionsModifiers = new List<OptionModifierDto>();
            foreach (dynamic rawOptionModifier in rawOptionsModifiers) {
                var translationsModifier = new List<PageTranslationDTO>();
                dynamic rawTranslationsModifier = (JArray)rawOptionModifier["PageTranslations"];
                foreach (dynamic translationsMemberType in rawTranslationsModifier) {
                    translationsModifier.Add(new PageTranslationDTO() {
                        LanguageCode = translationsMemberType["LanguageCode"],
                        Title = translationsMemberType["Title"]
                    });
                }
                optionsModifiers.Add(new OptionModifierDto() {
                    Id = rawOptionModifier["Id"],
                    Name = rawOptionModifier["Name"],
                    Priority = rawOptionModifier["Priority"],
                    PageTranslations = translationsModifier
                });
            }

            // Each menu carries two nested arrays, MenuTranslations and MenuActiveTimes. Both are
            // required.
            var rawMenus = (JArray)item["Menus"];
            var menus = new List<MenuDTO>();
            foreach (dynamic rawMenu in rawMenus) {
                var translationsMenu = new List<MenuTranslationDTO>();
                dynamic rawTranslationsMenu = (JArray)rawMenu["MenuTranslations"];
                foreach (dynamic translationMenu in rawTranslationsMenu) {
                    translationsMenu.Add(new MenuTranslationDTO() {
                        Id = translationMenu["Id"],
                        Description = translationMenu["Description"],
                        LanguageCode = translationMenu["LanguageCode"],
                        MinimumOrderMessage = translationMenu["MinimumOrderMessage"],
                        Title = translationMenu["Title"],
                    });
                }

                var translationsActiveTimes = new List<ActiveTimeDTO>();
                dynamic translationsTimes = (JArray)rawMenu["MenuActiveTimes"];
                foreach (var translationsTime in translationsTimes) {
                    translationsActiveTimes.Add(new ActiveTimeDTO() {
                        AlwaysActive = translationsTime["AlwaysActive"],
                        Days = translationsTime["Days"],
                        EndTime = translationsTime["EndTime"],
                        Id = translationsTime["Id"],
                        MenuId = translationsTime["MenuId"],
                        StartTime = translationsTime["StartTime"]
                    });
                }
                // On this path BrandId comes from the JSON as given. The copy path in
                // CreateBrand(BrandDTO) overwrites it with the brand's own Id.
                menus.Add(new MenuDTO() {
                    Id = rawMenu["Id"],
                    BrandId = rawMenu["BrandId"],
                    Title = rawMenu["Title"],
                    IsDefault = rawMenu["IsDefault"],
                    Translations = translationsMenu,
                    ActiveTimes = translationsActiveTimes
                });
            }

            // item has static type JObject, which does not convert to BrandDTO, so the compiler
            // picks the dynamic overload. That overload then routes through the typed one.
            var brand = CreateBrandBase(item);

            brand.Translations = translations;
            brand.MemberTypes = memberTypes;
            brand.OptionModifiers = optionsModifiers;
            brand.Menus = menus;

            return brand;
        }

        /// <summary>
        /// Copy path: scalars come from the typed CreateBrandBase overload and collections from
        /// Copier.Clone. Menus are rebuilt one by one through CreateMenu. entity.Menus must be
        /// non-null.
        /// </summary>
        private BrandDTO CreateBrand(BrandDTO entity) {
            BrandDTO resultDTO = CreateBrandBase(entity);

            resultDTO.Translations = Copier.Clone(entity.Translations);
            resultDTO.MemberTypes = Copier.Clone(entity.MemberTypes);
            resultDTO.OptionModifiers = Copier.Clone(entity.OptionModifiers);
            resultDTO.Menus = new List<MenuDTO>();
            foreach (var bm in (entity).Menus) {
                var resultMenuDTO = CreateMenu(bm);
                // resultDTO.Id equals entity.Id, so every copied menu is aligned to its brand. For
                // example, a menu with BrandId 0 under brand 5 becomes BrandId 5.
                resultMenuDTO.BrandId = resultDTO.Id;
                resultDTO.Menus.Add(resultMenuDTO);
            }
            return resultDTO;
        }

        /// <summary>
        /// Copy path for one menu: the scalar properties, with Translations and ActiveTimes
        /// duplicated rather than shared, as CreateBrand does for the brand.
        /// </summary>
        private MenuDTO CreateMenu(MenuDTO entity) {
            var dto = new MenuDTO {
                // identifier
                Id = entity.Id,

                // properties
                BrandId = entity.BrandId,
                Title = entity.Title,
                IsDefault = entity.IsDefault
            };

            // The initializer above covers only the four scalar fields; the two lists are assigned
            // here.
            dto.Translations = Copier.Clone(entity.Translations);
            dto.ActiveTimes = Copier.Clone(entity.ActiveTimes);

            return dto;
        }

        /// <summary>
        /// Copies only the four scalar fields. Translations, MemberTypes, OptionModifiers and Menus
        /// are left at the new object's defaults for callers to fill.
        /// </summary>
        private BrandDTO CreateBrandBase(BrandDTO entity) {
            var dto = new BrandDTO {
                // identifier
                Id = entity.Id,

                // properties
                LogoUrl = entity.LogoUrl,
                Name = entity.Name,
                OrderIdFormatting = entity.OrderIdFormatting
            };

            return dto;
        }

        private BrandDTO CreateBrandBase(dynamic entity) {
            // The four keys are read into a temporary BrandDTO, which has static type BrandDTO, so
            // the typed overload runs. This keeps the scalar field list in one place.
            var dto = CreateBrandBase(new BrandDTO() {
                // identifier
                Id = entity["Id"],

                // properties
                LogoUrl = entity["LogoUrl"],
                Name = entity["Name"],
                OrderIdFormatting = entity["OrderIdFormatting"]
            });

            return dto;
        }
    }
}
