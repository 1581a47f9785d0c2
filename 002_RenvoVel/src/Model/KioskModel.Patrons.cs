/*
 * Reads and writes patron records on the kiosk server through OData-style query strings built on
 * PatronsUrl and PatronNotesUrl. Reads call KioskServer.Get, turn the returned JSON into a JArray
 * with ToJArray, and deserialize it with the shared jsonSerializer. Most reads then copy each
 * PatronModel onto a PatronDTO with SerializerHelper.Map. They also replace raw ids with the
 * matching objects from the Data.Metadata lookup lists and convert history timestamps with
 * ToVenueOffset. Writes pass a caller-built JObject straight to KioskServer Post, Put or Delete
 * and return the server's result unchanged.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using RenvoVel.Server;
using System.Threading.Tasks;
using RenvoVel.Helpers;


namespace RenvoVel.Model
{
    internal partial class KioskModel
    {
        #region patrons

        internal List<PatronDTO> GetPatronsForGrid(ref int? count, string filter, string orderBy, int? skip, int? take)
        {
            // Builds one page of grid rows. For example, filter "Name eq 'A'", orderBy "Name",
            // skip 20 and take 10 give "...&$filter=<encoded
            // filter>&$orderby=Name&$skip=20&$top=10&$count=true". Only the filter goes through
            // EncodeUrl; orderBy is inserted as given.
            string query = string.Format("{0}?$select=Id,Name,PhoneNumber,Email,PromoterId,Promoter,Visits,LastEnteredDateTime{1}{2}&$skip={3}&$top={4}&$count=true",
                                PatronsUrl,
                                filter != null ? "&$filter=" + EncodeUrl(filter) : string.Empty,
                                orderBy != null ? "&$orderby=" + orderBy : string.Empty,
                                skip, take);

            var data = KioskServer.Get(query);

            var results = ((JArray)ToJArray(data)).ToObject<List<PatronModel>>(jsonSerializer);

            // With $count=true the count covers every matching row, not just this page, so the
            // caller's ref count can drive paging.
            count = (int)data["@odata.count"];

            System.Collections.Generic.List<PatronDTO> patrons = new List<PatronDTO>();
            foreach (var p in results)
            {

                PatronDTO pat = new PatronDTO();
                // Promoter is filled in by hand below from the model's nested Promoter object.
                SerializerHelper.Map(p, pat,"Promoter");
                if(p.PromoterId != null)
                {
                    // Assumes that when PromoterId is set, the nested Promoter and its ItemId are
                    // both present; otherwise this line throws.
                    pat.Promoter = new EmployeeDTO{ Id = p.Promoter.ItemId.Value, Name = p.Promoter.Name };
                }
                // FirstOrDefault leaves the DTO property null when the id is missing from the
                // metadata list, so a lookup miss does not throw.
                if (p.Gender != null)
                    pat.GenderDTO = Data.Metadata.Genders.FirstOrDefault(x => x.Id == p.Gender);
                if (p.MemberStatusId != null)
                    pat.MemberStatus = Data.Metadata.MemberStatuses.FirstOrDefault(x => x.Id == p.MemberStatusId);
                if (p.PatronStatusId != null)
                    pat.PatronStatus = Data.Metadata.PatronStatuses.FirstOrDefault(x => x.Id == p.PatronStatusId);

                patrons.Add(pat);
            }

            return patrons;
        }

        internal async Task<List<PatronDTO>> TestAsyncTask(int? count, string filter, int? skip, int? take)
        {
            // Uses the same query as GetPatronsForGrid, but the orderby slot is always empty, so
            // the server's default ordering applies.
            string query = string.Format("{0}?$select=Id,Name,PhoneNumber,Email,PromoterId,Promoter,Visits,LastEnteredDateTime{1}{2}&$skip={3}&$top={4}&$count=true",
                                PatronsUrl,
                                filter != null ? "&$filter=" + EncodeUrl(filter) : string.Empty,
                                null,
                                skip, take);

            // Reads the same page as the grid method but does not read the total count.
            var data = KioskServer.Get(query);

            var results = ((JArray)ToJArray(data)).ToObject<List<PatronModel>>(jsonSerializer);


            System.Collections.Generic.List<PatronDTO> patrons = new List<PatronDTO>();
            foreach (var p in results)
            {

                PatronDTO pat = new PatronDTO();
                SerializerHelper.Map(p, pat, "Promoter");
                if (p.PromoterId != null)
                {
                    pat.Promoter = new EmployeeDTO { Id = p.Promoter.ItemId.Value, Name = p.Promoter.Name };
                }
                if (p.Gender != null)
                    pat.GenderDTO = Data.Metadata.Genders.FirstOrDefault(x => x.Id == p.Gender);
                if (p.MemberStatusId != null)
                    pat.MemberStatus = Data.Metadata.MemberStatuses.FirstOrDefault(x => x.Id == p.MemberStatusId);
                if (p.PatronStatusId != null)
                    pat.PatronStatus = Data.Metadata.PatronStatuses.FirstOrDefault(x => x.Id == p.PatronStatusId);

                patrons.Add(pat);
            }

            return patrons;

        }

        /// <summary>
        /// Loads one patron by id and expands notes, account history and summary into a fully
        /// resolved DTO.
        /// </summary>
        internal PatronDTO GetPatron(Guid Id)
        {
            // The Guid is written unquoted after "eq", e.g. "Id eq 3f2a...". The filter here is
            // not passed through EncodeUrl.
            string query = string.Format("{0}?$filter=Id eq {1}&$expand=PatronNotes,AccountHistory,Summary", PatronsUrl, Id);

            var data = KioskServer.Get(query);

            var results = ((JArray)ToJArray(data)).ToObject<List<PatronModel>>(jsonSerializer);
            if (results.Count == 0)
            {
                // When no patron matches, the caller gets an empty DTO rather than null, so
                // callers cannot tell "not found" from a null check.
                return new PatronDTO();
            }

            var p = results[0];
            PatronDTO pat = new PatronDTO();
            // Here Map gets no exclusion name, unlike the grid mapping. The promoter and lookups
            // below then run on top of what Map copied.
            SerializerHelper.Map(p, pat);
            if (p.PromoterId != null)
            {
                pat.Promoter = new EmployeeDTO { Id = p.Promoter.ItemId.Value, Name = p.Promoter.Name };
            }
            if (p.Gender != null)
                pat.GenderDTO = Data.Metadata.Genders.FirstOrDefault(x => x.Id == p.Gender);
            if (p.MemberStatusId != null)
                pat.MemberStatus = Data.Metadata.MemberStatuses.FirstOrDefault(x => x.Id == p.MemberStatusId);
            if (p.PatronStatusId != null)
                pat.PatronStatus = Data.Metadata.PatronStatuses.FirstOrDefault(x => x.Id == p.PatronStatusId);

            // The summary is copied into a fresh PatronSummaryDTO rather than assigned, so the DTO
            // does not share the model's summary object.
            if (p.Summary != null)
            {
                pat.Summary = new PatronSummaryDTO();
                SerializerHelper.Map(p.Summary, pat.Summary);
            }

            // AccountHistory is read from the DTO after Map, so each entry is adjusted in place.
            // Entries whose PartyStatusId is null keep a null PartyStatus.
            if (pat.AccountHistory != null)
            {
                foreach (var ah in pat.AccountHistory)
                {
                    ah.HistoryDateTime = ToVenueOffset(ah.HistoryDateTime, false);
                    if (ah.PartyStatusId.HasValue)
                        ah.PartyStatus = Data.Metadata.PartyStatuses.FirstOrDefault(x => x.Id == ah.PartyStatusId);
                }
            }

            return pat;
        }

        /// <summary>
        /// Returns up to take patrons (100 by default) sorted by Name, with only Id, Name and
        /// PhoneNumber selected. There is no skip, so only the first page is available.
        /// </summary>
        internal List<PatronDTO> GetPatronsList(ref int? count, string filter, int take = 100)
        {
            string query = string.Format("{0}?$select=Id,Name,PhoneNumber{1}&$orderby=Name&$top={2}&$count=true",
                                PatronsUrl,
                                filter != null ? "&$filter=" + EncodeUrl(filter) : string.Empty,
                                take);

            var data = KioskServer.Get(query);

            // Deserializes straight into PatronDTO, so no promoter or metadata lookups are
            // resolved here.
            var results = ((JArray)ToJArray(data)).ToObject<List<PatronDTO>>(jsonSerializer);
            count = (int)data["@odata.count"];
            return results;
        }

        internal object PostPatron(JObject content)
        {
            var result = KioskServer.Post(PatronsUrl, content);

            return result;
        }

        internal object PutPatron(Guid id, JObject content)
        {
            // Uses OData key syntax, e.g. PatronsUrl + "(" + id + ")".
            var query = string.Format(PatronsUrl + "({0})", id);

            var result = KioskServer.Put(query, content);

            return result;
        }

        internal List<PatronAccountHistoryDTO> GetPatronAccountHistory(Guid Id)
        {
            // Asks only for the Id plus the expanded AccountHistory of at most one patron.
            string query = string.Format("{0}?$filter=Id eq {1}&$top=1&$select=Id&$expand=AccountHistory", PatronsUrl, Id);

            var data = KioskServer.Get(query);

            var results = ((JArray)ToJArray(data)).ToObject<List<PatronModel>>(jsonSerializer);
            if (results.Count == 0)
            {
                return new List<PatronAccountHistoryDTO>();
            }

            var p = results[0];
            PatronDTO pat = new PatronDTO();
            SerializerHelper.Map(p, pat);
            if (pat.AccountHistory != null)
            {
                foreach (var ah in pat.AccountHistory)
                {
                    ah.HistoryDateTime = ToVenueOffset(ah.HistoryDateTime, false);
                    if (ah.PartyStatusId.HasValue)
                        ah.PartyStatus = Data.Metadata.PartyStatuses.FirstOrDefault(x => x.Id == ah.PartyStatusId);
                }
            }
            // If Map leaves AccountHistory null, this returns null. The non-null empty list is
            // returned only when no patron matches.
            return pat.AccountHistory;
        }

        /// <summary>
        /// Performs the same DTO filling as GetPatron for a model the caller already holds. The
        /// caller supplies the target dto, which is overwritten field by field.
        /// </summary>
        internal void SetPatronDtoFromModel(PatronDTO dto, PatronModel model)
        {
            SerializerHelper.Map(model, dto);
            if (model.PromoterId != null)
            {
                dto.Promoter = new EmployeeDTO { Id = model.Promoter.ItemId.Value, Name = model.Promoter.Name };
            }
            if (model.Gender != null)
                dto.GenderDTO = Data.Metadata.Genders.FirstOrDefault(x => x.Id == model.Gender);
            if (model.MemberStatusId != null)
                dto.MemberStatus = Data.Metadata.MemberStatuses.FirstOrDefault(x => x.Id == model.MemberStatusId);
            if (model.PatronStatusId != null)
                dto.PatronStatus = Data.Metadata.PatronStatuses.FirstOrDefault(x => x.Id == model.PatronStatusId);

            if (model.Summary != null)
            {
                dto.Summary = new PatronSummaryDTO();
                SerializerHelper.Map(model.Summary, dto.Summary);
            }

            if (dto.AccountHistory != null)
            {
                foreach (var ah in dto.AccountHistory)
                {
                    ah.HistoryDateTime = ToVenueOffset(ah.HistoryDateTime, false);
                    if (ah.PartyStatusId.HasValue)
                        ah.PartyStatus = Data.Metadata.PartyStatuses.FirstOrDefault(x => x.Id == ah.PartyStatusId);
                }
            }
        }
        #endregion

        #region patron notes

        internal object PostPatronNote(Guid patronId, JObject content)
        {
            // PatronNotesUrl is used as a format string, and patronId fills its {0} placeholder.
            var query = string.Format(PatronNotesUrl, patronId);

            var result = KioskServer.Post(query, content);

            return result;
        }

        internal object PutPatronNote(Guid patronId, Guid noteId, JObject content)
        {
            // Appending "({1})" keys the request to one note under that patron, with noteId
            // filling {1}.
            var query = string.Format(PatronNotesUrl + "({1})", patronId, noteId);

            var result = KioskServer.Put(query, content);

            return result;
        }

        internal object DeletePatronNote(Guid patronId, Guid noteId)
        {
            // Builds the same note address as PutPatronNote.
            var query = string.Format(PatronNotesUrl + "({1})", patronId, noteId);

            var result = KioskServer.Delete(query);

            return result;
        }

        #endregion

        internal object GetDropDown(long employeeGroups, bool force = false)
        {
            List<DropDownDTO> dropDown = new List<DropDownDTO>();


            return dropDown;
        }
    }
}
