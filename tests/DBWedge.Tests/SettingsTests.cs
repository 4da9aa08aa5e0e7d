/*
 * Checks that both settings stores create their file and folder and bring back the default sample
 * endpoints. The checks also cover saving a change and reloading it with the subtypes kept. Locked
 * settings must ignore every change made through the wedge, and the lock opens only with the same
 * password.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using DBWedgeLib;
using DBWedgeLib.Models;
using DBWedgeLib.Models.DataSinks;
using Xunit;

namespace DBWedge.Tests
{
    /// <summary>Settings are written, reloaded and saved on every change, and lock.</summary>
    public class SettingsTests
    {
        /// <summary>
        /// The "folder" part does not exist yet, so each store must create the missing folder
        /// itself.
        /// </summary>
        private static string NewFile(string name) => Path.Combine(Directory.CreateTempSubdirectory().FullName, "folder", name);

        [Fact]
        public void Encrypted_settings_are_created_with_the_samples_saved_on_change_and_reloaded()
        {
            var file = NewFile("settings.dat");
            var settings = new EncryptedSettings<WedgeSettings>(new WedgeSettings(), file).Value;
            Assert.Contains(settings.DataSinks, s => s.Id == "demoDbV1_5");

            settings.Addin.Name = "Reloaded";
            settings.Save();

            // The saved file must not show the new name as plain text, yet reloading gives it
            // back.
            Assert.DoesNotContain("Reloaded", File.ReadAllText(file));
            var reloaded = new EncryptedSettings<WedgeSettings>(new WedgeSettings(), file).Value;
            Assert.Equal("Reloaded", reloaded.Addin.Name);
            // Comparing each entry's runtime type as well as its id shows that the subtypes
            // survive a save and a reload.
            Assert.Equal(settings.DataSinks.Select(s => (s.Id, s.GetType())), reloaded.DataSinks.Select(s => (s.Id, s.GetType())));
        }

        [Fact]
        public void Persistent_settings_are_plain_json_created_in_a_new_folder_and_reloaded()
        {
            var file = NewFile("settings.json");
            var settings = new PersistentSettings<WedgeSettings>(new WedgeSettings(), file).Value;

            settings.DataSinks.Add(new ScriptingDataSinkData { Id = "script", Name = "Echo", Script = "echo" });
            settings.Save();

            // The stored text is indented JSON, with a space after each colon.
            Assert.Contains("\"Script\": \"echo\"", File.ReadAllText(file));
            var reloaded = new PersistentSettings<WedgeSettings>(new WedgeSettings(), file).Value;
            Assert.Equal("echo", Assert.IsType<ScriptingDataSinkData>(reloaded.DataSinks.Single(s => s.Id == "script")).Script);
        }

        [Fact]
        public async Task Locked_settings_refuse_every_change_and_list_copies_without_connection_strings()
        {
            await using var backend = new Backend();
            var wedge = backend.Wedge;
            wedge.GetSettings().LockSettings("secret");
            // A snapshot taken after locking, for comparison once every change below has been
            // tried.
            var before = backend.SavedSettings();
            var sample = wedge.GetSettings().DataSinks.OfType<OdbcDataSinkData>().First();

            wedge.AddOrUpdateDataSink(new OdbcDataSinkData { Id = "new", Name = "New" });
            wedge.RemoveDataSink(sample);
            wedge.PauseDataSink(sample);
            wedge.SetDataSinks(new System.Collections.Generic.List<DataSinkData>());
            await wedge.SetAddin(new SharedCore.Models.Parameters.AddinParameters { Name = "Renamed" });
            await wedge.SetServerUrl("ws://127.0.0.1:2/");
            await wedge.SetEndToEndEnabled(false);
            // Every call above, sync or async, must leave the saved settings unchanged.
            await wedge.GenerateNewRSAKey();

            var saved = backend.SavedSettings();
            Assert.True(saved.IsLocked);
            Assert.Equal(before.DataSinks.Select(s => (s.Id, s.IsPaused)), saved.DataSinks.Select(s => (s.Id, s.IsPaused)));
            Assert.Equal((before.Addin.Name, before.ServerUrl, before.Addin.PublicKey), (saved.Addin.Name, saved.ServerUrl, saved.Addin.PublicKey));
            // The saved flag must still be true after SetEndToEndEnabled(false).
            Assert.True(saved.Options.EndToEndEnabled);
            var listed = wedge.GetDataSinks().Single(s => s.Id == sample.Id);
            // While locked, the list returns a plain DataSinkData copy in place of the ODBC
            // subtype, but the copy keeps its Type and Name.
            Assert.Equal((typeof(DataSinkData), "ODBC", sample.Name), (listed.GetType(), listed.Type, listed.Name));
        }

        [Fact]
        public void Unlock_needs_the_right_password()
        {
            var settings = new WedgeSettings();
            settings.LockSettings("secret");

            // A wrong password returns false and keeps the lock on.
            Assert.False(settings.UnlockSettings("wrong"));
            Assert.True(settings.IsLocked);
            Assert.True(settings.UnlockSettings("secret"));
            Assert.False(settings.IsLocked);
        }
    }
}
