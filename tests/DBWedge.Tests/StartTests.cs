/*
 * Starts the app in memory on a settings file written beforehand, then checks that the root page
 * has the sink list and the wedge reads that file.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using DBWedgeLib;
using DBWedgeLib.Models;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace DBWedge.Tests
{
    public class StartTests
    {
        [Fact]
        public async Task Root_page_holds_the_sink_list_and_the_wedge_runs_on_the_given_settings_file()
        {
            var settingsFile = Path.Combine(Directory.CreateTempSubdirectory().FullName, "settings.dat");
            // Writes the file before the app starts, so the wedge must load this name and not
            // create new defaults.
            var saved = new EncryptedSettings<WedgeSettings>(new WedgeSettings(), settingsFile).Value;
            saved.Addin.Name = "Start test wedge";
            saved.Save();

            using var factory = new WebApplicationFactory<Program>().WithWebHostBuilder(host => host
                .UseSetting("SettingsFile", settingsFile)
                .UseSetting("ServerUrl", "ws://127.0.0.1:1/"));
            // This client calls the in-memory server directly, so no real port is used.
            var page = await factory.CreateClient().GetStringAsync("/");

            Assert.Contains("<div id=\"section-sinklist\">", page);
            var wedge = factory.Services.GetRequiredService<IDBWedge>();
            Assert.Equal("Start test wedge", wedge.GetAddin().Name);
            // The ServerUrl setting given to the host is the URL the wedge reports.
            Assert.Equal(new Uri("ws://127.0.0.1:1/"), wedge.GetServerUrl());
        }
    }
}
