/*
 * Shared test plumbing. Backend starts a relay server in the same process on a free loopback port
 * and builds a wedge whose settings live in an encrypted file in a temporary folder. Tests reach
 * the relay over HTTP: /publish sends data as a phone, /feedback reads the answers and /addins
 * shows what the wedge registered. Eventually polls for results, because the wedge and relay talk
 * over a websocket and results arrive with a delay. Database runs SQL through the ODBC SQLite3
 * driver and gives endpoint definitions for its file, and Seen records event arguments raised on
 * any thread.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using DBWedgeLib;
using DBWedgeLib.Models;
using DBWedgeLib.Models.DataSinks;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using RelayServer;
using SharedCore.Models.Parameters;
using Xunit;

// The key container stand-in keeps one key file for all wedges, as Windows keeps one container.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace DBWedge.Tests
{
    /// <summary>
    /// The module initializer runs before any test in the assembly, so every wedge and key lookup
    /// in the run uses the same temporary folder.
    /// </summary>
    internal static class TestMachine
    {
        /// <summary>The key container stand-in keeps its files under the local application data
        /// folder; the tests get one of their own, apart from the user's.</summary>
        [System.Runtime.CompilerServices.ModuleInitializer]
        internal static void UseOwnDataFolder() =>
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", Directory.CreateTempSubdirectory().FullName);
    }

    /// <summary>A relay stand-in on a port of its own and a back end built as the web app builds it.</summary>
    internal sealed class Backend : IAsyncDisposable
    {
        /// <summary>
        /// Build replaces both Services and Wedge on Restart, so a test must read them again
        /// afterwards rather than keep an earlier reference.
        /// </summary>
        public ServiceProvider Services;
        private readonly HttpClient _http = new HttpClient();
        public WebApplication Relay;
        /// <summary>
        /// Chosen once per Backend; Restart rebuilds the wedge but keeps this relay and port.
        /// </summary>
        public readonly int Port = FreePort();
        /// <summary>
        /// Each Backend gets its own folder, and InfoMessagesFile is placed beside the settings
        /// file.
        /// </summary>
        public readonly string SettingsFile = Path.Combine(Directory.CreateTempSubdirectory().FullName, "settings.dat");
        public readonly string InfoMessagesFile;
        public IDBWedge Wedge;

        public Backend()
        {
            InfoMessagesFile = Path.Combine(Path.GetDirectoryName(SettingsFile), "infomessages.json");
            // Written before any relay starts, as the file Connected passes to StartRelay, holding
            // an empty JSON array.
            File.WriteAllText(InfoMessagesFile, "[]");
            Build();
            // The relay address is set on the settings object the wedge returns, so a later
            // StartAsync connects to this relay.
            Wedge.GetSettings().ServerUrl = new Uri(RelayUrl);
        }

        private void Build()
        {
            var services = new ServiceCollection();
            services.AddLogging();
            // Settings are kept encrypted in SettingsFile, which Restart reuses and SavedSettings
            // reads back.
            services.ConfigureEncryptedSettings<WedgeSettings>(SettingsFile);
            services.AddDBWedgeLib();
            Services = services.BuildServiceProvider();
            Wedge = Services.GetRequiredService<IDBWedge>();
        }

        /// <summary>Stops the back end and starts it anew on the same settings file.</summary>
        public async Task Restart()
        {
            // The old wedge is stopped and its provider disposed before a new one is built on the
            // same file; the wait below ends only when the new wedge counts as connected again.
            await Wedge.StopAsync();
            await Services.DisposeAsync();
            Build();
            await Wedge.StartAsync();
            await Eventually(async () => (await Addin())?["connected"]?.Value<int>() > 0);
        }

        /// <summary>
        /// Every phone gets the same password and a display name of Phone plus its id, which tests
        /// compare against.
        /// </summary>
        public static DeviceParameters Phone(string id) => new DeviceParameters { DeviceId = id, Password = "pw", DisplayName = "Phone " + id };

        /// <summary>Connected, with the phone d1 paired and the given endpoints in place of the samples.</summary>
        public async Task<Backend> ConnectedWithPhone(params DataSinkData[] endpoints)
        {
            // The device and endpoints are set before Connected starts the wedge; the wait
            // afterwards ends once the relay lists at least one device.
            Wedge.SaveDevice(new DBWedgeDevice(Phone("d1")));
            Wedge.SetDataSinks(endpoints.ToList());
            await Connected();
            await Eventually(async () => (await Addin())["devices"].Any());
            return this;
        }

        /// <summary>Publishes as the phone d1 does and returns the feedback to it once there are as many as expected.</summary>
        public async Task<List<FeedbackParameters>> Publish(MessageParameters message, int expectedFeedback = 1, bool encrypt = false)
        {
            (await Post(encrypt ? "/publish?encrypt=true" : "/publish", FromPhone(message))).EnsureSuccessStatusCode();
            // Feedback is matched by the UUID that FromPhone has just set on the message object.
            return await Feedback(message.UUID, expectedFeedback);
        }

        public static MessageParameters FromPhone(MessageParameters message)
        {
            // Changes the given message in place; a new UUID each call keeps feedback from earlier
            // messages from matching.
            message.UUID = Guid.NewGuid().ToString();
            message.Device = Phone("d1");
            message.Timestamp = new DateTime(2026, 12, 1, 8, 30, 0);
            return message;
        }

        public async Task<List<FeedbackParameters>> Feedback(string uuid, int expectedFeedback)
        {
            List<FeedbackParameters> feedback = null;
            await Eventually(async () =>
            {
                // The relay returns all feedback it holds, so each poll filters it down to this
                // message.
                feedback = JsonConvert.DeserializeObject<List<FeedbackParameters>>(await _http.GetStringAsync($"http://127.0.0.1:{Port}/feedback"));
                feedback = feedback.Where(f => f.UUID == uuid).ToList();
                // Uses at least rather than exactly, so extra entries do not make the wait time
                // out.
                return feedback.Count >= expectedFeedback;
            });
            return feedback;
        }

        public string RelayUrl => $"ws://127.0.0.1:{Port}/";

        public static int FreePort()
        {
            // Port 0 lets the operating system choose a free loopback port; the listener is
            // stopped at once so the relay can bind that port.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        public static async Task<WebApplication> StartRelay(int port, string infoMessagesFile = "")
        {
            // The relay logs only warnings and above, which keeps its information logs out of test
            // output.
            var relay = RelayServer.Relay.Create(new[] { "--urls", $"http://127.0.0.1:{port}", "--InfoMessagesFile", infoMessagesFile, "--Logging:LogLevel:Default", "Warning" });
            await relay.StartAsync();
            return relay;
        }

        public async Task<Backend> Connected()
        {
            Relay = await StartRelay(Port, InfoMessagesFile);
            await Wedge.StartAsync();
            // Waits until the relay's add-in record shows a connected value above zero; the
            // null-conditional steps cover the time before the wedge has registered.
            await Eventually(async () => (await Addin())?["connected"]?.Value<int>() > 0);
            return this;
        }

        /// <summary>What the relay keeps of this back end's add-in.</summary>
        public async Task<JObject> Addin(int port = 0)
        {
            // A port of 0 means this back end's own relay; any other value queries another relay.
            var addins = JArray.Parse(await _http.GetStringAsync($"http://127.0.0.1:{(port == 0 ? Port : port)}/addins"));
            // Matched by the wedge's AddinId; SingleOrDefault gives null until the wedge has
            // registered, and throws if two records share that id.
            return addins.OfType<JObject>().SingleOrDefault(a => (string)a["addin"]?["AddinId"] == Wedge.GetAddin().AddinId);
        }

        public async Task<HttpResponseMessage> Post(string path, object body) =>
            await _http.PostAsync($"http://127.0.0.1:{Port}{path}", new StringContent(JsonConvert.SerializeObject(body), Encoding.UTF8, "application/json"));

        /// <summary>
        /// Opens the file anew through a fresh EncryptedSettings, so it shows what was saved rather
        /// than the live settings object.
        /// </summary>
        public WedgeSettings SavedSettings() => new EncryptedSettings<WedgeSettings>(new WedgeSettings(), SettingsFile).Value;

        public static async Task Eventually(Func<Task<bool>> condition, int timeoutMs = 30000)
        {
            var end = DateTime.UtcNow.AddMilliseconds(timeoutMs);
            // The condition is tried before the deadline is checked, so it always gets a last try.
            // A timeout fails the test through the assertion rather than returning.
            while (!await condition())
            {
                Assert.True(DateTime.UtcNow < end, "condition not met in time");
                await Task.Delay(100);
            }
        }

        /// <summary>
        /// Wraps a synchronous condition so both kinds share one polling loop.
        /// </summary>
        public static Task Eventually(Func<bool> condition, int timeoutMs = 30000) => Eventually(() => Task.FromResult(condition()), timeoutMs);

        public async ValueTask DisposeAsync()
        {
            // The wedge is stopped before its provider and the relay go away; Relay is null when
            // Connected was never called.
            await Wedge.StopAsync();
            await Services.DisposeAsync();
            if (Relay != null)
            {
                await Relay.StopAsync();
                await Relay.DisposeAsync();
            }
            _http.Dispose();
        }
    }

    /// <summary>A SQLite database reached through unixODBC's SQLite3 driver.</summary>
    internal sealed class Database
    {
        /// <summary>
        /// Each Database gets a new SQLite file in its own temporary folder.
        /// </summary>
        public readonly string ConnectionString = "Driver=SQLite3;Database=" + Path.Combine(Directory.CreateTempSubdirectory().FullName, "test.db");

        public Database(params string[] statements)
        {
            foreach (var statement in statements)
            {
                // Every statement goes through Rows; for DDL and inserts the reader simply yields
                // no rows.
                Rows(statement);
            }
        }

        public List<object[]> Rows(string sql)
        {
            using var connection = new System.Data.Odbc.OdbcConnection(ConnectionString);
            connection.Open();
            using var reader = new System.Data.Odbc.OdbcCommand(sql, connection).ExecuteReader();
            var rows = new List<object[]>();
            while (reader.Read())
            {
                var row = new object[reader.FieldCount];
                // GetValues fills the array in column order; SQLite integers come back as long.
                reader.GetValues(row);
                rows.Add(row);
            }
            return rows;
        }

        /// <summary>
        /// Id and Name both take the given name, which feedback Source and destination matching
        /// then show.
        /// </summary>
        public OdbcDataSinkData Endpoint(string name, string sql, string supportedActions = null, bool paused = false) =>
            new OdbcDataSinkData { Id = name, Name = name, ConnectionString = ConnectionString, SQLStatement = sql, SupportedActions = supportedActions, IsPaused = paused };
    }

    /// <summary>Collects what an event hands over, for checks from the test.</summary>
    internal sealed class Seen<T>
    {
        private readonly List<T> _items = new List<T>();

        /// <summary>
        /// Its signature fits EventHandler&lt;T&gt;, so it can be subscribed directly; the lock
        /// guards against events raised on other threads.
        /// </summary>
        public void Add(object sender, T item)
        {
            lock (_items)
            {
                _items.Add(item);
            }
        }

        public List<T> Items
        {
            get
            {
                lock (_items)
                {
                    // Returns a copy, so a test can enumerate it while events still arrive.
                    return _items.ToList();
                }
            }
        }
    }
}
