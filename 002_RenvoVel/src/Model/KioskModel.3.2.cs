namespace RenvoVel.Model {
    using System;
    using System.Net.Http;
    using System.Windows.Threading;
    using RenvoVel.Helpers;
    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;
    using System.Net.Http.Headers;
    using System.Xml.Serialization;
    using System.Collections.Concurrent;
    using System.Windows;
    using Excel;

    using System.Management;
    using Helpers.Converters;
    using Microsoft.AspNet.SignalR.Client;
    using System.Resources;

    internal partial class KioskModel : IDisposable {
    }
}
