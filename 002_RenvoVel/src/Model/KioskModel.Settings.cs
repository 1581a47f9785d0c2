/*
 * Builds the requests the kiosk model sends to the server for venue tables, table areas, layouts,
 * metadata, workplans and blob storage, and turns the replies into model lists or DTOs. Each
 * request method forms a URI from a base URL field, adding either an id in parentheses or a query
 * string. It then calls the matching KioskServer verb and either returns the raw reply or runs it
 * through ToJArray and the shared jsonSerializer into a typed list. The Set…Dto methods copy a
 * server model onto an existing DTO with SerializerHelper.Map and then fill links to table areas
 * and venue attributes held in Data, so Data must be loaded before they run.
 */
using System;
using System.Xml.Serialization;
using System.Collections.Generic;
using System.Linq;
using RenvoVel.Server;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using RenvoVel.Model;
using System.Collections.ObjectModel;
using RenvoVel.Helpers;

namespace RenvoVel.Model
{
	#region Kiosk Model
	//This class wraps the Kiosk Model. It also features methods for Model services like GetImageFromStorage, GetMetadata etc.
	//It has JSON deserialization logic for the Kiosk Model upon recieving from server, as well as the requests that send data to server.
	internal partial class KioskModel : IDisposable
	{
		#region Methods

		#region Public methods		

		#region Venue Tables

		/// <summary>
		/// Puts the table.
		/// </summary>
		/// <param name="id">The id.</param>
		/// <param name="content">The content.</param>
		/// <returns>JSON Object.</returns>
		internal object PutTable(Guid id, JObject content)
		{
			// The id goes in parentheses after the base URL, so a Guid g gives TablesUrl + "(g)";
			// the body is sent as given and the reply comes back unparsed.
			string uri = string.Format(TablesUrl + "({0})", id);
			
			object result = KioskServer.Put(uri, content);

			return result;
		}

		/// <summary>
		/// Deletes the table.
		/// </summary>
		/// <param name="id">The id.</param>
		/// <returns>JSON Object.</returns>
		internal object DeleteTable(Guid id)
		{
			// Delete sends no body, only the id in the URI.
			string uri = string.Format(TablesUrl + "({0})", id);

			object result = KioskServer.Delete(uri);

			return result;
		}

		/// <summary>
		/// Gets the available tables.
		/// </summary>
		/// <param name="content">The content.</param>
		/// <returns>JSON Object</returns>
		internal object GetAvailableTables(JObject content)
		{
			// The incoming object is wrapped under a property named content, so the posted body is
			// { "content": { ... } } and not the object itself.
			content = JObject.FromObject(new { content });

			dynamic response = KioskServer.Post(TablesUrl + "/Service.AvialableTables", content);

			// Each element of the reply array is deserialized with the shared jsonSerializer into
			// one AvailableTablesModel.
			JArray array = ToJArray(response);
			var result = array.ToObject<List<AvailableTablesModel>>(jsonSerializer);

			return result;
		}
		#endregion

		#region Unity_LiveTables
		internal void SetLiveTableDtoFromVenueTableDTO(LiveTableDTO liveDto, VenueTableDTO vtDTO)
		{
			// Map runs first, and the lines after it then set ComposedTables, TableArea and
			// Attributes, so those three end up with the values built here.
			SerializerHelper.Map(vtDTO, liveDto);

			// new List copies the Guids, so later edits to one DTO's list do not reach the other;
			// a null ComposedTables makes this constructor throw.
			liveDto.ComposedTables = new List<Guid?>(vtDTO.ComposedTables);

			List<TableAreaDTO> tableAreaDtos = Data.TableAreas;

			// TableArea stays null when no area in Data.TableAreas has the matching id.
			liveDto.TableArea = tableAreaDtos.FirstOrDefault(x => x.Id == vtDTO.TableAreaId);

			// Attributes are the venue attributes whose Tables list contains this table's id; with
			// no match the list is empty.
			liveDto.Attributes = new List<VenueAttributeDTO>(Data.VenueAttributes.Where(x => x.Tables.Contains(vtDTO.Id)));
		}

		internal void SetTableDtoFromTableModel(VenueTableDTO dto, VenueTableModel model)
		{
			SerializerHelper.Map(model, dto);
			
			// This is the same area and attribute lookup as for live tables, keyed on the model's
			// ids.
			dto.TableArea = Data.TableAreas.FirstOrDefault(x => x.Id == model.TableAreaId);
			dto.Attributes = (Data.VenueAttributes.Where(x => x.Tables.Contains(model.Id)).ToList());
		}

		internal CanDeleteTableModel CanDeleteTables(Guid tableId)
		{
			// Posts { tableId } to the CanDeleteTable service and deserializes the reply as one
			// object, without the ToJArray step the list methods use.
			var content = JObject.FromObject(new { tableId });

			dynamic response = KioskServer.Post(TablesUrl + "/Service.CanDeleteTable", content);

			var model = response.ToObject<CanDeleteTableModel>(jsonSerializer);
			return model;
		}
		#endregion

		#region Layout Editor

		internal object GetLayouts()
		{
			string uri = string.Format(LayoutsUrl);
			dynamic response = KioskServer.Get(uri);

			// Each layout in the reply array becomes one LayoutModel.
			JArray array = ToJArray(response);
			var result = array.ToObject<List<LayoutModel>>(jsonSerializer);

			return result;
		}

		#endregion

		#region TableAreaEditor

		internal object GetTableAreas()
		{
			string uri = string.Format(TableAreasUrl);
			dynamic response = KioskServer.Get(uri);

			JArray array = ToJArray(response);
			var result = array.ToObject<List<TableAreaModel>>(jsonSerializer);

			return result;
		}

		internal TableAreaDTO PostTableArea(dynamic obj)
		{
			// The reply is deserialized to a TableAreaModel and mapped onto a fresh TableAreaDTO,
			// so the caller gets a DTO rather than raw JSON.
			var content = new JObject(obj);

			dynamic response = KioskServer.Post(TableAreasUrl, content);

			var result = response.ToObject<TableAreaModel>(jsonSerializer);

			var dto = new TableAreaDTO();
			SetTableAreaDtoFromTableAreaModel(dto, result);

			return dto;
		}

		internal object PutTableArea(Guid id, JObject content)
		{
			string uri = string.Format(TableAreasUrl + "({0})", id);
			
			object result = KioskServer.Put(uri, content);

			return result;
		}

		internal void SetTableAreaDtoFromTableAreaModel(TableAreaDTO dto, TableAreaModel model)
		{
			// Only a member-wise Map; unlike the table mappings, no lookups in Data follow.
			SerializerHelper.Map(model, dto);
		}
		#endregion

		#region Utilities
		internal dynamic GetImageFromStorage(string folder, string filename, int? width = null, int? height = null)
		{
			// For folder logos and file a.png this gives
			// UploadUrl?blobname=logos/a.png&image=true&encode=base64, asking for the image as
			// base64.
			string queryUrl = string.Format("{0}?blobname={1}/{2}&image=true&encode=base64", UploadUrl, folder, filename);
			// Resize parameters are added only when both width and height are given; one alone is
			// ignored.
			if (width != null && height != null)
			{
				queryUrl += string.Format("&width={0}&height={1}", width, height);
			}
			object result = KioskServer.Get(queryUrl);

			return result;
		}

		internal object GetFileFromStorage(string container, string filename)
		{
			string queryUrl = string.Format("{0}?blobname={1}/{2}", UploadUrl, container, filename);

			// No image or encode flags are sent here, and the content comes back through
			// GetByteArray.
			object result = KioskServer.GetByteArray(queryUrl);

			return result;
		}
		#endregion

		#region LayoutEditor

		internal object GetLayoutImage()
		{
			// The blob is the venue Guid plus .png inside the layoutimages container.
			string query = string.Format("{0}?blobname={1}/{2}.png&image=true&encode=base64", UploadUrl, "layoutimages", Data.VenueGuid);
			

			//special venue layout image
			if (Data.VenueGuid != null && Data.VenueGuid == Guid.Parse("6600b350-3d83-4b94-b704-f1c7d041b878"))
				query = query.Replace(".png&", ".jpg&");

			dynamic result = KioskServer.Get(query);

			// The reply is stored in Image as returned, with no decoding.
			return new LayoutImageDTO() { Image = result };
		}

		internal void PostFileToStorage(string container, string fileName, byte[] content)
		{
			// The container is folded into the file name as container/fileName before posting to
			// UploadUrl.
			fileName = string.Format("{0}/{1}", container, fileName);
			KioskServer.PostFile(UploadUrl, fileName, content);
		}
		#endregion

		#region Metadata

		internal dynamic GetPatronImage(string filename, ImageSize? size = null)
		{
			string queryUrl = string.Format("{0}?blobname={1}/{2}&image=true&encode=base64", UploadUrl, "patronsimages", filename);
			if (size != null)
			{
				// Width and height are read from the enum value's name. For a name such as
				// Size64x64, removing Size and taking the part before x gives width 64, and the
				// part after the last x gives height 64.
				string sizeWidth = size.ToString().Replace("Size", "").Split('x').First();
				string sizeHeight = size.ToString().Split('x').Last();
				queryUrl += string.Format("&width={0}&height={1}", sizeWidth, sizeHeight);
			}

			object result = KioskServer.Get(queryUrl);

			return result;
		}

		internal object GetMetadata(string metadataIds = null)
		{
			// With no ids passed, the ids held in Data.Metadata are used; the string is appended
			// straight to metadataUrl with no separator.
			if (metadataIds == null)
				metadataIds = Data.Metadata.MetadataIds;

			string uri = string.Format("{0}{1}", metadataUrl, metadataIds);
			
			dynamic response = KioskServer.Get(uri);

			JArray array = ToJArray(response);
			var result = array.ToObject<List<MetadataModel>>(jsonSerializer);

			return result;
		}

		internal dynamic PostMetadata(string id, JObject content)
		{
			string uri = string.Format("{0}{1}", metadataUrl, id);

			object response = KioskServer.Post(uri, content);

			return response;
		}

		internal object PutMetadata(string id, JObject content)
		{
			// The item id comes from the body's ItemId and the metadata id goes in the query
			// string, giving e.g. VenueMetadata(5)?metadata=abc.
			string uri = string.Format("VenueMetadata({0})?metadata={1}", content["ItemId"], id);

			object response = KioskServer.Put(uri, content);

			return response;
		}

		internal object DeleteMetadata(string id, JObject content)
		{
			// Same URL shape as PutMetadata; content is used only for its ItemId (MetadataItemId in
			// the section-3 shape NotificationDTO.ToServerModel builds) and is not sent.
			string uri = string.Format("VenueMetadata({0})?metadata={1}", content["ItemId"] ?? content["MetadataItemId"], id);

			// Delete carries no body; the content serves only to build the URI.
			object response = KioskServer.Delete(uri);

			return response;
		}

		/// <summary>
		/// Groups flat metadata rows into one MetadataDTO per MetadataId, each with a new random Id
		/// and a name from the Dict_Metadata_Section_&lt;id&gt; resource. Items are ordered by
		/// ItemOrder, then by ItemId. Sections are ordered by id length, then by id, so ids 2, 10
		/// and 3 sort as 2, 3, 10 instead of the plain string order 10, 2, 3.
		/// </summary>
		List<MetadataDTO> SetMetaDtoFromMetaModel(List<MetadataModel> model)
		{
			var result = new List<MetadataDTO>(model
			.GroupBy(x => x.MetadataId)
			.Select(x => new MetadataDTO
			{
				Id = Guid.NewGuid(),
				MetadataId = x.Key,
				MetadataName = ResourcesHelper.Get(string.Format("Dict_Metadata_Section_{0}", x.Key)),
				MetadataItems = new ObservableCollection<MetadataItemDTO>(
					x.Select(m => new MetadataItemDTO
					{
						ItemId = m.ItemId,
						ItemName = m.ItemName,
						ItemValue = m.ItemValue,
						ItemOrder = m.ItemOrder,
						IsSystem = m.IsSystem
					})
					.OrderBy(m => m.ItemOrder)
					.ThenBy(m => m.ItemId))
			})
			.OrderBy(m => m.MetadataId.Length)
			.ThenBy(m => m.MetadataId));
			return result;
		}
		#endregion

		#region Workplans

		internal object GetWorkplans()
		{
			string uri = string.Format(WorkplansUrl);
			
			dynamic response = KioskServer.Get(uri);

			JArray array = ToJArray(response);
			// Each workplan in the reply array becomes one WorkplanModel.
			var result = array.ToObject<List<WorkplanModel>>(jsonSerializer);

			return result;
		}

		internal object PostWorkplans(JObject content)
		{
			// The body is posted as given and the reply returned unparsed.
			object response = KioskServer.Post(WorkplansUrl, content);
			
			return response;
		}

		internal object PutWorkplan(Guid id, JObject content)
		{
			string uri = string.Format(WorkplansUrl + "({0})", id);
			
			object result = KioskServer.Put(uri, content);

			return result;
		}

		internal void SetWorkplanDtoFromWorkplanModel(WorkplanDTO dto, WorkplanModel model)
		{
			SerializerHelper.Map(model, dto);

			// Each shift is pointed back at its parent DTO; WorkplanShifts must be non-null after
			// Map or this loop throws.
			foreach (var shift in dto.WorkplanShifts)
			{
				shift.Workplan = dto;
			}
		}

		internal object CanChangeWorkplans(object workplans)
		{
			// The updates are wrapped under WorkplansUpdates and posted to the CanChange service;
			// the reply is returned raw.
			var content = JObject.FromObject(new { WorkplansUpdates = workplans });
			
			object response = KioskServer.Post(string.Format("{0}/Service.CanChange", WorkplansUrl), content);
			
			return response;
		}

		#endregion

		#endregion
		#endregion
	}
	#endregion	
}
