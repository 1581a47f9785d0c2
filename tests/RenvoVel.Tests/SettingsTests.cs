using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Newtonsoft.Json.Linq;
using RenvoVel.Helpers;
using RenvoVel.Model;
using RenvoVel.ViewModel;
using Xunit;

namespace RenvoVel.Tests
{
    // J4 settings: venue metadata, SMS approval templates, tables and workplans, through
    // KioskModel the way the settings view models and their sliders call it, against the
    // in-process gateway.
    public class SettingsTests : IClassFixture<GatewayFixture>
    {
        readonly GatewayFixture fixture;

        public SettingsTests(GatewayFixture fixture)
        {
            this.fixture = fixture;
        }

        [Fact]
        public void J4a_MetadataItemPostedChangedDeleted_ShowsInGetMetadata()
        {
            var model = fixture.OpenVenue("Metadata");

            // SliderAddMetaViewModel adds a user item (ItemId -1); SettingsVenueViewModel.SaveMetadata
            // posts it, keeps the id the server gave, and later puts the edited item.
            var item = new MetadataItemDTO { IsSystem = false, ItemId = -1, ItemName = "Birthday", ItemOrder = 1, ItemValue = "B" };
            dynamic posted = model.PostMetadata(MetadataSections.OccasionTypes, item.ToJObject());
            item.ItemId = (long?)posted.ItemId;
            Assert.True(item.ItemId > 0);
            item.ItemName = "Birthday party";
            model.PutMetadata(MetadataSections.OccasionTypes, item.ToJObject());

            var read = ((List<MetadataModel>)model.GetMetadata(MetadataSections.OccasionTypes)).Single();
            Assert.Equal(item.ItemId, read.ItemId);
            Assert.Equal("Birthday party", read.ItemName);
            Assert.Equal("B", read.ItemValue);

            model.DeleteMetadata(MetadataSections.OccasionTypes, item.ToJObject());
            Assert.Empty((List<MetadataModel>)model.GetMetadata(MetadataSections.OccasionTypes));
        }

        [Fact]
        public void J4a_AddMetaSlider_OrderNotANumber_AddsNothing()
        {
            var model = fixture.OpenVenue("AddMeta");
            // SettingsVenueViewModel hands the slider its copies of the sections.
            var sections = new ObservableCollection<MetadataDTO>(model.Data.Metadata.MetadataList.Select(x => x.DeepCopy()));
            var section = sections.First();
            var count = section.MetadataItems.Count;
            var slider = new SliderAddMetaViewModel(model) { Metadata = sections };
            slider.SelectedMetadata = section;
            slider.ItemName = "Patio";
            slider.ItemOrder = "first";

            slider.AddNewMetaCommand.Execute(null);

            Assert.Equal(count, section.MetadataItems.Count);
            Assert.Equal(model.Data.Metadata.MetadataList.Count, sections.Count);
        }

        [Fact]
        public void J4b_SmsTemplateSavedInSection3_EditedAndDeleted()
        {
            var model = fixture.OpenVenue("Sms");

            // SettingsSmsApprovalViewModel: NewNotificationCommand, the template typed, then
            // SaveNotificationsCommand and RetrieveNotificationsCommand("server").
            var notification = new NotificationDTO
            {
                IsNew = true,
                MetadataItemId = 1,
                MetadataItemOrder = 1,
                TypeId = 5,
                IsSms = true,
                Template = "Welcome to %VENUENAME% at %TIME%",
                ActionSend = new NotificationActionDTO(1, null),
                ActionReplyApprove = new NotificationActionDTO(2, null),
                ActionReplyDecline = new NotificationActionDTO(3, null),
                ActionReplyContact = new NotificationActionDTO(4, null),
                ActionReplyInvalid = new NotificationActionDTO(5, null)
            };
            dynamic item = model.PostMetadata(MetadataSections.NotificationTemplates, notification.ToServerModel());
            Assert.Equal(1L, (long)item.ItemId);
            model.SyncAndSaveData<MetadataDTO>(true);

            var value = JObject.Parse(model.GetMetadataValue(MetadataSections.NotificationTemplates, 1));
            Assert.Equal("Welcome to %VENUENAME% at %TIME%", (string)value["NotificationTemplate"]);
            Assert.Equal("Welcome to %VENUENAME% at %TIME%", model.Data.Metadata.Notifications.Single().Template);
            Assert.True(model.Data.Metadata.Notifications.Single().IsSms);

            // The page edits a copy (OnAdded's DeepCopy): a flag alone makes it a change; the save
            // sends it with the message group, which the live page's send message filters by.
            var edited = model.Data.Metadata.Notifications.Single().DeepCopy();
            edited.ActionReplyApprove.Flag = 3;
            Assert.Single(new[] { edited }.Except(model.Data.Metadata.Notifications, EqualityHelper.NotificationsEqualityComparer.Instance));
            edited.MessageGroup = NotificationTypes.ArrivedList;
            model.PostMetadata(MetadataSections.NotificationTemplates, edited.ToServerModel());
            model.SyncAndSaveData<MetadataDTO>(true);
            Assert.Equal(3L, model.Data.Metadata.Notifications.Single().ActionReplyApprove.Flag);
            Assert.Equal(NotificationTypes.ArrivedList, model.Data.Metadata.Notifications.Single().MessageGroup);

            // DeleteNotificationCommand flags it; the next save deletes it in its section-3 shape.
            model.DeleteMetadata(MetadataSections.NotificationTemplates, model.Data.Metadata.Notifications.Single().ToServerModel());
            model.SyncAndSaveData<MetadataDTO>(true);
            Assert.Null(model.GetMetadataValue(MetadataSections.NotificationTemplates, 1));
        }

        [Fact]
        public void J4c_TablePostedMovedDeleted_TableOfFuturePartyIsKept()
        {
            var model = fixture.OpenVenue("Tables");

            // SliderAddAreaViewModel posts the area; SettingsTablesViewModel.AddTableCommand puts a
            // new table in it and SaveTablesCommand posts it; LoadTables reloads.
            var area = model.PostTableArea(JObject.FromObject(new { Name = "Hall", HeadPositionX = 0, HeadPositionY = 0, Width = 700, Height = 700 }));
            model.Data.TableAreas.Add(area);
            model.InitTableAreas(FileAction.SaveToFile);
            var table = new VenueTableDTO { TableArea = area, Top = 0, Left = 0, Width = 50, Height = 50, Name = "T1", MinimumSeats = 2, MaximumSeats = 4 };
            table.Extended.IsNew = true;
            Assert.True(table.IsValid());
            model.PostTable(table.ToServerModel());
            var kept = new VenueTableDTO { TableArea = area, Top = 100, Left = 0, Width = 50, Height = 50, Name = "T2", MinimumSeats = 2, MaximumSeats = 6 };
            model.PostTable(kept.ToServerModel());
            model.InitTableAreas(FileAction.LoadFromServer);
            model.InitTables(FileAction.LoadFromServer);
            var stored = model.Data.Tables.Single(x => x.Name == "T1");
            Assert.Equal("Hall", stored.TableArea.Name);
            Assert.Equal(4, stored.MaximumSeats);

            // A drag on the canvas moves the copy; the save puts only what changed, and a table
            // joined to one more table counts as changed.
            stored.Attributes = new List<VenueAttributeDTO> { new VenueAttributeDTO { Id = Guid.NewGuid(), Name = "Window" } };
            var joined = (VenueTableDTO)stored.Clone();
            joined.ComposedTables.Add(Guid.NewGuid());
            Assert.Equal(new[] { joined }, new[] { joined }.Except(model.Data.Tables, EqualityHelper.TablesEqualityComparer.Instance));
            var moved = (VenueTableDTO)stored.Clone();
            moved.Top = 40;
            moved.Left = 30;
            Assert.Equal(new[] { moved }, new[] { moved }.Except(model.Data.Tables, EqualityHelper.TablesEqualityComparer.Instance));
            model.PutTable(moved.Id, moved.ToServerModel(stored));
            model.InitTables(FileAction.LoadFromServer);
            stored = model.Data.Tables.Single(x => x.Name == "T1");
            Assert.Equal(40, stored.Top);
            Assert.Equal(30, stored.Left);

            // T2 is booked for a party tomorrow.
            var keptId = model.Data.Tables.Single(x => x.Name == "T2").Id;
            var party = new PartyDTO { Title = "Dana", Size = 4, ExpectedDateTime = DateTimeOffset.Now.AddDays(1), ExpectedDurationDateTime = DateTimeOffset.Now.AddDays(1).AddHours(2) };
            party.Tables.Add(new PartyTableDTO { TableId = keptId });
            model.PostParty(party.ToServerModel(new PartyDTO()));

            // Both removed from the list: the save asks first and deletes only the free one.
            Assert.True(model.CanDeleteTables(stored.Id).CanDelete);
            model.DeleteTable(stored.Id);
            Assert.False(model.CanDeleteTables(keptId).CanDelete);
            model.InitTables(FileAction.LoadFromServer);
            Assert.Equal(new[] { "T2" }, model.Data.Tables.Select(x => x.Name));

            // LoadLayoutImageCommand uploads the picked image under the name GetLayoutImage reads.
            var png = new byte[] { 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A, 0x00, 0xFF };
            model.PostFileToStorage(StorageContainers.Layout, model.Data.VenueGuid + ".png", png);
            model.SyncAndSaveData<LayoutImageDTO>(true);
            Assert.Equal(png, Convert.FromBase64String(model.Data.LayoutImage.Image));
        }

        [Fact]
        public void J4d_WorkplanChanged()
        {
            var model = fixture.OpenVenue("Workplans");

            // The venue's own Monday plan, as the gateway gives every new venue.
            var stored = model.Data.Workplans.Single(x => x.DaysOfWeek == 2);

            // SettingsWorkplansViewModel edits a copy; the shift slider sets the shift's start hour
            // from HoursList; the save asks CanChange, then puts the changed fields.
            var edited = stored.DeepCopy();
            edited.Title = "Late dinner";
            edited.WorkplanShifts[0].StartTime = (string)model.HoursList.Single(x => (int)x["Id"] == 76)["Hour"];
            var updates = new[] { edited }.Except(model.Data.Workplans, EqualityHelper.WorkplansEqualityComparer.Instance)
                .Select(w => new { id = w.Id, content = w.ToServerModel(stored) }).ToList();
            dynamic canChange = model.CanChangeWorkplans(updates);
            Assert.True((bool)canChange.CanChange);
            model.PutWorkplan(updates[0].id, updates[0].content);

            model.SyncAndSaveData<WorkplanDTO>(true);
            var read = model.Data.Workplans.Single(x => x.Id == stored.Id);
            Assert.Equal("Late dinner", read.Title);
            Assert.Equal("19:00", read.WorkplanShifts.Single().StartTime);
            Assert.Equal("Evening", read.WorkplanShifts.Single().Name);
            Assert.Equal(2, read.DaysOfWeek);
        }

        [Fact]
        public void J4e_ShiftSliderStartHourChanged_EndHourStaysSelected()
        {
            var model = fixture.OpenVenue("ShiftSlider");
            var shift = model.Data.Workplans.Single(x => x.DaysOfWeek == 2).WorkplanShifts[0];

            // SettingsWorkplansViewModel.EditShiftCommand opens the slider on the shift; a new start
            // hour rebuilds the end list, whose combo box binds its selection by item.
            var slider = new RenvoVel.ViewModel.SliderShiftViewModel(model);
            slider.Init(shift);
            slider.SelectedStartHour = (JObject)slider.StartHours.Single(x => (int)x["Id"] == 76);

            Assert.Same(slider.EndHours.Single(x => (string)x["Hour"] == shift.EndTime), slider.SelectedEndHour);
        }
    }
}
