/*
 * Checks three sets of rules that the endpoint jobs rest on. The first is the action match in
 * PublishMessage, taken from the backend's registered messages. The second is how
 * CommandLineHelper splits and quotes command lines. The third is how the JSON converter picks an
 * endpoint subtype from its type name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DBWedgeLib.Helper;
using DBWedgeLib.Messages;
using DBWedgeLib.Models.DataSinks;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json;
using Xunit;

namespace DBWedge.Tests
{
    /// <summary>The rules the endpoint jobs rest on.</summary>
    public class RuleTests
    {
        /// <summary>
        /// Supported actions are a list split by semicolons and spaces, and required actions come
        /// in as a list. Each required action must be supported, and the match is case-sensitive:
        /// "Print" fails. An endpoint with actions needs at least one, so an empty list fails
        /// against "print; label". No supported actions match only an empty list.
        /// </summary>
        [Theory]
        [InlineData("print; label", "print", true)]
        [InlineData("print; label", "label,print", true)]
        [InlineData("print; label", "scan", false)]
        [InlineData("print; label", "Print", false)]
        [InlineData("print; label", "", false)]
        [InlineData(null, "", true)]
        [InlineData(null, "print", false)]
        public void Required_actions_must_all_be_supported_and_an_endpoint_with_actions_needs_one(string supported, string required, bool expected)
        {
            // The using disposes the backend's service provider when the test ends.
            using var backend = new Backend().Services;
            var publish = backend.GetServices<IMessage>().OfType<PublishMessage>().Single();
            // RemoveEmptyEntries turns "" into an empty list, not a list holding one empty string.
            var actions = required.Split(',', StringSplitOptions.RemoveEmptyEntries).ToList();

            Assert.Equal(expected, publish.RequiredActionsSupported(new OdbcDataSinkData { SupportedActions = supported }, actions));
        }

        /// <summary>
        /// Runs of spaces count as one break, and double quotes group words. A quote inside a token
        /// stays as it is. A backslash-quote inside quotes gives a quote. "^^" gives one caret and
        /// a single caret is dropped, so "a^b" becomes "ab". A closing quote is not needed.
        /// </summary>
        [Theory]
        [InlineData("a b  c", new[] { "a", "b", "c" })]
        [InlineData("\"a b\" c", new[] { "a b", "c" })]
        [InlineData("a\"b", new[] { "a\"b" })]
        [InlineData("\"say \\\"hi\\\"\" x", new[] { "say \"hi\"", "x" })]
        [InlineData("a^^b a^b", new[] { "a^b", "ab" })]
        [InlineData("\"\"", new[] { "" })]
        [InlineData("\"a b", new[] { "a b" })]
        public void SplitArgs_splits_on_spaces_outside_quotes(string commandLine, string[] expected)
        {
            Assert.Equal(expected, CommandLineHelper.SplitArgs(commandLine));
        }

        [Fact]
        public void EscapeParameter_quotes_the_value_and_escapes_inner_quotes()
        {
            Assert.Equal("\"a \\\"b\\\" c\"", CommandLineHelper.EscapeParameter("a \"b\" c"));
            // Splitting the escaped value gives back the one original argument.
            Assert.Equal(new[] { "a \"b\" c" }, CommandLineHelper.SplitArgs(CommandLineHelper.EscapeParameter("a \"b\" c")));
        }

        [Fact]
        public void Converter_picks_the_endpoint_type_and_reads_the_old_RequiredActions_name()
        {
            // The type key is read as either "type" or "Type". The old RequiredActions name fills
            // SupportedActions only when SupportedActions is missing: the SCRIPT entry keeps
            // "label".
            var sinks = JsonConvert.DeserializeObject<List<DataSinkData>>(@"[
                { ""type"": ""ODBC"", ""Id"": ""o"", ""SQLStatement"": ""SELECT 1"", ""RequiredActions"": ""print"" },
                { ""Type"": ""SCRIPT"", ""Id"": ""s"", ""Script"": ""run"", ""SupportedActions"": ""label"", ""RequiredActions"": ""print"" },
                { ""type"": ""GROUP"", ""Id"": "" "" },
                { ""type"": ""odbc"", ""Id"": ""x"" },
                { ""Id"": ""untyped"" }]");

            var odbc = Assert.IsType<OdbcDataSinkData>(sinks[0]);
            Assert.Equal(("SELECT 1", "print"), (odbc.SQLStatement, odbc.SupportedActions));
            var script = Assert.IsType<ScriptingDataSinkData>(sinks[1]);
            Assert.Equal(("run", "label"), (script.Script, script.SupportedActions));
            Assert.IsType<GroupDataSinkData>(sinks[2]);
            // A blank Id such as " " is replaced by a new GUID.
            Assert.True(Guid.TryParse(sinks[2].Id, out _));
            // Type names match by case, so "odbc" falls back to the base DataSinkData, and so does
            // an entry with no type.
            Assert.Equal(typeof(DataSinkData), sinks[3].GetType());
            Assert.Equal((typeof(DataSinkData), "untyped"), (sinks[4].GetType(), sinks[4].Id));
        }
    }
}
