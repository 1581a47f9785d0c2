/*
 * Wraps one shared HttpClient and one SignalR hub connection for the kiosk's calls to its server.
 * The account methods and RedirectServer rebuild the client whenever its base address differs from
 * the wanted one, and Login puts the bearer Token on whichever client is current. The generic Get,
 * Post, Put and Delete helpers reuse that client and pass each reply through Response, which gives
 * parsed JSON on success and a Status/Message/InnerMessage object on failure. Most calls block on
 * their tasks with .Result. ConnectSignalR opens a hub on the client's base address with the
 * stored Token, relays hub events through App.Messenger, mirrors the connection state into
 * HubStatus and reconnects after a close.
 */
using System;
using System.Configuration;
using System.Net;
using System.Net.Http;
using System.Net.Http.Formatting;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using RenvoVel;
using MvvmFoundation.Wpf;
using Microsoft.AspNet.SignalR.Client.Hubs;
using Microsoft.AspNet.SignalR.Client;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Microsoft.AspNet.SignalR.Client.Http;
using System.Threading;

namespace RenvoVel.Server
{
    static class KioskServer
    {
        /// <summary>
        /// The account server and the venue gateway, read from App.config appSettings; a run or a
        /// test may set them to another server.
        /// </summary>
        internal static string SERVERURL { get; set; } = ConfigurationManager.AppSettings["ServerUrl"] ?? "https://gateway.example/";
        internal static string VenueGatewayUrl { get; set; } = ConfigurationManager.AppSettings["VenueGatewayUrl"] ?? "https://venue-gateway.example/";

        /// <summary>
        /// Shared by every method here and replaced, not changed, when the base address must
        /// change. A replacement made by an account method carries only the Accept header, so it
        /// drops any Authorization header that Login set.
        /// </summary>
        internal static HttpClient Client = new HttpClient();
        /// <summary>
        /// Null until a Login succeeds, and reset to null by a failed one. RedirectServer and
        /// ConnectSignalR copy it when they run, so a later Login does not update a client or hub
        /// built earlier.
        /// </summary>
        internal static string Token = null;


        static IHubProxy hubProxy;
        static HubConnection hubConnection;

        /// <summary>
        /// Starts as Status "Init" and is overwritten by the StateChanged handler. It is typed
        /// object, so callers read it through dynamic or as a JObject.
        /// </summary>
        internal static object HubStatus = JObject.FromObject(new { Status = "Init" });

        /// <summary>
        /// First step of device registration: posts the phone number and returns whatever Response
        /// makes of the reply.
        /// </summary>
        internal static object RegisterDevice(string phoneNumber)
        {
            var uri = new Uri(SERVERURL);
            // Uri's != compares values, so the client is rebuilt only on the first call, when
            // BaseAddress is still null, or after SERVERURL has changed.
            if (Client.BaseAddress != uri)
            {
                Client = new HttpClient();
                Client.BaseAddress = uri;

                Client.DefaultRequestHeaders.Accept.Clear();
                Client.DefaultRequestHeaders.Add("Accept", "application/json;odata=verbose;charset=utf-8");
            }

            string url = "api/Account/RequestRegisterDevice";
            var content = new JObject();
            content.Add("PhoneNumber", phoneNumber);
            // Task.Run moves the request to a thread-pool thread, so blocking on .Result does not
            // wait on the caller's synchronization context. Failures come back wrapped in an
            // AggregateException.
            HttpResponseMessage response = Task.Run(async () => await Client.PostAsJsonAsync(url, content)).Result;

            return Response(response);
        }
        /// <summary>
        /// Second step of device registration: sends the code received for the phone number.
        /// </summary>
        internal static object VerifyDevice(string phoneNumber, string code)
        {
            var uri = new Uri(SERVERURL);
            if (Client.BaseAddress != uri)
            {
                Client = new HttpClient();
                Client.BaseAddress = uri;

                Client.DefaultRequestHeaders.Accept.Clear();
                Client.DefaultRequestHeaders.Add("Accept", "application/json;odata=verbose;charset=utf-8");
            }
            string url = "api/Account/RegisterDevice";
            var content = new JObject();
            content.Add("PhoneNumber", phoneNumber);
            content.Add("Code", code);
            HttpResponseMessage response = Task.Run(async () => await Client.PostAsJsonAsync(url, content)).Result;
            return Response(response);
        }


        /// <summary>
        /// Trades an outside JWT for the server's local access token and reports only Status "ok"
        /// or "Error", not the token itself.
        /// </summary>
        internal static object Login(string tokenJWT)
        {
            var uri = new Uri(SERVERURL);
            if (Client.BaseAddress != uri)
            {
                Client = new HttpClient();
                Client.BaseAddress = uri;
                Client.DefaultRequestHeaders.Accept.Clear();
                Client.DefaultRequestHeaders.Add("Accept", "application/json;odata=verbose;charset=utf-8");
            }
            
            string url = "api/Account/ObtainLocalAccessTokenJWT";
            var content = new JObject();
            content.Add("Token", tokenJWT);
            HttpResponseMessage response = Task.Run(async () => await Client.PostAsJsonAsync(url, content)).Result;
            if (response.IsSuccessStatusCode)
            {
                // The media type is forced to text/json so that ReadAsAsync picks the JSON
                // formatter whatever type the server declared, or when it declared none.
                response.Content.Headers.ContentType = new MediaTypeHeaderValue("text/json");
                JObject accessData = response.Content.ReadAsAsync<JObject>().Result;
                // No body, or a missing, empty or whitespace-only access_token, counts as a failed
                // login, and the stored Token is left untouched.
                if (accessData?["access_token"] == null || String.IsNullOrWhiteSpace(accessData["access_token"].ToString()))
                {
                    return JObject.FromObject(new { Status = "Error", Error = "Invalid token" });
                }

                Token = accessData["access_token"].ToString();
                // The header is set only on the current Client. An account call that later
                // rebuilds the client loses it, and RedirectServer is what puts Token back.
                Client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", Token);

                return JObject.FromObject(new { Status = "ok" });
            }
            else
            {
                // Clearing Token leaves any Authorization header already on Client in place.
                Token = null;
                response.Content.Headers.ContentType = new MediaTypeHeaderValue("text/json");
                // With the JSON formatter an Object target comes back as a JToken, so the dynamic
                // index below reads a JSON field.
                dynamic errorBody = response.Content.ReadAsAsync<Object>().Result;

                // The error text is taken from the error_description field of the body; an empty
                // body gives none.
                return JObject.FromObject(new { Status = "Error", Error = errorBody?["error_description"] });
            }
        }

        /// <summary>
        /// Both confirmation fields are filled from the same values, so the server's confirm checks
        /// always match.
        /// </summary>
        internal static object Register(string userName, string password)
        {
            var uri = new Uri(SERVERURL);
            if (Client.BaseAddress != uri)
            {
                Client = new HttpClient();
                Client.BaseAddress = uri;
                Client.DefaultRequestHeaders.Accept.Clear();
                Client.DefaultRequestHeaders.Add("Accept", "application/json;odata=verbose;charset=utf-8");
            }

            var content = new { Email = userName, ConfirmEmail = userName, Password = password, ConfirmPassword = password };

            var JSON = JObject.FromObject(content);

            // Unlike the other account calls this one blocks on the calling thread with no
            // Task.Run.
            HttpResponseMessage response = Client.PostAsJsonAsync("api/Account/Register", JSON).Result;
            if (response.IsSuccessStatusCode)
            {
                return JObject.FromObject(new { Status = "ok" });
            }
            else
            {
                response.Content.Headers.ContentType = new MediaTypeHeaderValue("text/json");
                dynamic errorBody = response.Content.ReadAsAsync<Object>().Result;

                // The message is the text between the first '[' and the following ']' of the
                // serialized modelState. For example, {"x":["Bad email"]} yields "Bad email". A
                // body without modelState is the message whole.
                return JObject.FromObject(new { Status = "Error", Error = errorBody?["modelState"] != null ? errorBody.modelState.ToString().Split('[', ']')[1] : errorBody?.ToString() });
            }
        }


        /// <summary>
        /// Points the client at serverUrl, or at SERVERURL when none is given. Only a rebuild
        /// copies the current Token in as the bearer header. When the address is unchanged, nothing
        /// happens and the current headers stay.
        /// </summary>
        internal static void RedirectServer(string serverUrl = null)
        {
            var uri = new Uri(serverUrl ?? SERVERURL);
            if (Client.BaseAddress != uri)
            {
                Client = new HttpClient();
                Client.BaseAddress = uri;
                Client.DefaultRequestHeaders.Accept.Clear();
                Client.DefaultRequestHeaders.Add("Accept", "application/json;odata=verbose;charset=utf-8");
                Client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", Token);
            }
        }

        /// <summary>
        /// Blocks on the calling thread. The result is parsed JSON, the error object from Response,
        /// or null.
        /// </summary>
        internal static dynamic Get(string url)
        {
            HttpResponseMessage response = Client.GetAsync(url).Result;
            return Response(response);
        }

        /// <summary>
        /// Returns the raw bytes, typed as object. A non-success status makes GetByteArrayAsync
        /// throw, and .Result surfaces that as an AggregateException.
        /// </summary>
        internal static object GetByteArray(string url)
        {
            return Task.Run(async () => await Client.GetByteArrayAsync(url)).Result;
        }

        /// <summary>
        /// Awaits the request itself, but Response still blocks while it reads the body.
        /// </summary>
        internal static async Task<object> GetAsync(string url)
        {
            HttpResponseMessage response = await Client.GetAsync(url);
            return Response(response);
        }

        internal static dynamic Post(string url, JObject content)
        {
            HttpResponseMessage response = Task.Run(async () => await Client.PostAsJsonAsync(url, content)).Result;
            return Response(response);
        }

        internal static dynamic Put(string url, JObject content)
        {
            var response = Client.PutAsJsonAsync(url, content).Result;
            return Response(response);
        }

        internal static dynamic Delete(string url)
        {
            HttpResponseMessage response = Client.DeleteAsync(url).Result;
            return Response(response);
        }

        /// <summary>
        /// Turns any reply into a value: parsed JSON on success, a JObject with Status "Error",
        /// Message and InnerMessage on failure, or null.
        /// </summary>
        internal static object Response(HttpResponseMessage response)
        {
            // Without this, ContentType would be null and the MediaType assignments below would
            // throw.
            if (response.Content.Headers.ContentType == null)
            {
                response.Content.Headers.ContentType = new MediaTypeHeaderValue("text/json");
            }

            if (response.IsSuccessStatusCode)
            {
                // Forces the JSON formatter whatever type the server declared.
                response.Content.Headers.ContentType.MediaType = "text/json";
                var result = response.Content.ReadAsAsync<Object>().Result;
                return result;
            }
            else
            {
                try
                {
                    response.Content.Headers.ContentType.MediaType = "text/json";

                    dynamic dynamicObject = response.Content.ReadAsAsync<Object>().Result;

                    string message = dynamicObject.ToString();

                    string err = "";
                    // Example: {"error":{"message":"Not found","innererror":{"message":"x"}}}
                    // gives Message "Not found" and InnerMessage "x". A body with no error field
                    // gives the whole body as Message and "" as InnerMessage.
                    if (dynamicObject["error"] != null)
                    {
                        if (dynamicObject["error"]["message"] != null)
                        {
                            message = dynamicObject["error"]["message"].ToString();

                            if (dynamicObject["error"]["innererror"] != null)
                            {
                                // An innererror that has no message makes this ToString call
                                // throw. That ends in the empty catch and so returns null.
                                err = dynamicObject["error"]["innererror"]["message"].ToString();
                            }

                        }

                    }

                    return new JObject(new JProperty("Status", "Error"), new JProperty("Message", message), new JProperty("InnerMessage", err));
                }
                catch
                { }
            }
            // Reached only on failure when the body could not be read or picked apart, for example
            // when it is empty, not JSON, or a JSON array.
            return null;
        }

        /// <summary>
        /// Sends one file as multipart form data and returns the raw HttpResponseMessage without
        /// Response, so the caller must check the status itself.
        /// </summary>
        internal static object PostFile(string url, string fileName, byte[] fileContents,  string name = null)
        {
            HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Post, url);

            // A fixed boundary, so the file bytes must not contain this string.
            var formContent = new MultipartFormDataContent("----MyGreatBoundary");

            ByteArrayContent byteArrayContent = new ByteArrayContent(fileContents);
            byteArrayContent.Headers.Add("Content-Type", "application/octet-stream");

            // With a name, that name is the form field and fileName is the file name. Without one,
            // fileName becomes the field and "test.png" the file name.
            if (name != null)
            {
                formContent.Add(byteArrayContent, name, fileName);
            }
            else
            {
                formContent.Add(byteArrayContent, fileName, "test.png");
            }

            request.Content = formContent;

            HttpResponseMessage response = Client.SendAsync(request).Result;
            return response;
        }


        /// <summary>
        /// Blocks until the download ends. It uses a fresh HttpClient with no base address and no
        /// token, so url must be absolute. Any failure gives null.
        /// </summary>
        public static byte[] DownloadAsync(string url)
        {
            try
            {
                using (HttpClient httpClient = new HttpClient())
                {                    
                    return httpClient.GetByteArrayAsync(url).Result;
                }
            }
            catch
            {
                return null;
            }
        }


        /// <summary>
        /// The hub URL is the current Client's base address, so an account call or RedirectServer
        /// must have set it first. While BaseAddress is null, the ToString below throws.
        /// </summary>
        internal static void ConnectSignalR(string venueId)
        {
            // A connection replaced by a later call is stopped, and its Closed handler, finding it
            // is no longer the current one, does not restart it.
            if (hubConnection != null)
            {
                var replaced = hubConnection;
                hubConnection = null;
                replaced.Stop();
            }

            var connection = hubConnection = new HubConnection(Client.BaseAddress.ToString());
            // Token is copied once here and is renewed only when the connection is rebuilt.
            hubConnection.Headers.Add("Authorization", "Bearer " + Token);
            hubProxy = hubConnection.CreateHubProxy("SyncHub");


            hubProxy.On("Sync", x =>
            {
                // Sync and Notification events go through only for the venue passed in, while
                // IpPhone and OpenTables events are forwarded for any venue.
                if (x == null || x.VenueId != venueId) return;

                // The payload is a dynamic JSON object, so this assignment adds or overwrites its
                // Function property before it is sent on.
                x.Function = "sync";
                App.Messenger.NotifyColleagues("Broadcast Hub", x);
            });

            hubProxy.On("Notification", x =>
            {
                if (x == null || x.VenueId != venueId) return;

                x.Function = "notification";
                App.Messenger.NotifyColleagues("Broadcast Hub", x);
            });

            hubProxy.On("IpPhone", x =>
            {
                if (x == null) return;

                // All events share the "Broadcast Hub" channel, so the Function field lets
                // listeners tell the kinds apart.
                x.Function = "ipphone";
                App.Messenger.NotifyColleagues("Broadcast Hub", x);
            });

            hubProxy.On("OpenTables", x =>
            {
                if (x == null) return;

                x.Function = "opentables";
                App.Messenger.NotifyColleagues("Broadcast Hub", x);
            });



            // StartNew returns the task from the async lambda, so the continuation awaits x to get
            // the Start task and then waits on it. If Start fails, that Wait throws inside the
            // continuation, no Register call is made, and the caller never sees the error. The
            // four Register calls run in order on the hubProxy that is current when the
            // continuation runs.
            Task.Factory.StartNew(async () => await hubConnection.Start()).ContinueWith( async x => 
            {
                Task started = await x;

                started.Wait();
                await hubProxy.Invoke("RegisterSync");
                await hubProxy.Invoke("RegisterNotification");
                await hubProxy.Invoke("RegisterIpPhone");
                await hubProxy.Invoke("RegisterOpenTables");
           
            });
            

            // Each change writes the new ConnectionState name, such as "Connecting" or
            // "Connected", into HubStatus.
            hubConnection.StateChanged += obj =>
            {
                 ((dynamic)HubStatus).Status = obj.NewState.ToString();
             };

            // The local connection variable lets the handler tell whether its own connection is
            // still the current one.
            hubConnection.Closed +=() =>
                {
                    if (connection == hubConnection)
                    {
                        // After a drop, the handler waits 5 seconds and connects again, the hub's
                        // Register calls included, unless a later call has replaced this
                        // connection meanwhile. This blocks the thread that raised Closed.
                        Thread.Sleep(5000);
                        if (connection == hubConnection)
                            ConnectSignalR(venueId);
                    }
                };
        }

    }
}
