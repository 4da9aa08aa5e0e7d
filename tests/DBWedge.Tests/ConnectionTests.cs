using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using DBWedgeLib.Infrastructure;
using DBWedgeLib.Models;
using Newtonsoft.Json.Linq;
using SharedCore.Models.Parameters;
using Xunit;

namespace DBWedge.Tests
{
    /// <summary>The connection, pairing, device, info message, add-in and server address jobs through the relay stand-in.</summary>
    public class ConnectionTests
    {
        /// <summary>
        /// Sorts the ids so that comparisons hold whatever order the relay's hash sets list them
        /// in.
        /// </summary>
        private static string[] Ids(JToken list) => list.Select(t => (string)t).OrderBy(t => t).ToArray();

        [Fact]
        public async Task Connect_replays_the_addin_and_its_subscriptions_and_reconnects_after_the_server_came_back()
        {
            await using var backend = new Backend();
            // d1 is stored active and d2 paused before connecting, so the replay must subscribe
            // both and pause d2 again.
            backend.Wedge.SaveDevice(new DBWedgeDevice(Backend.Phone("d1")));
            backend.Wedge.SaveDevice(new DBWedgeDevice(Backend.Phone("d2")) { IsPaused = true });
            var opened = new Seen<ConnectionOpenedArgs>();
            var closed = new Seen<ConnectionClosedArgs>();
            backend.Wedge.ConnectionOpened += opened.Add;
            backend.Wedge.ConnectionClosed += closed.Add;

            // True once the relay's entry holds the add-in data with a non-empty public key,
            // exactly d1 and d2 subscribed, and only d2 paused. It is false while the relay has no
            // entry yet.
            async Task<bool> Replayed()
            {
                var addin = await backend.Addin();
                return addin != null && (string)addin["addin"]["AddinType"] == "SDC" && (string)addin["addin"]["PublicKey"] != ""
                    && Ids(addin["devices"]).SequenceEqual(new[] { "d1", "d2" }) && Ids(addin["paused"]).SequenceEqual(new[] { "d2" });
            }
            await backend.Connected();
            await Backend.Eventually(Replayed);
            // The first connection raises exactly one opened event.
            Assert.Single(opened.Items);

            // Locked settings still pause the stored paused device again at the new server.
            backend.Wedge.GetSettings().LockSettings("secret");
            // Stopping the relay aborts its sockets, and the new relay on the same port starts
            // with empty state. Replayed can therefore pass again only if the wedge reconnected
            // and resent everything.
            await backend.Relay.StopAsync();
            await backend.Relay.DisposeAsync();
            await Backend.Eventually(() => closed.Items.Count == 1);
            backend.Relay = await Backend.StartRelay(backend.Port);
            await Backend.Eventually(Replayed);
            // A second opened event shows that the wedge reconnected.
            Assert.Equal(2, opened.Items.Count);

            await backend.Wedge.StopAsync();
            // After StopAsync the relay keeps the add-in entry but lists no connection for it, and
            // a second closed event follows.
            await Backend.Eventually(async () => (int)(await backend.Addin())["connected"] == 0);
            Assert.Equal(2, closed.Items.Count);
        }

        [Fact]
        public async Task Pairing_raises_the_code_and_stop_pairing_ends_it()
        {
            await using var backend = await new Backend().Connected();
            var codes = new Seen<PairingCodeArgs>();
            backend.Wedge.PairingCode += codes.Add;

            await backend.Wedge.StartPairing();
            await Backend.Eventually(() => codes.Items.Count == 1);
            var started = codes.Items[0];
            // The relay draws the code as a zero-padded six-digit number with a 120-second
            // timeout.
            Assert.Matches("^[0-9]{6}$", started.PairingCode);
            Assert.Equal(120, started.Timeout);

            await backend.Wedge.StopPairing();
            await Backend.Eventually(() => codes.Items.Count == 2);
            // Stopping pairing yields an Id answer without data, seen here as a null code. It also
            // drops the code at the relay, so pairing with that code now gets 404.
            Assert.Null(codes.Items[1].PairingCode);
            var response = await backend.Post("/pair", new ConnectToParameters { ConnectionId = started.PairingCode, Device = Backend.Phone("d1") });
            Assert.Equal(HttpStatusCode.NotFound, response.StatusCode);
        }

        [Fact]
        public async Task A_paired_device_is_stored_and_an_unpaired_one_removed()
        {
            await using var backend = await new Backend().Connected();
            var codes = new Seen<PairingCodeArgs>();
            var syncs = new Seen<DeviceSyncArgs>();
            backend.Wedge.PairingCode += codes.Add;
            backend.Wedge.DeviceSync += syncs.Add;
            await backend.Wedge.StartPairing();
            await Backend.Eventually(() => codes.Items.Count == 1);

            (await backend.Post("/pair", new ConnectToParameters { ConnectionId = codes.Items[0].PairingCode, Device = Backend.Phone("d1") })).EnsureSuccessStatusCode();
            // A successful pairing sends the wedge a Sync for the device and then an empty Id,
            // which ends the pairing code.
            await Backend.Eventually(() => syncs.Items.Count == 1 && codes.Items.Count == 2);
            Assert.Equal(DeviceSyncArgs.DeviceAction.Add, syncs.Items[0].Action);
            Assert.Null(codes.Items[1].PairingCode);
            // The paired device reaches the saved settings.
            Assert.Equal("Phone d1", backend.SavedSettings().Devices.Single().DisplayName);

            (await backend.Post("/unpair", new DisconnectFromParameters { Device = Backend.Phone("d1") })).EnsureSuccessStatusCode();
            // An unpair without an add-in id reaches every add-in subscribed to d1. Its Unsync
            // removes the device both from memory and from the settings.
            await Backend.Eventually(() => syncs.Items.Count == 2);
            Assert.Equal(DeviceSyncArgs.DeviceAction.Remove, syncs.Items[1].Action);
            Assert.Empty(backend.Wedge.GetDevices());
            Assert.Empty(backend.SavedSettings().Devices);
        }

        [Fact]
        public async Task Devices_are_paused_resumed_removed_and_subscribed_at_the_server()
        {
            await using var backend = new Backend();
            backend.Wedge.SaveDevice(new DBWedgeDevice(Backend.Phone("d1")));
            await backend.Connected();
            // The stored device is subscribed as soon as the connection opens.
            await Backend.Eventually(async () => Ids((await backend.Addin())["devices"]).SequenceEqual(new[] { "d1" }));

            // PauseDevice gets new parameters with the same id, not the stored object, yet the
            // stored device is paused and saved.
            await backend.Wedge.PauseDevice(Backend.Phone("d1"));
            await Backend.Eventually(async () => Ids((await backend.Addin())["paused"]).SequenceEqual(new[] { "d1" }));
            Assert.True(backend.SavedSettings().Devices.Single().IsPaused);

            await backend.Wedge.ResumeDevice(backend.Wedge.GetDevices().Single());
            await Backend.Eventually(async () => !(await backend.Addin())["paused"].Any());
            Assert.False(backend.SavedSettings().Devices.Single().IsPaused);

            await backend.Wedge.RemoveDevice(Backend.Phone("d1"));
            await Backend.Eventually(async () => !(await backend.Addin())["devices"].Any());
            Assert.Empty(backend.SavedSettings().Devices);

            // A device that was never stored can still be subscribed at the relay.
            await backend.Wedge.Subscribe(Backend.Phone("d9"));
            await Backend.Eventually(async () => Ids((await backend.Addin())["devices"]).SequenceEqual(new[] { "d9" }));
        }

        [Fact]
        public async Task Locked_settings_refuse_pairing_and_device_changes()
        {
            await using var backend = new Backend();
            backend.Wedge.SaveDevice(new DBWedgeDevice(Backend.Phone("d1")));
            await backend.Connected();
            var codes = new Seen<PairingCodeArgs>();
            backend.Wedge.PairingCode += codes.Add;
            // The lock comes after connecting, so d1 is already subscribed, and every change after
            // this point must be refused.
            backend.Wedge.GetSettings().LockSettings("secret");

            await backend.Wedge.StartPairing();
            await backend.Wedge.PauseDevice(Backend.Phone("d1"));
            await backend.Wedge.RemoveDevice(Backend.Phone("d1"));
            backend.Wedge.SaveDevice(new DBWedgeDevice(Backend.Phone("d2")));
            // Info messages are also requested while locked; the result is not checked.
            await backend.Wedge.GetInfoMessages();

            // No pairing code arrives, d1 stays stored and unpaused, d2 is not added, and the
            // relay never saw a pause.
            Assert.Empty(codes.Items);
            var device = backend.SavedSettings().Devices.Single();
            Assert.Equal("d1", device.DeviceId);
            Assert.False(device.IsPaused);
            Assert.Empty((await backend.Addin())["paused"]);
        }

        [Fact]
        public async Task Info_messages_answer_each_request_with_the_messages_shown_in_addins_and_valid_now()
        {
            await using var backend = await new Backend().Connected();
            // The relay reads the file on each request, so rewriting it changes the next answer.
            // Message 2 is not shown in add-ins and message 3 has expired, which leaves only
            // first.
            File.WriteAllText(backend.InfoMessagesFile, @"[
                { ""id"": 1, ""text"": ""first"", ""showInAddin"": true },
                { ""id"": 2, ""text"": ""apps only"", ""showInAddin"": false },
                { ""id"": 3, ""text"": ""expired"", ""showInAddin"": true, ""validTo"": ""2020-01-01T00:00:00Z"" }]");
            Assert.Equal(new[] { "first" }, (await backend.Wedge.GetInfoMessages()).Select(m => m.Text));

            File.WriteAllText(backend.InfoMessagesFile, @"[{ ""id"": 4, ""text"": ""second"", ""showInAddin"": true }]");
            Assert.Equal(new[] { "second" }, (await backend.Wedge.GetInfoMessages()).Select(m => m.Text));
        }

        [Fact]
        public async Task SetAddin_renames_the_addin_at_the_server_and_in_the_settings()
        {
            await using var backend = await new Backend().Connected();
            var addin = backend.Wedge.GetAddin();
            addin.Name = "Warehouse";

            await backend.Wedge.SetAddin(addin);
            // Both the new name and the shown version must reach the saved settings.
            backend.Wedge.SetWhatsNewVersionShown(new Version(2, 3));

            await Backend.Eventually(async () => (string)(await backend.Addin())["addin"]["Name"] == "Warehouse");
            Assert.Equal("Warehouse", backend.Wedge.GetSettings().Addin.Name);
            var saved = backend.SavedSettings();
            Assert.Equal("Warehouse", saved.Addin.Name);
            Assert.Equal(new Version(2, 3), saved.MetaSettings.WhatsNewShownForVersion);
        }

        [Fact]
        public async Task SetServerUrl_moves_the_connection_to_the_new_server_and_saves_it()
        {
            await using var backend = await new Backend().Connected();
            var otherPort = Backend.FreePort();
            await using var other = await Backend.StartRelay(otherPort);

            await backend.Wedge.SetServerUrl($"ws://127.0.0.1:{otherPort}/");

            // The new relay's view is read through a nullable cast because it may have no entry
            // yet. The old relay must show no connection left.
            await Backend.Eventually(async () => (int?)(await backend.Addin(otherPort))?["connected"] == 1);
            Assert.Equal(0, (int)(await backend.Addin())["connected"]);
            Assert.Equal(new Uri($"ws://127.0.0.1:{otherPort}/"), backend.SavedSettings().ServerUrl);
        }

        [Fact]
        public async Task SetServerUrl_adds_wss_to_an_address_without_scheme_and_reports_an_invalid_one()
        {
            await using var backend = new Backend();
            var logs = new Seen<LogArgs>();
            backend.Wedge.LogEntry += logs.Add;

            await backend.Wedge.SetServerUrl("127.0.0.1:1");
            Assert.Equal(new Uri("wss://127.0.0.1:1"), backend.Wedge.GetServerUrl());

            // An invalid address is logged as an error and leaves the saved address unchanged.
            await backend.Wedge.SetServerUrl("ws://bad host:1");
            Assert.Equal(new Uri("wss://127.0.0.1:1"), backend.SavedSettings().ServerUrl);
            Assert.Contains(logs.Items, l => l.IsError && l.Message == "Invalid Server Url - ws://bad host:1");
        }
    }
}
