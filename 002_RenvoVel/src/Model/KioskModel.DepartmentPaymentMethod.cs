/*
 * Converts dynamic objects into DepartmentDTO and PaymentMethodDTO, and copies existing DTOs of
 * both types. The dynamic paths read members by name (obj.AppId and so on) rather than by indexer.
 * They never read Id, while the copy paths copy Id. The copy paths copy scalar fields only, so
 * Languages and DepartmentIds are not carried over to the copy.
 */
using System.Collections.Generic;

namespace RenvoVel.Model
{
    partial class KioskModel
    {
        #region DTO

        /// <summary>
        /// Id is not read from obj. obj.Languages must be enumerable, so a null or missing
        /// collection makes the foreach throw. Each language becomes a new LanguageDTO with five
        /// fields.
        /// </summary>
        DepartmentDTO CreateDepartment(dynamic obj)
        {
            DepartmentDTO res = new DepartmentDTO()
            {
                AppId = obj.AppId,
                Name = obj.Name,
                DequeueDishes = obj.DequeueDishes
            };

            dynamic languages = obj.Languages;
            res.Languages = new List<LanguageDTO>();
            foreach (var language in languages)
            {
                LanguageDTO lang = new LanguageDTO
                {
                    Active = language.Active,
                    Code = language.Code,
                    DateCreated = language.DateCreated,
                    DateLastModified = language.DateLastModified,
                    Id = language.Id
                };
                res.Languages.Add(lang);
            }
            return res;
        }

        /// <summary>
        /// Copy includes Id but leaves Languages unset on the result.
        /// </summary>
        DepartmentDTO CreateDepartment(DepartmentDTO entity)
        {
            DepartmentDTO res = new DepartmentDTO()
            {
                Id = entity.Id,
                AppId = entity.AppId,
                Name = entity.Name,
                DequeueDishes = entity.DequeueDishes
            };
            return res;
        }

        /// <summary>
        /// All scalar payment fields are read by member name. Id is not among them.
        /// </summary>
        PaymentMethodDTO CreatePaymentMethod(dynamic obj)
        {
            PaymentMethodDTO res = new PaymentMethodDTO()
            {
                PaymentServiceId = obj.PaymentServiceId,
                Conversion = obj.Conversion,
                Currency = obj.Currency,
                Deleted = obj.Deleted,
                IsOnlinePayment = obj.IsOnlinePayment,
                IsPaymentOnArrival = obj.IsPaymentOnArrival,
                MerchantId = obj.MerchantId,
                Name = obj.Name,
                Parameters = obj.Parameters,
                PaymentServiceId2 = obj.PaymentServiceId2,
                PaymentServiceId3 = obj.PaymentServiceId3,
                PaymentServiceName = obj.PaymentServiceName,
                TipServiceId = obj.TipServiceId,
                TipServiceName = obj.TipServiceName,
                Type = obj.Type,
                WarehouseEnabled = obj.WarehouseEnabled,
                HasTip = obj.HasTip
            };
            // Each element of DepartmentIds is converted to int at run time when it is added. An
            // element that cannot be converted throws.
            dynamic departments = obj.DepartmentIds;
            res.DepartmentIds = new List<int>();
            foreach (var d in departments)
            {
                res.DepartmentIds.Add(d);
            }
            // Languages uses the same five-field shape as in CreateDepartment(dynamic).
            dynamic languages = obj.Languages;
            res.Languages = new List<LanguageDTO>();
            foreach (var language in languages)
            {
                LanguageDTO lang = new LanguageDTO
                {
                    Active = language.Active,
                    Code = language.Code,
                    DateCreated = language.DateCreated,
                    DateLastModified = language.DateLastModified,
                    Id = language.Id
                };
                res.Languages.Add(lang);
            }
            return res;
        }

        /// <summary>
        /// Copy includes Id but not DepartmentIds or Languages, so those stay at the new object's
        /// defaults.
        /// </summary>
        PaymentMethodDTO CreatePaymentMethod(PaymentMethodDTO entity)
        {
            PaymentMethodDTO res = new PaymentMethodDTO()
            {
                Id = entity.Id,
                PaymentServiceId = entity.PaymentServiceId,
                Conversion = entity.Conversion,
                Currency = entity.Currency,
                Deleted = entity.Deleted,
                IsOnlinePayment = entity.IsOnlinePayment,
                IsPaymentOnArrival = entity.IsPaymentOnArrival,
                MerchantId = entity.MerchantId,
                Name = entity.Name,
                Parameters = entity.Parameters,
                PaymentServiceId2 = entity.PaymentServiceId2,
                PaymentServiceId3 = entity.PaymentServiceId3,
                PaymentServiceName = entity.PaymentServiceName,
                TipServiceId = entity.TipServiceId,
                TipServiceName = entity.TipServiceName,
                Type = entity.Type,
                WarehouseEnabled = entity.WarehouseEnabled,
                HasTip = entity.HasTip
            };
            return res;
        }
        #endregion
    }
}
