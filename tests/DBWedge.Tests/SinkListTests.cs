using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using DBWedgeLib;
using DBWedgeLib.Models;
using DBWedgeLib.Models.DataSinks;
using Microsoft.AspNetCore.Mvc.Testing;
using Newtonsoft.Json;
using Xunit;

namespace DBWedge.Tests
{
    /// <summary>The endpoint list page's server side, in the web app as it starts.</summary>
    public class SinkListTests
    {
        private static WebApplicationFactory<Program> App(string settingsFile) =>
            new WebApplicationFactory<Program>().WithWebHostBuilder(host => host
                .UseSetting("SettingsFile", settingsFile)
                .UseSetting("ServerUrl", "ws://127.0.0.1:1/"));

        private static StringContent Json(object body) => new StringContent(JsonConvert.SerializeObject(body), Encoding.UTF8, "application/json");

        [Fact]
        public async Task Endpoints_are_added_paused_ordered_and_removed_and_saved()
        {
            var settingsFile = Path.Combine(Directory.CreateTempSubdirectory().FullName, "settings.dat");
            using var app = App(settingsFile);
            var client = app.CreateClient();
            async Task<List<DataSinkData>> List() => JsonConvert.DeserializeObject<List<DataSinkData>>(await client.GetStringAsync("/api/sinks"));
            var samples = await List();

            var added = JsonConvert.DeserializeObject<DataSinkData>(await (await client.PostAsync("/api/sinks",
                Json(new { Type = "SCRIPT", Name = "Echo", Script = "echo %Barcode%" }))).Content.ReadAsStringAsync());
            await client.PostAsync($"/api/sinks/{added.Id}/pause", null);
            var script = Assert.IsType<ScriptingDataSinkData>((await List()).Last());
            Assert.Equal(("Echo", "echo %Barcode%", true), (script.Name, script.Script, script.IsPaused));

            var reordered = (await List()).AsEnumerable().Reverse().ToList();
            await client.PutAsync("/api/sinks", Json(reordered));
            Assert.Equal(reordered.Select(s => s.Id), (await List()).Select(s => s.Id));

            await client.DeleteAsync($"/api/sinks/{added.Id}");
            var saved = new EncryptedSettings<WedgeSettings>(new WedgeSettings(), settingsFile).Value.DataSinks;
            Assert.Equal(samples.Select(s => s.Id).Reverse(), saved.Select(s => s.Id));
        }
    }
}
