// Stand-in for the kiosk's back-end server: the ASP.NET SignalR 2.x endpoint <venue>/signalr with
// the hub "SyncHub" (Server/KioskServer.ConnectSignalR), over long polling only: negotiate, connect,
// reconnect, poll, start, send, ping and abort. A connection belongs to the venue of its address;
// RegisterSync (and the other Register calls) join it to that venue's groups. After every write to
// a venue's data the connections registered for Sync get
//   {"C":"<message id>","M":[{"H":"SyncHub","M":"Sync","A":[{"VenueId":"<venue guid>","DataType":"<set>","Ids":["<id>"]}]}]}
// and after a write to its system notifications (ToDoLists) those registered for Notification get
// the same with "M":"Notification".
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using Newtonsoft.Json.Linq;

namespace RenvoVelGateway
{
    public partial class Gateway
    {
        const string HubName = "SyncHub";
        const int ConnectionTimeout = 110, DisconnectTimeout = 30, KeepAliveTimeout = 20;

        sealed class HubClient
        {
            public string ConnectionId, Token;
            public Guid VenueId;
            public readonly HashSet<string> Groups = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            public readonly List<JObject> Pending = new List<JObject>();
            public long MessageId;
            public int Polls;
            public bool Aborted;
            public DateTime LastSeen = DateTime.UtcNow;
        }

        readonly object hubLock = new object();
        readonly Dictionary<string, HubClient> hubClients = new Dictionary<string, HubClient>();

        [Area]
        void SignalRArea()
        {
            foreach (var method in new[] { "GET", "POST" })
            {
                Map(method, "signalr/negotiate", Scope.Venue, Negotiate);
                Map(method, "signalr/connect", Scope.Venue, c => Receive(c, true), locked: false);
                Map(method, "signalr/(reconnect|poll)", Scope.Venue, c => Receive(c, false), locked: false);
                Map(method, "signalr/start", Scope.Venue, c =>
                {
                    HubClientOf(c);
                    return new JObject(new JProperty("Response", "started"));
                });
                Map(method, "signalr/ping", Scope.Venue, c => new JObject(new JProperty("Response", "pong")));
                Map(method, "signalr/abort", Scope.Venue, c =>
                {
                    lock (hubLock)
                    {
                        var client = HubClientOf(c);
                        client.Aborted = true;
                        hubClients.Remove(client.Token);
                        Monitor.PulseAll(hubLock);
                    }
                    return null;
                });
                Map(method, "signalr/send", Scope.Venue, HubSend);
            }

            // Every write to a venue's own data tells its Sync listeners which rows changed; a
            // system notification (ToDoLists) tells its Notification listeners.
            AfterWrite("*", change =>
            {
                var news = new JObject(
                    new JProperty("VenueId", change.Venue.VenueId.ToString()),
                    new JProperty("DataType", change.Set),
                    new JProperty("Ids", new JArray(Id(change.After ?? change.Before))));
                if (change.Set == "ToDoLists")
                {
                    Push(change.Venue.VenueId, "RegisterNotification", "Notification", news);
                }
                else if (EntitySets.Contains(change.Set) || change.Set == MetadataSet)
                {
                    Push(change.Venue.VenueId, "RegisterSync", "Sync", news);
                }
            });
        }

        object Negotiate(Call c)
        {
            var client = new HubClient { ConnectionId = Guid.NewGuid().ToString(), Token = NewToken(), VenueId = c.Venue.VenueId };
            lock (hubLock)
            {
                hubClients[client.Token] = client;
            }
            return new JObject(
                new JProperty("Url", new Uri(c.BaseUrl).AbsolutePath + "v/" + client.VenueId + "/signalr"),
                new JProperty("ConnectionToken", client.Token),
                new JProperty("ConnectionId", client.ConnectionId),
                new JProperty("KeepAliveTimeout", (double)KeepAliveTimeout),
                new JProperty("DisconnectTimeout", (double)DisconnectTimeout),
                new JProperty("ConnectionTimeout", (double)ConnectionTimeout),
                new JProperty("TryWebSockets", false),
                new JProperty("ProtocolVersion", c.Q("clientProtocol") ?? "1.5"),
                new JProperty("TransportConnectTimeout", 5.0),
                new JProperty("LongPollDelay", 0.0));
        }

        /// <summary>The connection named by ?connectionToken=, for long polling only.</summary>
        HubClient HubClientOf(Call c)
        {
            // Any transport other than longPolling is refused with this error, including
            // webSockets and serverSentEvents, which ASP.NET SignalR 2.x serves; for the same
            // reason the negotiate reply always has TryWebSockets false.
            if (c.Q("transport") != "longPolling")
            {
                throw Error(400, "Protocol error: Unknown transport.");
            }
            lock (hubLock)
            {
                return hubClients.TryGetValue(c.Q("connectionToken") ?? "", out var client) && client.VenueId == c.Venue.VenueId
                    ? client : throw Error(400, "The connection token is not valid.");
            }
        }

        /// <summary>connect answers at once (S:1 = initialized); poll waits for messages up to ConnectionTimeout.</summary>
        object Receive(Call c, bool connect)
        {
            lock (hubLock)
            {
                var client = HubClientOf(c);
                var until = DateTime.UtcNow.AddSeconds(connect ? 0 : ConnectionTimeout);
                client.Polls++;
                try
                {
                    // Waits in slices of a second so that a stopped gateway lets its polls go.
                    while (!connect && !client.Aborted && client.Pending.Count == 0 && DateTime.UtcNow < until && listener != null)
                    {
                        Monitor.Wait(hubLock, TimeSpan.FromTicks(Math.Min((until - DateTime.UtcNow).Ticks, TimeSpan.TicksPerSecond)));
                    }
                }
                finally
                {
                    client.Polls--;
                    client.LastSeen = DateTime.UtcNow;
                }
                var reply = new JObject();
                if (client.Pending.Count > 0)
                {
                    client.MessageId++;
                }
                // C is a plain counter that rises once for each reply carrying messages, not the
                // cursor of message-bus positions that SignalR builds; the client only sends it
                // back as an opaque value.
                reply["C"] = client.MessageId.ToString();
                if (connect)
                {
                    reply["S"] = 1;
                }
                // The messageId the client sends with each poll is not read: queued messages go
                // out once and are then cleared. SignalR instead resumes from the client's cursor,
                // so a reply lost in transit is not sent again here.
                reply["M"] = new JArray(client.Pending);
                client.Pending.Clear();
                return reply;
            }
        }

        /// <summary>send: data={"H":"SyncHub","M":"RegisterSync","A":[],"I":"n"} -> {"I":"n"}.</summary>
        object HubSend(Call c)
        {
            var client = HubClientOf(c);
            string form = Encoding.UTF8.GetString(c.RawBody);
            string data = form.Split('&').Where(p => p.StartsWith("data=")).Select(p => Decode(p.Substring(5))).FirstOrDefault()
                ?? throw Error(400, "The send request has no data.");
            var invocation = Parse(data) as JObject ?? throw Error(400, "The hub invocation is not a JSON object.");
            string method = (string)invocation["M"];
            var reply = new JObject(new JProperty("I", (string)invocation["I"]));
            if (!HubName.Equals((string)invocation["H"], StringComparison.OrdinalIgnoreCase))
            {
                reply["E"] = "'" + invocation["H"] + "' Hub could not be resolved.";
            }
            else if (new[] { "RegisterSync", "RegisterNotification", "RegisterIpPhone", "RegisterOpenTables" }.Contains(method))
            {
                lock (hubLock)
                {
                    client.Groups.Add(method);
                }
            }
            else
            {
                reply["E"] = "'" + method + "' method could not be resolved.";
            }
            return reply;
        }

        /// <summary>Queues a client call for the venue's connections in a group; connections gone quiet are dropped.</summary>
        void Push(Guid venueId, string group, string method, JObject argument)
        {
            lock (hubLock)
            {
                var stale = DateTime.UtcNow.AddSeconds(-DisconnectTimeout);
                foreach (var gone in hubClients.Where(p => p.Value.Polls == 0 && p.Value.LastSeen < stale).Select(p => p.Key).ToList())
                {
                    hubClients.Remove(gone);
                }
                foreach (var client in hubClients.Values.Where(x => x.VenueId == venueId && x.Groups.Contains(group)))
                {
                    client.Pending.Add(new JObject(new JProperty("H", HubName), new JProperty("M", method), new JProperty("A", new JArray(argument.DeepClone()))));
                }
                Monitor.PulseAll(hubLock);
            }
        }
    }
}
