using System;
using System.Threading;
using Newtonsoft.Json.Linq;
using Xunit;
using Xunit.Abstractions;
namespace RenvoVel.Tests
{
    public class ZzScratchSync2 : IClassFixture<GatewayFixture>
    {
        readonly GatewayFixture fixture; readonly ITestOutputHelper o;
        public ZzScratchSync2(GatewayFixture f, ITestOutputHelper o) { fixture = f; this.o = o; }
        [Fact]
        public void Scratch()
        {
            var model = fixture.NewVenue("S");
            for (int i = 0; i < 100 && (string)((dynamic)model.Data.Globals.HubStatus).Status != "Connected"; i++) Thread.Sleep(100);
            Thread.Sleep(1000);
            var conn = (Microsoft.AspNet.SignalR.Client.HubConnection)typeof(RenvoVel.Server.KioskServer).GetField("hubConnection", System.Reflection.BindingFlags.NonPublic|System.Reflection.BindingFlags.Static).GetValue(null);
            string got = null;
            conn.Received += s => got = s;
            o.WriteLine("transport " + conn.Transport.Name);
            model.PostPatron(JObject.FromObject(new { Name = "X" }));
            for (int i = 0; i < 50 && got == null; i++) Thread.Sleep(100);
            o.WriteLine("received " + got + " venue " + model.Data.VenueGuid);
        }
    }
}
