using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Newtonsoft.Json.Linq;
using RenvoVel.Helpers.Controls;
using RenvoVel.Model;
using RenvoVel.Server;
using Xunit;

namespace RenvoVel.Tests
{
    // J10 dialogs (issue 13): what the send message, system notifications and network status
    // dialogs' callers and commands send, through KioskModel against the in-process gateway.
    public class DialogsTests : IClassFixture<GatewayFixture>
    {
        readonly GatewayFixture fixture;

        public DialogsTests(GatewayFixture fixture)
        {
            this.fixture = fixture;
        }

        [Fact]
        public void J10_SendMessage_ToTwoParties_IsRecordedForBoth()
        {
            var model = fixture.NewVenue("Messages");
            var parties = new List<Guid>();
            foreach (var guest in new[] { new { Name = "Dana", Phone = "0501230001" }, new { Name = "Ron", Phone = "0501230002" } })
            {
                dynamic patron = model.PostPatron(JObject.FromObject(new { guest.Name, PhoneNumber = guest.Phone }));
                dynamic party = model.PostParty(JObject.FromObject(new { Title = guest.Name, Size = 2, ContactPatronId = (Guid)patron.Id, InviteTypeId = 1 }));
                parties.Add((Guid)party.Id);
            }

            // The send message dialog's free text result, as its caller hands it on.
            dynamic sent = model.PostNotificationSend(parties, DateTimeOffset.Now, null, "See you tonight");

            // The order of the notification records is not asserted, so party ids and phones are
            // compared after sorting.
            Assert.Equal(2, (int)sent.Count);
            var records = ((JArray)sent.Notifications).ToList();
            Assert.Equal(parties.OrderBy(x => x), records.Select(r => (Guid)r["PartyId"]).OrderBy(x => x));
            Assert.Equal(new[] { "0501230001", "0501230002" }, records.Select(r => (string)r["PhoneNumber"]).OrderBy(x => x));
            Assert.All(records, r => Assert.Equal("See you tonight", (string)r["Text"]));
        }

        [Fact]
        public void J10_SystemNotification_CheckedByLiveEmployee_ComesBackCheckedOnSync()
        {
            var model = fixture.OpenVenue("ToDo");
            // Employees are synced first so that GetEmployees(64) finds the employee; Single fails
            // unless there is exactly one.
            model.SyncAndSaveData<EmployeeDTO>(true);
            dynamic todo = KioskServer.Post("ToDoLists", JObject.FromObject(new { Subject = "Call back", Body = "Table 4 asked for the manager" }));
            // The to-do is posted straight to the server, so it only becomes a system notification
            // after this sync.
            model.SyncAndSaveData<SystemNotificationDTO>();
            var notification = model.Data.SystemNotifications.Single(x => x.Id == (Guid)todo.Id);
            Assert.False(notification.IsChecked);

            // The employee the employee login dialog logged in checks the item
            // (SystemNotificationsViewModel.HandleNotificationCommand).
            model.Data.LiveLoggedEmployee = model.GetEmployees(64).Single();
            model.PutSystemNotification(notification.Id, JObject.FromObject(new { CheckedById = model.Data.LiveLoggedEmployee.Id }));
            // The check is sent to the server, and this sync brings back the checked state,
            // checker's name and time that the assertions read.
            model.SyncAndSaveData<SystemNotificationDTO>();

            notification = model.Data.SystemNotifications.Single(x => x.Id == (Guid)todo.Id);
            Assert.True(notification.IsChecked);
            Assert.Equal(model.Data.LiveLoggedEmployee.Id, notification.CheckedById);
            Assert.Equal(model.Data.LiveLoggedEmployee.Name, notification.CheckedByName);
            Assert.NotNull(notification.CheckedDateTime);
        }

        [Fact]
        public void J10_SystemNotification_CheckFailsOffline_StaysToggleable()
        {
            var model = fixture.OpenVenue("ToDoOffline");
            model.SyncAndSaveData<EmployeeDTO>(true);
            dynamic todo = KioskServer.Post("ToDoLists", JObject.FromObject(new { Subject = "Call back", Body = "Table 9" }));
            model.SyncAndSaveData<SystemNotificationDTO>();
            var notification = model.Data.SystemNotifications.Single(x => x.Id == (Guid)todo.Id);
            model.Data.LiveLoggedEmployee = model.GetEmployees(64).Single();
            var vm = new SystemNotificationsViewModel(model, null);

            var gateway = KioskServer.Client.BaseAddress.ToString();
            // Nothing listens on port 1, so the check request fails; finally puts the gateway back
            // so later tests sharing the fixture still reach it.
            KioskServer.RedirectServer("http://127.0.0.1:1/");
            try
            {
                vm.HandleNotificationCommand.Execute(notification);
                // The command runs in the background; SpinUntil returns false after 10 seconds,
                // which fails the test instead of hanging.
                Assert.True(SpinWait.SpinUntil(() => !notification.IsHandled, 10000));
            }
            finally
            {
                KioskServer.RedirectServer(gateway);
            }
            Assert.False(notification.IsChecked);

            // The gateway is back, so the same item must be checkable again after the failed
            // attempt.
            vm.HandleNotificationCommand.Execute(notification);
            Assert.True(SpinWait.SpinUntil(() => !notification.IsHandled, 10000));
            Assert.Equal(model.Data.LiveLoggedEmployee.Id, notification.CheckedById);
        }

        [Fact]
        public void J10_EmployeeLogin_PinWithLeadingZero_IsExpectedAsFourDigits()
        {
            var model = fixture.OpenVenue("Pin");
            model.SyncAndSaveData<EmployeeDTO>(true);
            var owner = model.GetEmployees(64).Single();
            // The PIN 0123 as the server stores it, a number.
            model.PutEmployee(owner.Id, JObject.FromObject(new { PinCode = 123 }));
            model.SyncAndSaveData<EmployeeDTO>(true);

            // The employee login dialog's list, as its view model builds it; the keypad gives the
            // four digits typed.
            var login = model.GetEmployees(64).Select(x => new EmployeeLoginViewModel.EmployeeLoginDTO(x)).Single();
            Assert.Equal("0123", login.Code);
        }

        [Fact]
        public void J10_KeepAlive_IsRecordedOncePerDevice()
        {
            var model = fixture.NewVenue("KeepAlive");
            dynamic first = model.PostKeepAlive();
            dynamic second = model.PostKeepAlive();

            Assert.Equal((string)model.Data.Globals.DeviceId, (string)second.DeviceId);
            Assert.Equal(model.Data.System.PhoneNumber, (string)second.LiveSalesman);
            Assert.Equal("1.0.0", (string)second.AppVersion);
            // The second keep-alive returns the same record id, so the device's record is updated
            // rather than a new one added.
            Assert.Equal((string)first.Id, (string)second.Id);
            Assert.NotNull(model.Data.Globals.LastKeepAlive);
        }
    }
}
