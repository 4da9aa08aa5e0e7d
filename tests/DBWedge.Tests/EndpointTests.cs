/*
 * Checks how published data is routed to endpoints and what feedback comes back to the phone.
 * Endpoints are ODBC against a SQLite file, shell and PowerShell scripts, groups and paused
 * entries, with cases for named destinations, required actions, images and demo data. Each test
 * builds its endpoints and passes them to Backend.ConnectedWithPhone, which puts them in place of
 * the configured ones. It then publishes as phone d1 and waits for a given number of feedback
 * entries before checking feedback, rows or events. Publish returns once that many entries for the
 * message's UUID exist, so a count set too low checks only part of the answer.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using DBWedgeLib.DataSinks;
using DBWedgeLib.Infrastructure;
using DBWedgeLib.Models.DataSinks;
using Microsoft.Extensions.DependencyInjection;
using SharedCore.Models.Parameters;
using Xunit;

namespace DBWedge.Tests
{
    /// <summary>Scanned data published to the relay stand-in reaches the ODBC and script endpoints, and the answer comes back.</summary>
    public class EndpointTests
    {
        /// <summary>
        /// DataType defaults to text/plain; tests pass text/x.number, image/jpeg or text/x.demo to
        /// change how the wedge treats the value.
        /// </summary>
        private static DataParameters Item(string name, string value, string type = "text/plain") => new DataParameters { Name = name, Value = value, DataType = type };

        private static MessageParameters Message(params DataParameters[] data) => new MessageParameters { Data = data.ToList() };

        /// <summary>
        /// Writes the script into a fresh temporary folder and makes it executable for its owner so
        /// it can be run by path; File.SetUnixFileMode is not supported on Windows, so these script
        /// tests need a Unix host.
        /// </summary>
        private static string Script(string text, string extension = ".sh")
        {
            var path = Path.Combine(Directory.CreateTempSubdirectory().FullName, "script" + extension);
            File.WriteAllText(path, text);
            File.SetUnixFileMode(path, UnixFileMode.UserRead | UnixFileMode.UserWrite | UnixFileMode.UserExecute);
            return path;
        }

        [Fact]
        public async Task Odbc_insert_binds_data_fields_and_reserved_placeholders_in_order()
        {
            // qty and acquired have no declared type, so SQLite keeps whatever type the driver
            // binds; typeof(qty) later shows whether the number was bound as a real.
            var db = new Database("CREATE TABLE scans (qty, barcode TEXT, device TEXT, name TEXT, action TEXT, acquired, alldata TEXT)");
            // %barcode% takes the item named Barcode, so data placeholders match without regard to
            // case; the $-prefixed placeholders are filled by the wedge with device id, device
            // name, action, acquisition time and the whole message.
            var endpoint = db.Endpoint("Scans", "INSERT INTO scans VALUES (%Qty%, %barcode%, %$DEVICEID%, %$DEVICENAME%, %$ACTION%, %$ACQUISITIONTIME%, %$ALL%)", "store");
            await using var backend = await new Backend().ConnectedWithPhone(endpoint);
            // Longer than one 4096-byte fragment, with three-byte characters across its boundaries.
            var barcode = "4711" + new string('€', 3000);

            // Qty uses text/x.number, so its value 2.5 is expected to be bound as a number rather
            // than as text.
            var feedback = await backend.Publish(new MessageParameters
            {
                Data = new List<DataParameters> { Item("Barcode", barcode), Item("Qty", "2.5", "text/x.number") },
                Actions = new List<string> { "store" }
            });

            // Exactly one SUCCESS entry comes back, and its Source names the endpoint.
            Assert.Equal(("SUCCESS", "SDBC-SUCCESS-001", "Scans"), (feedback.Single().FeedbackType, feedback.Single().Code, feedback.Single().Source));
            var row = db.Rows("SELECT typeof(qty), qty, barcode, device, name, action, acquired IS NOT NULL, alldata FROM scans").Single();
            // SQLite returns the boolean acquired IS NOT NULL as a long, which is converted to int
            // so it equals 1. The expected device name is Phone d1 because Backend.Phone builds
            // names that way.
            Assert.Equal(new object[] { "real", 2.5, barcode, "d1", "Phone d1", "store", 1 }, row.Take(7).Select(v => v is long l ? (int)l : v));
            // The all-data column holds JSON that includes the full multi-fragment barcode,
            // showing no fragment boundary split or lost a character.
            Assert.Contains("\"value\":\"" + barcode + "\"", (string)row[7]);
        }

        [Fact]
        public async Task Odbc_select_answers_queryresult_and_a_form_query_formqueryresult()
        {
            // One product row with id 7 serves all three endpoints.
            var db = new Database("CREATE TABLE products (id TEXT, name TEXT, price TEXT)", "INSERT INTO products VALUES ('7', 'Pen', '1.5')");
            await using var backend = await new Backend().ConnectedWithPhone(
                db.Endpoint("Table", "SELECT name, price FROM products WHERE id = %Id%"),
                db.Endpoint("Price", "SELECT price FROM products WHERE id = %Id%"),
                db.Endpoint("Lookup", "SELECT name, price FROM products WHERE id = %Id%", "formQuery_lookup"));

            // Waits for four entries, then picks the Table and Price QUERYRESULT entries by
            // source. The two-column result starts with a header row, while the one-column Price
            // result comes back as data rows only.
            var feedback = await backend.Publish(Message(Item("Id", "7")), 4);
            Assert.Equal(@"[[""name"",""price""],[""Pen"",""1.5""]]", feedback.Single(f => f.Source == "Table" && f.FeedbackType == "QUERYRESULT").FeedbackData);
            Assert.Equal(@"[[""1.5""]]", feedback.Single(f => f.Source == "Price" && f.FeedbackType == "QUERYRESULT").FeedbackData);

            var message = Message(Item("Id", "7"));
            message.Actions = new List<string> { "formQuery_lookup" };
            // Two entries are awaited and the non-SUCCESS one is the form answer. It is keyed by
            // the name after formQuery_, and each row is led by a columnNames or row1 label.
            var formFeedback = (await backend.Publish(message, 2)).Single(f => f.FeedbackType != "SUCCESS");
            Assert.Equal("FORMQUERYRESULT", formFeedback.FeedbackType);
            Assert.Equal(@"{ ""lookup"" : [[""columnNames"",""name"",""price""],[""row1"",""Pen"",""1.5""]] }", formFeedback.FeedbackData);
        }

        [Fact]
        public async Task Odbc_errors_answer_error_feedback_and_an_error_log_entry_for_the_endpoint()
        {
            var db = new Database("CREATE TABLE scans (barcode TEXT)");
            // Broken fails inside the database because the table is missing; Unbound fails before
            // any SQL runs because no data item matches %Missing%.
            await using var backend = await new Backend().ConnectedWithPhone(
                db.Endpoint("Broken", "INSERT INTO missing VALUES (%Barcode%)"),
                db.Endpoint("Unbound", "INSERT INTO scans VALUES (%Missing%)"));
            var logs = new Seen<LogArgs>();
            backend.Wedge.LogEntry += logs.Add;

            // Two entries are awaited, one from each failing endpoint.
            var feedback = await backend.Publish(Message(Item("Barcode", "4711")), 2);

            var broken = feedback.Single(f => f.Source == "Broken");
            Assert.Equal(("ERROR", "SDBC-INSERTERROR-001"), (broken.FeedbackType, broken.Code));
            Assert.Contains("no such table", broken.FeedbackData);
            // Each failure also raises an error LogEntry whose AffectedId is the endpoint's id.
            Assert.Contains(logs.Items, l => l.IsError && l.AffectedId == "Broken");
            var unbound = feedback.Single(f => f.Source == "Unbound");
            Assert.Equal("Expected datafield not found in field collection: %Missing%", unbound.FeedbackData);
            Assert.Contains(logs.Items, l => l.IsError && l.AffectedId == "Unbound");
        }

        [Fact]
        public async Task Odbc_endpoint_reads_tables_and_columns()
        {
            var db = new Database("CREATE TABLE scans (barcode TEXT, qty REAL)", "CREATE VIEW recent AS SELECT * FROM scans");
            // No Connected call: reading the schema needs only the sink from the service provider,
            // not a relay, so DisposeAsync runs with Relay still null.
            await using var backend = new Backend();
            // The sink is found among all registered IDataSink services by its concrete type;
            // Single fails unless there is exactly one ODBC sink.
            var sink = backend.Services.GetServices<IDataSink>().OfType<OdbcDataSink>().Single();
            var endpoint = db.Endpoint("Scans", null);

            // The view recent is not in the expected list, so GetTables is expected to return
            // tables only.
            Assert.Equal(new[] { "scans" }, sink.GetTables(endpoint));
            // GetColumns reads the table named on the endpoint, so it is set first.
            endpoint.Table = "scans";
            Assert.Equal(new[] { "barcode", "qty" }, sink.GetColumns(endpoint).Select(c => c.Name));
        }

        [Fact]
        public async Task Command_line_script_gets_escaped_values_and_image_files_and_answers_its_output()
        {
            // The script prints both arguments and the byte count of the image file, so its output
            // shows exactly what the placeholders became.
            var script = Script("#!/bin/sh\necho \"code=$1\"\necho \"image=$2\"\nwc -c < \"$2\"\n");
            // For the command-line host the placeholders follow the script path inside the Script
            // string itself.
            var endpoint = new ScriptingDataSinkData { Id = "Script", Name = "Script", Script = script + " %Barcode% %Photo%" };
            await using var backend = await new Backend().ConnectedWithPhone(endpoint);
            // With an empty image path, the image file handed to the script must be gone after the
            // run, and so must a .tmp file of the same name.
            backend.Wedge.GetSettings().Options.imagePath = "";

            // Two entries are awaited and the script's output is the INFO one; the value with
            // inner quotes tests how the wedge escapes arguments.
            var feedback = (await backend.Publish(Message(Item("Barcode", "a \"quoted\" value"), Item("Photo", Convert.ToBase64String(new byte[] { 1, 2, 3, 4, 5 }), "image/jpeg")), 2)).Single(f => f.FeedbackType == "INFO");

            Assert.Equal("Script", feedback.Source);
            var lines = feedback.FeedbackData.Trim().Split('\n');
            // $1 holds the whole value with its quotes, so it was passed as one shell argument.
            Assert.Equal("code=a \"quoted\" value", lines[0]);
            Assert.EndsWith(".jpg", lines[1]);
            // Five bytes show the base64 value was decoded before the file was written.
            Assert.Equal("5", lines[2].Trim());
            Assert.False(File.Exists(lines[1].Substring("image=".Length)));
            Assert.False(File.Exists(Path.ChangeExtension(lines[1].Substring("image=".Length), ".tmp")));
        }

        [Fact]
        public async Task Failing_script_answers_its_standard_error()
        {
            // No placeholders, so the script gets no arguments; it writes to standard error and
            // exits with a non-zero code.
            var endpoint = new ScriptingDataSinkData { Id = "Script", Name = "Script", Script = Script("#!/bin/sh\necho \"went wrong\" >&2\nexit 3\n") };
            await using var backend = await new Backend().ConnectedWithPhone(endpoint);
            var logs = new Seen<LogArgs>();
            backend.Wedge.LogEntry += logs.Add;

            var feedback = (await backend.Publish(Message(Item("Barcode", "1")))).Single();

            // The feedback text is the script's standard error, trimmed of its trailing newline.
            Assert.Equal(("ERROR", "SDBC-INSERTERROR-001", "went wrong"), (feedback.FeedbackType, feedback.Code, feedback.FeedbackData.Trim()));
            Assert.Contains(logs.Items, l => l.IsError && l.Message.Contains("went wrong"));
        }

        [Fact]
        public async Task PowerShell_host_runs_the_script_file_with_the_placeholder_values()
        {
            // param binds the two arguments in the order they follow the file path.
            var script = Script("param($code, $device)\nWrite-Output \"$code from $device\"\n", ".ps1");
            // For the PowerShell host the file and its placeholder arguments go in FileLocation
            // instead of Script.
            var endpoint = new ScriptingDataSinkData { Id = "Ps", Name = "Ps", ScriptingHost = ScriptingHost.PowerShell, FileLocation = script + " %Barcode% %$DEVICENAME%" };
            await using var backend = await new Backend().ConnectedWithPhone(endpoint);

            var feedback = (await backend.Publish(Message(Item("Barcode", "4711")), 2)).Single(f => f.FeedbackType == "INFO");

            Assert.Equal("4711 from Phone d1", feedback.FeedbackData.Trim());
        }

        [Fact]
        public async Task Routing_skips_paused_endpoints_and_groups_and_follows_named_destinations()
        {
            var db = new Database("CREATE TABLE log (v TEXT)");
            // The group comes first and the paused endpoint B sits between A and C; neither may
            // answer or write a row.
            await using var backend = await new Backend().ConnectedWithPhone(
                new GroupDataSinkData { Id = "group", Name = "Group" },
                db.Endpoint("A", "INSERT INTO log VALUES ('A')"),
                db.Endpoint("B", "INSERT INTO log VALUES ('B')", paused: true),
                db.Endpoint("C", "INSERT INTO log VALUES ('C')"));

            // Two entries are awaited, and only A and C answer.
            var all = await backend.Publish(Message(Item("Barcode", "1")), 2);
            Assert.Equal(new[] { "A", "C" }, all.Select(f => f.Source).OrderBy(s => s));
            var named = Message(Item("Barcode", "1"));
            // The destination list is split on commas, and each name is trimmed and matched
            // without regard to case. An unknown name in the list is skipped once another name
            // matches, so only C runs.
            named.Options = "{\"destination\":\"nope, c \"}";
            Assert.Equal("C", (await backend.Publish(named)).Single().Source);
            // Rows so far: A and C from the first message and C again from the named one.
            Assert.Equal(new[] { "A", "C", "C" }, db.Rows("SELECT v FROM log").Select(r => (string)r[0]).OrderBy(v => v));

            var unknown = Message(Item("Barcode", "1"));
            unknown.Options = "{\"destination\":\"nope\"}";
            // When no destination name matches, one error entry names the missing destination.
            var notFound = (await backend.Publish(unknown)).Single();
            Assert.Equal(("SDBC-INSERTERROR-002", "Destination Endpoint 'nope' not found"), (notFound.Code, notFound.FeedbackData));
        }

        [Fact]
        public async Task Required_actions_choose_the_endpoint_or_say_why_none_ran()
        {
            var db = new Database("CREATE TABLE log (v TEXT)");
            // SupportedActions is a semicolon-separated list. Label is paused, so its action has
            // an endpoint that cannot run.
            await using var backend = await new Backend().ConnectedWithPhone(
                db.Endpoint("Print", "INSERT INTO log VALUES ('print')", "print; copy"),
                db.Endpoint("Label", "INSERT INTO log VALUES ('label')", "label", paused: true));
            // Sends one message with the single given action and returns the code of its only
            // feedback entry.
            async Task<string> Code(string action)
            {
                var message = Message(Item("Barcode", "1"));
                message.Actions = new List<string> { action };
                return (await backend.Publish(message)).Single().Code;
            }

            // copy is in Print's list, so Print runs and writes its row.
            Assert.Equal("SDBC-SUCCESS-001", await Code("copy"));
            // An action supported only by a paused endpoint gets a different code than an action
            // no endpoint supports.
            Assert.Equal("SDBC-ACTIONERROR-002", await Code("label"));
            Assert.Equal("SDBC-ACTIONERROR-001", await Code("scan"));
            // Once every endpoint is paused, or the list is empty, the no-endpoint code is
            // answered whatever the action.
            backend.Wedge.PauseDataSink(backend.Wedge.GetDataSinks()[0]);
            Assert.Equal("SDBC-INSERTERROR-003", await Code("scan"));
            backend.Wedge.SetDataSinks(new List<DataSinkData>());
            Assert.Equal("SDBC-INSERTERROR-003", await Code("copy"));
            // Only the copy message reached the database.
            Assert.Equal(new[] { "print" }, db.Rows("SELECT v FROM log").Select(r => (string)r[0]));
        }

        [Fact]
        public async Task Images_are_saved_to_the_image_folder_the_data_logged_and_the_device_counted()
        {
            var db = new Database("CREATE TABLE photos (path TEXT)");
            await using var backend = await new Backend().ConnectedWithPhone(db.Endpoint("Photos", "INSERT INTO photos VALUES (%Front%)"));
            var imageFolder = Directory.CreateTempSubdirectory().FullName;
            // The image folder is set after connecting, so the wedge reads it when data arrives.
            backend.Wedge.GetSettings().Options.imagePath = imageFolder;
            var received = new Seen<DataArgs>();
            backend.Wedge.DataReceived += received.Add;

            await backend.Publish(Message(Item("Front", Convert.ToBase64String(new byte[] { 9, 8, 7 }), "image/jpeg")));

            var path = (string)db.Rows("SELECT path FROM photos").Single()[0];
            Assert.Equal(imageFolder, Path.GetDirectoryName(path));
            // The file name is the item name, fourteen digits, 32 lowercase hex digits and .jpg,
            // and the placeholder value is the full path.
            Assert.Matches(@"^Front_\d{14}_[0-9a-f]{32}\.jpg$", Path.GetFileName(path));
            // The file holds the decoded bytes, not the base64 text.
            Assert.Equal(new byte[] { 9, 8, 7 }, File.ReadAllBytes(path));
            var data = received.Items.Single();
            // The event's Source is the device display name, and Encrypted is false for a plain
            // publish.
            Assert.Equal(("d1", "Phone d1", false), (data.DeviceId, data.Source, data.Encrypted));
            var device = backend.SavedSettings().Devices.Single();
            // The saved device counts one received message and records when it came.
            Assert.Equal((1, false), (device.TotalReceived, device.Encrypted));
            Assert.NotNull(device.LastReceived);
        }

        [Fact]
        public async Task Demo_data_runs_no_endpoint_and_is_answered_with_success()
        {
            var db = new Database("CREATE TABLE log (v TEXT)");
            await using var backend = await new Backend().ConnectedWithPhone(db.Endpoint("A", "INSERT INTO log VALUES ('A')"));

            // The text/x.demo type marks the item as demo data.
            var feedback = (await backend.Publish(Message(Item("Barcode", "1", "text/x.demo")))).Single();

            // Success is still answered with the endpoint as source, though nothing is written.
            Assert.Equal(("SUCCESS", "A"), (feedback.FeedbackType, feedback.Source));
            Assert.Empty(db.Rows("SELECT v FROM log"));
        }
    }
}
