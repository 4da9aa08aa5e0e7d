/*
 * Sends one device message to an ODBC database and reports the outcome. ExecuteStatement checks
 * the settings and opens a connection, then either runs the configured SQL unchanged or has
 * BuildSqlStatement swap each placeholder for a positional "?". BuildSqlStatement binds values in
 * that same order, using AddOdbcParameter for data fields. ExecuteOdbcCommand runs the command and
 * turns any result set into JSON feedback. Failures are logged, sent through the shared change
 * notifier as feedback and error log entries, and mapped to a true or false result, while
 * GetTables and GetColumns read schema metadata over their own connections for setup.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.Odbc;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using DBWedgeLib.Infrastructure;
using DBWedgeLib.Models.DataSinks;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using SharedCore.Models.Parameters;

namespace DBWedgeLib.DataSinks
{
    public class OdbcDataSink : DataSinkBase, IDataSink
    {
        /// <summary>
        /// Writes debug traces of each run, plus error details together with the message data that
        /// failed.
        /// </summary>
        private ILogger<OdbcDataSink> _logger;
        /// <summary>
        /// Carries both the feedback that goes back to the device and the error log entries; every
        /// result or failure path in this class reports through it.
        /// </summary>
        private IChangeNotifier _changeNotifier;

        /// <summary>
        /// Settings passed to the public methods must be of this type, otherwise they throw
        /// ArgumentException.
        /// </summary>
        public Type SettingsType => typeof(OdbcDataSinkData);

        public OdbcDataSink(ILogger<OdbcDataSink> logger, IChangeNotifier changeNotifier)
        {
            _logger = logger;
            _changeNotifier = changeNotifier;
        }

        /// <summary>
        /// Inserts all datafields into the configured table in the configured database
        /// </summary>
        /// <param name="settings">settings of the sink endpoint</param>
        /// <param name="messageParameters">dictionairy with key-value-pairs of datafields, and message api parameters</param>
        /// <exception cref="ArgumentException">settings is wrong type</exception>
        /// <exception cref="ArgumentException">ConnectionString is null or empty.</exception>
        /// <exception cref="ArgumentException">Table is null or empty.</exception>
        /// <exception cref="ArgumentNullException">messageParameters is null</exception>
        /// <exception cref="ArgumentException">Expected datafield not found in field collection</exception>
        /// <returns></returns>
        public bool ExecuteStatement(DataSinkData settings, MessageParameters messageParameters)
        {
            // Joins the text of every ODBC error, one per line, after stripping runs of two or
            // three bracketed groups; for example "[A][B] Bad column" becomes " Bad column". With
            // no listed errors the exception message is used as is.
            string BuildErrorMessage(OdbcException ex)
            {
                var msg = ex.Message;
                if (ex.Errors.Count > 0)
                {
                    msg = "";
                    foreach (OdbcError err in ex.Errors)
                    {
                        Regex regex = new Regex(@"(\[.*\]){2,3}");
                        string cleanedMessage = regex.Replace(err.Message, "");
                        msg = msg + cleanedMessage + "\n";
                    }

                    // Drops only the newline added after the last error.
                    msg = msg.TrimEnd('\n');
                }

                return msg;
            }

            if (!(settings is OdbcDataSinkData settingsOdbc))
            {
                throw new ArgumentException("settings is wrong type", nameof(settings));
            }

            if (string.IsNullOrEmpty(settingsOdbc.ConnectionString))
            {
                throw new ArgumentException("ConnectionString is null or empty.");
            }

            // Either a table or a SQL statement is enough to pass this check.
            if (string.IsNullOrEmpty(settingsOdbc.Table) && string.IsNullOrEmpty(settingsOdbc.SQLStatement))
            {
                throw new ArgumentException("Table is null or empty.");
            }

            if (messageParameters == null)
            {
                throw new ArgumentNullException(nameof(messageParameters));
            }

            var dataToInsert = messageParameters.Data;

            _logger.LogDebug("Executing endpoint - " + settingsOdbc.Name);

            //Executing message
            using (var con = new OdbcConnection(settingsOdbc.ConnectionString))
            {
                con.Open();
                OdbcCommand cmd = con.CreateCommand();
                // Without field data the configured SQL runs verbatim and no placeholders are
                // bound; with data, CommandText stays empty so the statement is built inside the
                // try below.
                if (dataToInsert == null)
                {
                    cmd.CommandText = settingsOdbc.SQLStatement;
                }

                _logger.LogDebug("Generated SQL: " + cmd.CommandText);
                try
                {
                    // An empty CommandText is the signal that placeholders must still be replaced
                    // and bound.
                    if (string.IsNullOrEmpty(cmd.CommandText))
                    {
                        BuildSqlStatement(messageParameters, settingsOdbc, dataToInsert, cmd);
                    }

                    // The value returned here is the overall success flag: true when a result set
                    // came back or when at least one row was affected.
                    return ExecuteOdbcCommand(settings, messageParameters, cmd);
                }
                catch (OdbcException ex)
                {
                    _logger.LogError(ex, "Error executing sink '" + settings.Name + "' with data from device '" +
                                         messageParameters.Device?.DisplayName + "' (Device ID: " +
                                         messageParameters.Device?.DeviceId + ")");
                    var dataJson = "Data: " + JsonConvert.SerializeObject(messageParameters.Data);
                    // Caps the logged data, so an 8000-character string keeps its first 5001
                    // characters followed by " ...".
                    if (dataJson.Length > 5000)
                    {
                        dataJson = dataJson.Remove(5001) + " ...";
                    }

                    if (messageParameters.Actions?.Count > 0)
                    {
                        dataJson = dataJson + "\nActions: " + string.Join("; ", messageParameters.Actions);
                    }

                    _logger.LogError(dataJson);
                    // Both flags start at their defaults, so an error outside the ranges below, or
                    // an exception with several errors, is reported as a full insert error tied to
                    // this sink.
                    bool createSourceErrorLogEntry = true;
                    bool logOnly = false;
                    if (ex.Errors.Count == 1)
                    {
                        // OdbcError with error number between 55000 and 55999 inclusive are connection errors
                        if (ex.Errors[0].NativeError >= 55000 && ex.Errors[0].NativeError <= 55999)
                        {
                            // Connection errors are sent as INFO feedback without a code, and
                            // their log entry is not tied to the sink's Id.
                            createSourceErrorLogEntry = false;
                            logOnly = true;
                        }

                        // OdbcError with error number between 56000 and 56999 inclusive are SQL syntax errors
                        else if (ex.Errors[0].NativeError >= 56000 && ex.Errors[0].NativeError <= 56999)
                        {
                            // Syntax errors still give ERROR feedback and a false result, but
                            // their log entry carries no AffectedId.
                            createSourceErrorLogEntry = false;
                        }
                    }

                    string feedbackType = logOnly ? "INFO" : "ERROR";
                    string err = BuildErrorMessage(ex);
                    _changeNotifier.TriggerSendFeedback(this,
                        new FeedbackParameters()
                        {
                            Type = "FEEDBACK",
                            FeedbackType = feedbackType,
                            FeedbackData = err,
                            Code = logOnly ? null : "SDBC-INSERTERROR-001",
                            Source = settingsOdbc.Name,
                            Device = messageParameters.Device,
                            UUID = messageParameters.UUID
                        });

                    // An error log entry is written for every ODBC failure; only its AffectedId
                    // depends on the error class.
                    _changeNotifier.TriggerErrorLogEntry(this, new LogArgs()
                    {
                        AffectedId = createSourceErrorLogEntry ? settings.Id : null, Source = settings.Name,
                        Message = err
                    });
                    // A connection error counts as handled, so the caller gets true even though
                    // nothing was written.
                    if (logOnly)
                    {
                        return true;
                    }

                    return false;
                }
                catch (Exception ex)
                {
                    _logger.LogError(ex, "Error executing sink '" + settings.Name + "' with data from device '" +
                                         messageParameters.Device?.DisplayName + "' (Device ID: " +
                                         messageParameters.Device?.DeviceId + ")");
                    var dataJson = "Data: " + JsonConvert.SerializeObject(messageParameters.Data);
                    if (dataJson.Length > 5000)
                    {
                        dataJson = dataJson.Remove(5001) + " ...";
                    }

                    if (messageParameters.Actions?.Count > 0)
                    {
                        dataJson = dataJson + "\nActions: " + string.Join("; ", messageParameters.Actions);
                    }

                    _logger.LogError(dataJson);

                    var msg = ex.Message;
                    // AddOdbcParameter puts the fieldname entry on the exception when a field
                    // carries a SaveError, so this prefix names the field that failed.
                    if (!string.IsNullOrEmpty(ex.Data["fieldname"] as string))
                    {
                        msg = "Saving image for field " + (ex.Data["fieldname"] as string) + " failed. \n" + msg;
                    }

                    _changeNotifier.TriggerSendFeedback(this, new FeedbackParameters()
                    {
                        Type = "FEEDBACK",
                        FeedbackType = "ERROR",
                        FeedbackData = msg,
                        Code = "SDBC-INSERTERROR-001",
                        Source = settingsOdbc.Name,
                        Device = messageParameters.Device,
                        UUID = messageParameters.UUID
                    });
                    // Any non-ODBC failure, including a missing placeholder field or a second form
                    // query action, is tied to this sink's Id and returns false.
                    _changeNotifier.TriggerErrorLogEntry(this,
                        new LogArgs()
                            {AffectedId = settings.Id, Source = settings.Name, Message = msg});

                    return false;
                }
            }
        }

        /// <summary>
        /// Runs the command once and decides the success value: a result set always counts as
        /// success, otherwise success means at least one affected row. Zero affected rows, for
        /// example an UPDATE that matches nothing, gives false.
        /// </summary>
        private bool ExecuteOdbcCommand(DataSinkData settings, MessageParameters messageParameters, OdbcCommand cmd)
        {
            using (var reader = cmd.ExecuteReader())
            {
                if (reader.FieldCount > 0)
                {
                    // A sink acts as a form query only when its SupportedActions start with
                    // "formQuery_", compared case-insensitively.
                    var isFormQueryCommand = !string.IsNullOrWhiteSpace(settings.SupportedActions) &&
                                             settings.SupportedActions.StartsWith("formQuery_",
                                                 StringComparison.OrdinalIgnoreCase);
                    var dataList = new List<List<string>>();
                    var rowIndex = 0;

                    // Build rows and cells
                    foreach (IDataRecord record in reader)
                    {
                        // Each record becomes one list of strings, with every value converted
                        // using the invariant culture so numbers and dates do not depend on the
                        // machine's locale.
                        dataList.Add(new List<string>());
                        // Add rowname if used as FormQuery-Sink
                        if (isFormQueryCommand)
                        {
                            // Row labels start at one, so the first record gets "row1" and the
                            // second "row2".
                            rowIndex++;
                            dataList.Last().Add("row" + rowIndex);
                        }

                        for (int i = 0; i < record.FieldCount; i++)
                        {
                            dataList.Last().Add(Convert.ToString(record.GetValue(i), CultureInfo.InvariantCulture));
                        }
                    }

                    // Add header (column names)
                    if (isFormQueryCommand || dataList.Count > 1 || reader.FieldCount > 1)
                    {
                        // The header row is left out only for a plain result of at most one row
                        // and one column, so a single scalar such as 42 is sent as [["42"]], while
                        // two columns or two rows get column names in front. dataList.Count is
                        // checked before the header is inserted.
                        dataList.Insert(0, new List<string>());
                        // Add column-name for header-row if used FormQUery-Sink
                        if (isFormQueryCommand)
                        {
                            dataList.First().Add("columnNames");
                        }

                        for (int i = 0; i < reader.FieldCount; i++)
                        {
                            dataList.First().Add(reader.GetName(i));
                        }
                    }

                    string feedbackType = "QUERYRESULT";
                    // Rows are serialized as a JSON array of string arrays, with the header first
                    // when present.
                    string feedbackData = JsonConvert.SerializeObject(dataList);
                    if (isFormQueryCommand)
                    {
                        // Only a single action may be configured for a form query sink;
                        // ExecuteStatement catches this throw and sends it as ERROR feedback.
                        if (settings.SupportedActions.Contains(";"))
                        {
                            throw new Exception("Only one form query action per endpoint allowed");
                        }

                        feedbackType = "FORMQUERYRESULT";
                        // The action name after the prefix keys the result, so "formQuery_Orders"
                        // produces { "Orders" : [...] }.
                        var formQueryName = settings.SupportedActions.Replace("formQuery_", "");
                        feedbackData = "{ \"" + formQueryName + "\" : " + feedbackData + " }";
                    }

                    // A form query always answers, even with no rows, so the device still gets the
                    // header; plain queries send feedback only when rows exist.
                    if (reader.HasRows || isFormQueryCommand)
                    {
                        var feedback = new FeedbackParameters()
                        {
                            Type = "FEEDBACK",
                            FeedbackType = feedbackType,
                            FeedbackData = feedbackData,
                            Source = settings.Name,
                            Device = messageParameters.Device,
                            UUID = messageParameters.UUID
                        };

                        _changeNotifier.TriggerSendFeedback(this, feedback);
                    }
                    // Counts as success whenever the command returned columns, even with zero
                    // rows.
                    return true;
                }

                // Without a result set, success depends on affected rows, so 0 yields false.
                return reader.RecordsAffected != 0;
            }
        }

        /// <summary>
        /// Turns the configured SQL into a positional ODBC command. Each placeholder match becomes
        /// "?" and gets one parameter, added in the order the matches occur, because ODBC binds "?"
        /// by position rather than by name. Reordering or skipping a parameter would shift every
        /// later value into the wrong column.
        /// </summary>
        private static void BuildSqlStatement(MessageParameters messageParameters, OdbcDataSinkData settingsOdbc,
    List<DataParameters> dataToInsert, OdbcCommand cmd)
        {
            var regex = new Regex(_placeholderPattern);

            // Matches are taken from the original statement, before replacement, so their text can
            // still be recognised in the switch below.
            var matches = regex.Matches(settingsOdbc.SQLStatement);

            // Replace known placeholders with OLEDB placeholders - ({keyword}) with "?"
            cmd.CommandText = regex.Replace(settingsOdbc.SQLStatement, "?");

            // add parameters in the order of expected appearance
            foreach (var match in matches)
            {
                switch (match.ToString())
                {
                    // The whole field list is stored as one JSON string.
                    case _allIdentifier:
                        string all = JsonConvert.SerializeObject(dataToInsert);
                        OdbcType allType = OdbcType.NVarChar;
                        // On a connection whose DataSource is "ACCESS", strings of 255 characters
                        // or more are bound as Text instead of NVarChar. A 300-character value
                        // becomes Text and a 100-character one stays NVarChar; the same rule
                        // repeats for the other string parameters below.
                        if (cmd.Connection.DataSource == "ACCESS")
                        {
                            if ((all ?? string.Empty).Length >= 255)
                            {
                                allType = OdbcType.Text;
                            }
                        }

                        var allSqlParameter = new OdbcParameter("ALL", allType)
                        {
                            Value = all
                        };
                        cmd.Parameters.Add(allSqlParameter);
                        break;
                    case _deviceIdIdentifier:
                        OdbcType devIdType = OdbcType.NVarChar;
                        if (cmd.Connection.DataSource == "ACCESS")
                        {
                            if ((messageParameters.Device?.DeviceId ?? string.Empty).Length >= 255)
                            {
                                devIdType = OdbcType.Text;
                            }
                        }

                        // With no device the value is null, and the length check above treats it
                        // as an empty string.
                        var deviceIdSqlParameter =
                            new OdbcParameter("DEVICEID", devIdType) {Value = messageParameters.Device?.DeviceId};
                        cmd.Parameters.Add(deviceIdSqlParameter);
                        break;
                    case _deviceNameIdentifier:
                        OdbcType devNameType = OdbcType.NVarChar;
                        if (cmd.Connection.DataSource == "ACCESS")
                        {
                            if ((messageParameters.Device?.DisplayName ?? string.Empty).Length >= 255)
                            {
                                devNameType = OdbcType.Text;
                            }
                        }

                        var deviceNameSqlParameter = new OdbcParameter("DEVICENAME", devNameType)
                            {Value = messageParameters.Device?.DisplayName};
                        cmd.Parameters.Add(deviceNameSqlParameter);
                        break;
                    case _sendTimeIdentifier:
                    // Send time and acquisition time both bind the message timestamp.
                    case _aquisitionTimeIdentifier:
                        var timestampSqlParameter = new OdbcParameter("ACQUISITIONTIME", OdbcType.DateTime)
                        {
                            Value = messageParameters.Timestamp
                        };
                        cmd.Parameters.Add(timestampSqlParameter);
                        break;
                    case _receiveTimeIdentifier:
                        // Receive time is the local machine time taken while the statement is
                        // built, not a value from the message.
                        var receivetime = DateTime.Now;
                        // Set milliseconds to 0 to match the way OLEDB truncates 
                        receivetime = receivetime.AddTicks(-(receivetime.Ticks % TimeSpan.TicksPerSecond));
                        // For example, 12:00:05.678 is bound as 12:00:05.000, since the ticks past
                        // the last whole second were subtracted.
                        var receiveSqlParameter = new OdbcParameter("RECEIVETIME", OdbcType.DateTime)
                        {
                            Value = receivetime
                        };
                        cmd.Parameters.Add(receiveSqlParameter);
                        break;
                    case _requiredActionIdentifier:
                        OdbcType actionType = OdbcType.NVarChar;
                        if (cmd.Connection.DataSource == "ACCESS")
                        {
                            if ((messageParameters.Actions?.ElementAtOrDefault(0) ?? string.Empty).Length >= 255)
                            {
                                actionType = OdbcType.Text;
                            }
                        }

                        // Only the first action is bound; with no actions the parameter is an
                        // empty string.
                        var actionSqlParameter = new OdbcParameter("ACTION", actionType)
                        {
                            Value = messageParameters.Actions?.ElementAtOrDefault(0) ?? string.Empty
                        };
                        cmd.Parameters.Add(actionSqlParameter);
                        break;
                    default:
                        // A placeholder names a data field by wrapping its name in percent signs,
                        // compared case-insensitively, so "%weight%" matches a field named
                        // "Weight". Two fields matching the same placeholder make SingleOrDefault
                        // throw InvalidOperationException.
                        var field = dataToInsert
                            .Where(e =>
                                string.Equals("%" + e.Name + "%", match.ToString(), StringComparison.OrdinalIgnoreCase))
                            .SingleOrDefault();
                        // An unmatched placeholder aborts the whole statement, and
                        // ExecuteStatement reports the ArgumentException as an insert error.
                        if (field == null)
                        {
                            throw new ArgumentException("Expected datafield not found in field collection: " +
                                                        match.ToString());
                        }

                        AddOdbcParameter(cmd, field);
                        break;
                }
            }
        }

        /// <summary>
        /// Binds one data field by its DataType: date and time types as DateTime, numbers as double
        /// where they parse, and everything else as a string.
        /// </summary>
        private static void AddOdbcParameter(OdbcCommand cmd, DataParameters field)
        {
            // A field whose save already failed stops the statement; the field name is attached so
            // ExecuteStatement can say which field failed.
            if (field.SaveError != null)
            {
                field.SaveError.Data.Add("fieldname", field.Name);
                throw field.SaveError;
            }

            switch (field.DataType)
            {
                case "text/x.time":
                case "text/x.date":
                case "text/x.datetime":
                    var dateTimeSqlParameter = new OdbcParameter(field.Name, OdbcType.DateTime) {Value = field.Value};
                    cmd.Parameters.Add(dateTimeSqlParameter);
                    break;
                case "text/x.number":
                    try
                    {
                        // Parsing uses the invariant culture, so "3.5" becomes 3.5, while text
                        // that is not a number, such as "n/a", falls back to the raw string value.
                        var doubleValue = Convert.ToDouble(field.Value, CultureInfo.InvariantCulture);
                        cmd.Parameters.AddWithValue(field.Name, doubleValue);
                    }
                    catch (Exception ex) when (ex is FormatException || ex is OverflowException)
                    {
                        cmd.Parameters.AddWithValue(field.Name, field.Value);
                    }

                    break;
                default:
                    // Uses the same 255-character rule as BuildSqlStatement.
                    OdbcType fieldType = OdbcType.NVarChar;
                    if (cmd.Connection.DataSource == "ACCESS")
                    {
                        if ((field.Value ?? string.Empty).Length >= 255)
                        {
                            fieldType = OdbcType.Text;
                        }
                    }

                    var fieldSqlParameter = new OdbcParameter(field.Name, fieldType) {Value = field.Value};
                    cmd.Parameters.Add(fieldSqlParameter);
                    break;
            }
        }

        /// <summary>
        /// Returns names of tables in the database
        /// </summary>
        /// <param name="settings"></param>
        /// <returns></returns>
        /// <exception cref="ArgumentException">settings is wrong type</exception>
        /// <exception cref="ArgumentException">ConnectionString is null or empty.</exception>
        public IEnumerable<string> GetTables(DataSinkData settings)
        {
            if (!(settings is OdbcDataSinkData settingsOdbc))
            {
                throw new ArgumentException("settings is wrong type", nameof(settings));
            }

            if (string.IsNullOrEmpty(settingsOdbc.ConnectionString))
            {
                throw new ArgumentException("ConnectionString is null or empty.");
            }

            _logger.LogDebug("Getting Tables - " + settingsOdbc.Name);
            using (var con = new OdbcConnection(settingsOdbc.ConnectionString))
            {
                con.Open();
                // GetSchema fills a DataTable before the connection closes, so the deferred filter
                // and projection still run after the using block ends. Only rows whose TABLE_TYPE
                // is exactly "TABLE" are returned, which leaves out other types such as views.
                return con.GetSchema(OdbcMetaDataCollectionNames.Tables).Rows.Cast<DataRow>()
                    .Where(e => string.Compare(e["TABLE_TYPE"].ToString(), "TABLE", StringComparison.Ordinal) == 0)
                    .Select(e => e["TABLE_NAME"].ToString());
            }
        }

        /// <summary>
        /// Returns collumn names from configured table
        /// </summary>
        /// <param name="settings"></param>
        /// <returns></returns>
        /// <exception cref="ArgumentException">settings is wrong type or ConnectionString, or Table is null or empty.</exception>
        public IEnumerable<DataField> GetColumns(DataSinkData settings)
        {
            if (!(settings is OdbcDataSinkData settingsOdbc))
            {
                throw new ArgumentException("settings is wrong type", nameof(settings));
            }

            if (string.IsNullOrEmpty(settingsOdbc.ConnectionString))
            {
                throw new ArgumentException("ConnectionString is null or empty.");
            }

            if (string.IsNullOrEmpty(settingsOdbc.Table))
            {
                throw new ArgumentException("Table is null or empty.");
            }

            _logger.LogDebug("Getting Columns from Table " + settingsOdbc.Table);

            using (var con = new OdbcConnection(settingsOdbc.ConnectionString))
            {
                con.Open();
                // The restriction array fills only the third slot, the table name, and leaves
                // catalog and schema open. Columns whose TYPE_NAME is "COUNTER" are left out, and
                // as in GetTables the query runs over an already filled DataTable.
                return con.GetSchema(OdbcMetaDataCollectionNames.Columns, new string[] {null, null, settingsOdbc.Table})
                    .Rows.Cast<DataRow>()
                    .Where(e => string.Compare(e["TYPE_NAME"].ToString(), "COUNTER", StringComparison.Ordinal) != 0)
                    .Select(e => new DataField() {Name = e["COLUMN_NAME"].ToString()});
            }
        }

        /// <summary>
        /// Looks up the mapping whose source name equals the field name, ignoring case, and returns
        /// its target name; with no match the field's own name is kept. A missing mapping list
        /// throws ArgumentException, and two matching entries make SingleOrDefault throw.
        /// </summary>
        private string ApplyFieldMapping(OdbcDataSinkData settings, DataParameters field)
        {
            if (settings.FieldMapping == null)
            {
                throw new ArgumentException("FieldMapping is null");
            }

            var fieldMapping =
                settings.FieldMapping.Where(fieldMapping =>
                    string.Equals(fieldMapping.SourceFieldName, field.Name, StringComparison.OrdinalIgnoreCase));
            return fieldMapping.SingleOrDefault()?.TargetFieldName ?? field.Name;
        }
    }
}
