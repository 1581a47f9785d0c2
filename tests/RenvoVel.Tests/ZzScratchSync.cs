using System;
using Newtonsoft.Json.Linq;
using RenvoVel.Model;
using Xunit;
using Xunit.Abstractions;
namespace RenvoVel.Tests
{
    public class ZzScratchSync : IClassFixture<GatewayFixture>
    {
        readonly GatewayFixture fixture; readonly ITestOutputHelper o;
        public ZzScratchSync(GatewayFixture f, ITestOutputHelper o) { fixture = f; this.o = o; }
        [Fact]
        public void Scratch()
        {
            using (var model = fixture.NewVenue("S"))
            {
                model.InitSwitchVenue();
                model.SyncSwitchVenue();
                model.PostParty(JObject.FromObject(new { Size = 3, ExpectedDateTime = model.Now().AddHours(3) }));
                model.SyncLiveData();
                o.WriteLine("parties " + model.Data.LiveParties.Count);
                model.Data.LiveParties.Add(new PartyDTO { Id = Guid.NewGuid(), IsLocalParty = true });
                try { model.SyncLiveData(); o.WriteLine("ok"); } catch (Exception e) { o.WriteLine(e.ToString()); }
            }
        }
    }
}
