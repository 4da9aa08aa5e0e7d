/*
 * Checks the endpoint list page end to end by running the web app on a real local port and driving
 * headless Chromium against it. After each action in the page, the test polls two views of the
 * list and compares them. One view is the ids the page shows, read by script from the DOM. The
 * other is the endpoints the wedge service holds. The endpoints are added, edited, paused,
 * removed, reordered and given an error. At the end, a fresh read of the settings file must match
 * the service's list, so every change must also have been written to disk.
 */
using System;
using System.IO;
using System.Linq;
using DBWedgeLib;
using DBWedgeLib.Infrastructure;
using DBWedgeLib.Models;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.Extensions.DependencyInjection;
using OpenQA.Selenium;
using OpenQA.Selenium.Chrome;
using OpenQA.Selenium.Support.UI;
using Xunit;

namespace DBWedge.Tests
{
    /// <summary>The endpoint list page in headless Chromium, against the web app as it starts.</summary>
    public class PageTests
    {
        [Fact]
        public void The_page_lists_the_endpoints_and_its_controls_change_them_for_good()
        {
            // The settings file goes in a new temp folder, so the app starts without one and
            // builds its default endpoint list.
            var settingsFile = Path.Combine(Directory.CreateTempSubdirectory().FullName, "settings.dat");
            using var app = new WebApplicationFactory<Program>().WithWebHostBuilder(host => host
                .UseSetting("SettingsFile", settingsFile)
                .UseSetting("ServerUrl", "ws://127.0.0.1:1/")
                .UseSetting("urls", $"http://127.0.0.1:{Backend.FreePort()}"));
            // Kestrel makes the factory listen on the "urls" port, so an outside browser can reach
            // the app.
            app.UseKestrel();
            app.StartServer();
            var wedge = app.Services.GetRequiredService<IDBWedge>();
            var options = new ChromeOptions { BinaryLocation = "/usr/bin/chromium" };
            options.AddArguments("--headless", "--no-sandbox", "--disable-gpu", "--disable-quic", "--no-first-run", "--disable-background-networking",
                "--disable-component-update", "--disable-sync", "--window-size=1200,2000", "--user-data-dir=" + Directory.CreateTempSubdirectory().FullName);
            using var browser = new ChromeDriver(ChromeDriverService.CreateDefaultService("/usr/bin/chromedriver"), options);
            var wait = new WebDriverWait(browser, TimeSpan.FromSeconds(15));
            // A list that is drawn again replaces its elements, so a lookup made while the list is
            // changing can go stale; the wait ignores that and polls again.
            wait.IgnoreExceptionTypes(typeof(StaleElementReferenceException));
            // Returns the ids of the direct children of .sink-list in page order; a script that
            // returns a JavaScript array comes back as a read-only collection of objects.
            string[] Shown() => ((System.Collections.ObjectModel.ReadOnlyCollection<object>)browser.ExecuteScript(
                "return Array.from(document.querySelectorAll('.sink-list > [id]')).map(e => e.id)")).Cast<string>().ToArray();
            string[] Saved() => wedge.GetDataSinks().Select(s => s.Id).ToArray();
            IWebElement Entry(string id) => browser.FindElement(By.Id(id));
            void Click(string id, string control) => Entry(id).FindElement(By.CssSelector(control)).Click();

            browser.Navigate().GoToUrl(app.ClientOptions.BaseAddress);
            // The page draws its list after the page loads, so the test waits until the shown
            // order matches the service's order exactly.
            wait.Until(_ => Shown().SequenceEqual(Saved()));
            Assert.True(browser.FindElement(By.CssSelector("#sinks .configured")).Displayed);
            Assert.False(browser.FindElement(By.CssSelector("#sinks .not-configured")).Displayed);
            // The list mixes groups and endpoints; the entry for a group carries the sinkGroup
            // class.
            Assert.Contains("sinkGroup", Entry("defaultSinkGroup").GetAttribute("class"));
            Assert.Equal("Demo Database (Microsoft Access)", Entry("demoDbV1_5").FindElement(By.CssSelector(".sink-name")).GetAttribute("value"));
            Assert.Contains("paused", Entry("demoMaintenanceDbV2_2_0").GetAttribute("class"));

            // Add an ODBC endpoint, then edit, pause and resume it.
            browser.FindElement(By.CssSelector("#sinks .add-sink a")).Click();
            // The first click opens the add menu and the second picks the ODBC kind.
            browser.FindElement(By.CssSelector(".add-sink-odbc a")).Click();
            // Waits until the new endpoint is both saved and shown; the test expects 18 entries at
            // that point.
            wait.Until(_ => Shown().Length == Saved().Length && Saved().Length == 18);
            // The new endpoint is appended to the end of the list, so its id is the last one
            // shown.
            var added = Shown().Last();
            Assert.Equal("ODBC", wedge.GetDataSinks().Last().Type);
            Click(added, ".expand");
            // Pressing Tab moves focus out of the field, which fires its change event; the waits
            // below then poll the saved endpoint, not the field.
            Entry(added).FindElement(By.CssSelector(".sink-name")).SendKeys("Scans" + Keys.Tab);
            Entry(added).FindElement(By.CssSelector(".sink-connectionString")).SendKeys("Driver=SQLite3" + Keys.Tab);
            wait.Until(_ => wedge.GetDataSinks().Last() is DBWedgeLib.Models.DataSinks.OdbcDataSinkData odbc && odbc.Name == "Scans" && odbc.ConnectionString == "Driver=SQLite3");
            // The pause control toggles, so the first click pauses the endpoint and the second
            // click resumes it. Each wait checks both the saved flag and the paused class.
            Click(added, ".pause");
            wait.Until(_ => wedge.GetDataSinks().Last().IsPaused && Entry(added).GetAttribute("class").Contains("paused"));
            Click(added, ".pause");
            wait.Until(_ => !wedge.GetDataSinks().Last().IsPaused && !Entry(added).GetAttribute("class").Contains("paused"));

            // Remove it: cancel first, then confirm; a group goes with the endpoints below it.
            Click(added, ".remove");
            // Cancel must close the confirm box and leave the endpoint in both lists.
            Click(added, ".cancel");
            Assert.False(Entry(added).FindElement(By.CssSelector(".remove-wrapper")).Displayed);
            Click(added, ".remove");
            Click(added, ".confirm");
            wait.Until(_ => !Saved().Contains(added) && !Shown().Contains(added));
            Click("demoInventoryGroupV2_2_0", ".remove");
            // confirm-all removes the group and the endpoints under it, up to the next group. The
            // wait checks that demoInventoryDbV2_0_1 is gone while the next group,
            // demoEventsGroupV2_2_0, stays.
            Click("demoInventoryGroupV2_2_0", ".confirm-all");
            wait.Until(_ => !Saved().Contains("demoInventoryGroupV2_2_0") && !Saved().Contains("demoInventoryDbV2_0_1") && Saved().Contains("demoEventsGroupV2_2_0") && Shown().SequenceEqual(Saved()));

            // Move an endpoint above the first one by its handle.
            browser.ExecuteScript(@"
                var moved = document.getElementById(arguments[0]), target = document.getElementById(arguments[1]), data = new DataTransfer();
                moved.querySelector('.moveHandle').dispatchEvent(new MouseEvent('mousedown', { bubbles: true }));
                moved.dispatchEvent(new DragEvent('dragstart', { bubbles: true, dataTransfer: data }));
                target.dispatchEvent(new DragEvent('drop', { bubbles: true, dataTransfer: data, clientY: target.getBoundingClientRect().top + 1 }));",
                "demoEventsDbV2_0_1", "demoDbV1_5");
            // The drop lands one pixel below the target's top edge, so the moved endpoint goes
            // above it. Index 0 keeps its entry, the moved endpoint takes index 1, and demoDbV1_5
            // moves down to index 2.
            wait.Until(_ => Saved()[1] == "demoEventsDbV2_0_1" && Saved()[2] == "demoDbV1_5" && Shown().SequenceEqual(Saved()));

            // An endpoint's error shows until it is cleared.
            app.Services.GetRequiredService<IChangeNotifier>().TriggerErrorLogEntry(this, new LogArgs { AffectedId = "demoDbV1_5", Message = "no such table" });
            wait.Until(_ => Entry("demoDbV1_5").FindElement(By.CssSelector(".error")).Text == "no such table");
            Click("demoDbV1_5", ".clear");
            // After clear, the .error element stays in place but its text is empty.
            wait.Until(_ => Entry("demoDbV1_5").FindElement(By.CssSelector(".error")).Text == "");

            // The file location box shows the endpoint's FileLocation.
            Click("demoDbV1_5", ".fileLocation");
            var box = browser.FindElement(By.Id("fileLocationContainer"));
            Assert.True(box.Displayed);
            // The box shows the saved FileLocation of the endpoint whose button was clicked.
            Assert.Equal(wedge.GetDataSinks().Single(s => s.Id == "demoDbV1_5").FileLocation, browser.FindElement(By.Id("fileLocation")).GetAttribute("value"));
            box.FindElement(By.CssSelector(".notificationClose")).Click();
            Assert.False(box.Displayed);

            // Reads the file again with a new WedgeSettings, so the check rests on what reached
            // the disk and not on the settings held in memory.
            var saved = new EncryptedSettings<WedgeSettings>(new WedgeSettings(), settingsFile).Value;
            Assert.Equal(Saved(), saved.DataSinks.Select(s => s.Id));
        }
    }
}
