/*
 * Checks the encryption path from a phone to an ODBC endpoint. The wedge registers its public key
 * in the add-in record the relay keeps, and the relay encrypts phone data with that key. The wedge
 * must decrypt the data before it runs the endpoint. The tests also replace the key, switch
 * encryption off and on, and restart the back end. After each change they read the key back from
 * the relay and poll with Backend.Eventually, because key changes reach the relay only after a
 * delay.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using DBWedgeLib.Infrastructure;
using SharedCore.Models;
using SharedCore.Models.Parameters;
using Xunit;

namespace DBWedge.Tests
{
    /// <summary>End-to-end encrypted data through the relay stand-in, which encrypts as a scanning app does.</summary>
    public class EncryptionTests
    {
        /// <summary>
        /// Builds a message with one item named Barcode, so the endpoint placeholder %Barcode%
        /// binds to it.
        /// </summary>
        private static MessageParameters Scan(string barcode) =>
            new MessageParameters { Data = new List<DataParameters> { new DataParameters { Name = "Barcode", Value = barcode, DataType = "text/plain" } } };

        /// <summary>
        /// Reads the key as the relay currently holds it, not as the wedge holds it, so a
        /// comparison shows whether a change has actually been sent out.
        /// </summary>
        private static async Task<string> Certificate(Backend backend) => (string)(await backend.Addin())["addin"]["PublicKey"];

        [Fact]
        public async Task Encrypted_data_is_decrypted_marked_as_encrypted_and_reaches_its_endpoints()
        {
            var db = new Database("CREATE TABLE scans (barcode TEXT)");
            await using var backend = await new Backend().ConnectedWithPhone(db.Endpoint("Scans", "INSERT INTO scans VALUES (%Barcode%)"));
            var received = new Seen<DataArgs>();
            backend.Wedge.DataReceived += received.Add;
            // The wedge's own key and the relay's copy must match, because the relay encrypts with
            // its copy.
            Assert.Equal(backend.Wedge.GetAddin().PublicKey, await Certificate(backend));

            // encrypt: true makes Publish post to /publish?encrypt=true, so the relay wraps the
            // message before forwarding it.
            var feedback = await backend.Publish(Scan("secret 42"), encrypt: true);

            Assert.Equal("SDBC-SUCCESS-001", feedback.Single().Code);
            Assert.Equal("secret 42", (string)db.Rows("SELECT barcode FROM scans").Single()[0]);
            // Both the DataReceived argument and the saved device record must carry the encrypted
            // flag.
            Assert.True(received.Items.Single().Encrypted);
            Assert.True(backend.SavedSettings().Devices.Single().Encrypted);
        }

        [Fact]
        public async Task A_new_key_goes_out_and_data_wrapped_for_the_old_one_is_refused()
        {
            var db = new Database("CREATE TABLE scans (barcode TEXT)");
            await using var backend = await new Backend().ConnectedWithPhone(db.Endpoint("Scans", "INSERT INTO scans VALUES (%Barcode%)"));
            var oldCertificate = await Certificate(backend);

            // The new key reaches the relay only after a delay, so the test polls until the
            // relay's copy differs from the old one.
            await backend.Wedge.GenerateNewRSAKey();
            await Backend.Eventually(async () => await Certificate(backend) != oldCertificate);
            Assert.Equal("SDBC-SUCCESS-001", (await backend.Publish(Scan("new key"), encrypt: true)).Single().Code);

            // Encrypts here with the relay's Encrypt helper for an add-in record that still
            // carries the old key, then posts the already wrapped message to plain /publish so the
            // relay does not encrypt it again.
            var forOldKey = RelayServer.Relay.Encrypt(Backend.FromPhone(Scan("old key")), new Addin { AddinId = backend.Wedge.GetAddin().AddinId, PublicKey = oldCertificate });
            await backend.Post("/publish", forOldKey);
            var refused = (await backend.Feedback(forOldKey.UUID, 1)).Single();

            Assert.Equal(("SDBC-INSERTERROR-004", "Unexpected Error: Could not decrypt received data - please try to create new encryption keys"), (refused.Code, refused.FeedbackData));
            // Only the row from the new-key message may exist; the refused message must not reach
            // the database.
            Assert.Equal(new[] { "new key" }, db.Rows("SELECT barcode FROM scans").Select(r => (string)r[0]));
        }

        [Fact]
        public async Task Turning_end_to_end_off_sends_an_empty_key_and_on_again_a_new_one()
        {
            // No phone or endpoint is needed because only the published key is checked.
            await using var backend = await new Backend().Connected();
            var first = await Certificate(backend);

            await backend.Wedge.SetEndToEndEnabled(false);
            // With end-to-end off, the relay is expected to hold an empty key rather than the old
            // one.
            await Backend.Eventually(async () => await Certificate(backend) == "");
            Assert.False(backend.SavedSettings().Options.EndToEndEnabled);

            await backend.Wedge.SetEndToEndEnabled(true);
            // Turning it back on must publish a fresh key, not the first one again.
            await Backend.Eventually(async () => await Certificate(backend) is var certificate && certificate != "" && certificate != first);
            Assert.True(backend.SavedSettings().Options.EndToEndEnabled);
        }

        [Fact]
        public async Task The_key_pair_lasts_across_restarts_of_the_back_end()
        {
            var db = new Database("CREATE TABLE scans (barcode TEXT)");
            await using var backend = await new Backend().ConnectedWithPhone(db.Endpoint("Scans", "INSERT INTO scans VALUES (%Barcode%)"));
            var certificate = await Certificate(backend);

            // Restart disposes the services and builds new ones on the same settings file, so an
            // equal key shows it was kept outside the disposed objects.
            await backend.Restart();

            Assert.Equal(certificate, await Certificate(backend));
            Assert.Equal("SDBC-SUCCESS-001", (await backend.Publish(Scan("after restart"), encrypt: true)).Single().Code);
        }
    }
}
