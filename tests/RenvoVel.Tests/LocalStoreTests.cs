using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using RenvoVel.Helpers;
using RenvoVel.Model;
using Xunit;

namespace RenvoVel.Tests
{
    // The kiosk's local store (issue 3): what a KioskModel saves, a new KioskModel loads back, from
    // encrypted files under a temporary XDG_DATA_HOME.
    public class LocalStoreTests : IDisposable
    {
        /// <summary>
        /// xUnit makes a new instance for each test, so each test gets its own empty data folder.
        /// </summary>
        readonly string home = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
        readonly string previousHome = Environment.GetEnvironmentVariable("XDG_DATA_HOME");

        public LocalStoreTests()
        {
            Directory.CreateDirectory(home);
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", home);
        }

        public void Dispose()
        {
            // previousHome may be null, and setting null removes the variable, so the environment
            // is left as it was found.
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", previousHome);
            Directory.Delete(home, true);
        }

        /// <summary>
        /// Where the store is expected to keep its files once XDG_DATA_HOME points at home.
        /// </summary>
        string AppFolder => Path.Combine(home, "jalrira", "System Files");

        static VenueModel Venue() => new VenueModel
        {
            Id = Guid.NewGuid(),
            VenueId = Guid.NewGuid(),
            VenueName = "Blue Bar",
            DataCenterName = "Dev000",
            VenueOpenApiUrl = "http://127.0.0.1:5080/v/1/",
            HybridClientVersion = "1.0.0"
        };

        // A kiosk signed in on this device with the venue chosen, its venue folder opened.
        static KioskModel SignedIn(VenueModel venue)
        {
            var model = new KioskModel();
            model.Data.System.PhoneNumber = "0541234567";
            model.Data.System.TokenJWT = "device-token";
            model.Data.System.Token = "access-token";
            model.Data.System.SelectedVenue = venue;
            // The system file is saved before InitSwitchVenue opens the venue folder, so a new
            // KioskModel can load the sign-in.
            model.SyncAndSaveData<SystemModel>(false);
            model.InitSwitchVenue();
            return model;
        }

        // Writes a venue file as the store writes it (SaveToFile), for data only a server sync
        // would bring.
        static void WriteStoreFile<T>(string venueFolder, string fileType, T content)
        {
            // Serialized and then encrypted, the same way the store writes, so LoadLocalData reads
            // the file as though a sync had saved it.
            File.WriteAllText(Path.Combine(venueFolder, fileType), CryptoService.Encrypt(SerializerHelper.Serialize<T>(content)));
        }

        [Fact]
        public void SavedSystemAndVenuePatrons_LoadBackInANewKiosk_FromEncryptedFiles()
        {
            var venue = Venue();
            var model = SignedIn(venue);

            // An offline patron edit keeps the patron with the venue's local patrons and queues it.
            var patron = new PatronDTO
            {
                Id = Guid.NewGuid(),
                Name = "Dana Levi",
                PhoneNumber = "0529876543",
                Email = "dana@example.com",
                ModifiedDateTime = new DateTimeOffset(2024, 3, 1, 21, 30, 0, TimeSpan.FromHours(2)),
                IsLocalPatron = true
            };
            model.Data.Patrons.Add(patron);
            // Queues a single POST, which is the one sync file counted below.
            model.SyncPatron(patron.Id, patron.ToServerModel(), "POST");

            // The local patrons are written in the background.
            var venueFolder = Directory.GetDirectories(AppFolder).Single();
            var localPatrons = Path.Combine(venueFolder, FileTypes.LocalPatrons);
            var watch = Stopwatch.StartNew();
            // On timeout the loop just stops; the assertions that follow then fail.
            while (!File.Exists(localPatrons) && watch.Elapsed < TimeSpan.FromSeconds(10))
                Thread.Sleep(50);

            // Only the constructor runs here, so the system values below must come from the file
            // on disk.
            var reloaded = new KioskModel();
            Assert.Equal("0541234567", reloaded.Data.System.PhoneNumber);
            Assert.Equal("device-token", reloaded.Data.System.TokenJWT);
            Assert.Equal("access-token", reloaded.Data.System.Token);
            Assert.Equal("Blue Bar", reloaded.Data.System.SelectedVenue.VenueName);
            Assert.Equal(venue.VenueId, reloaded.Data.VenueGuid);

            reloaded.InitSwitchVenue();
            reloaded.LoadLocalData(true);
            var back = Assert.Single(reloaded.Data.Patrons);
            Assert.Equal(patron.Id, back.Id);
            Assert.Equal("Dana Levi", back.Name);
            Assert.Equal("0529876543", back.PhoneNumber);
            Assert.Equal("dana@example.com", back.Email);
            Assert.Equal(patron.ModifiedDateTime, back.ModifiedDateTime);
            Assert.Equal(1, reloaded.GetSyncFilesCount());

            // No file holds its data as plain text: each is Base64 of ciphertext.
            var files = Directory.GetFiles(AppFolder, "*.top", SearchOption.AllDirectories);
            Assert.Contains(files, x => x.EndsWith(FileTypes.System));
            Assert.Contains(files, x => x.EndsWith(FileTypes.LocalPatrons));
            foreach (var file in files)
            {
                var text = File.ReadAllText(file);
                Assert.DoesNotContain("0541234567", text);
                Assert.DoesNotContain("Dana", text);
                // Throws a FormatException, failing the test, if any file is not Base64.
                Convert.FromBase64String(text);
            }

            // Nor does any phone number, 0500000000 or a cleared one included, get a plain text
            // copy beside them.
            foreach (var phone in new[] { "0500000000", "" })
            {
                model.Data.System.PhoneNumber = phone;
                // Saved after each change, so neither value may leave a .txt file behind.
                model.SyncAndSaveData<SystemModel>(false);
            }
            Assert.Empty(Directory.GetFiles(AppFolder, "*.txt", SearchOption.AllDirectories));
        }

        [Fact]
        public void AFileThatDoesNotDecode_IsDroppedAndAFreshOneMade()
        {
            // The first model creates the app folder and its system file, so the write below
            // replaces a file the store made itself.
            new KioskModel();
            var systemFile = Path.Combine(AppFolder, FileTypes.System);
            // Plain JSON, not Base64 ciphertext, so decoding it fails on load.
            File.WriteAllText(systemFile, "{ \"PhoneNumber\": \"0541234567\" }");

            var model = new KioskModel();

            Assert.NotNull(model.Data.System);
            Assert.Null(model.Data.System.PhoneNumber);
            // The replacement must be in store format: Base64, then decrypted, then deserialized.
            var fresh = SerializerHelper.Deserialize<SystemModel>(CryptoService.Decrypt(Convert.FromBase64String(File.ReadAllText(systemFile))));
            Assert.NotNull(fresh);
            Assert.Null(fresh.PhoneNumber);
        }

        [Fact]
        public void LoadingParties_DropsThoseBeforeYesterday_KeepsYesterdays()
        {
            var model = SignedIn(Venue());
            var venueFolder = Directory.GetDirectories(AppFolder).Single();
            WriteStoreFile(venueFolder, FileTypes.Metadata, new List<MetadataModel>
            {
                new MetadataModel { MetadataId = MetadataSections.VenueSettings, ItemId = 1, ItemValue = "en-us" },
                new MetadataModel { MetadataId = MetadataSections.VenueSettings, ItemId = 2, ItemValue = "UTC" }
            });
            WriteStoreFile(venueFolder, FileTypes.Party, new List<PartyModel>
            {
                new PartyModel { Id = Guid.NewGuid(), Title = "Day before yesterday", ExpectedDateTime = model.Today(-1).AddMinutes(-1) },
                new PartyModel { Id = Guid.NewGuid(), Title = "Yesterday", ExpectedDateTime = model.Today(-1) },
                new PartyModel { Id = Guid.NewGuid(), Title = "Tonight", ExpectedDateTime = model.Today().AddHours(21) }
            });

            model.LoadLocalData(true);

            // Titles are sorted, so the assertion does not depend on load order.
            Assert.Equal(new[] { "Tonight", "Yesterday" }, model.Data.LiveParties.Select(x => x.Title).OrderBy(x => x));
        }
    }
}
