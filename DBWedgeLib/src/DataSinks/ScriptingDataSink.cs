/*
 * Runs a configured script for each received message. ExecuteStatement picks a host from the
 * settings. The command-line path fills percent placeholders with escaped message values, splits
 * the result into a program and its arguments, and waits for it to exit. Image fields arrive as
 * base64 and are written to temporary .jpg files whose paths go into the command line; those files
 * are deleted after the process ends. Standard output on success, or standard error on failure,
 * goes back to the sending device as feedback through the shared change notifier, and failures are
 * also logged.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Extensions.Logging;
using SharedCore.Models.Parameters;
using System.Text.RegularExpressions;
using Newtonsoft.Json;
using DBWedgeLib.Models.DataSinks;
using Medallion.Shell;
using DBWedgeLib.Helper;
using DBWedgeLib.Infrastructure;

namespace DBWedgeLib.DataSinks
{
    public class ScriptingDataSink : DataSinkBase, IDataSink
    {
        private ILogger<ScriptingDataSink> _logger;
        private IChangeNotifier _changeNotifier;

        /// <summary>
        /// Tells callers which settings class ExecuteStatement casts its settings argument to.
        /// </summary>
        public Type SettingsType => typeof(ScriptingDataSinkData);

        public ScriptingDataSink(ILogger<ScriptingDataSink> logger, IChangeNotifier changeNotifier)
        {
            _logger = logger;
            _changeNotifier = changeNotifier;
        }

        public bool ExecuteStatement(DataSinkData settings, MessageParameters parameters)
        {

            // The as cast yields null for any other settings type, and reading ScriptingHost then
            // throws NullReferenceException, so callers must pass ScriptingDataSinkData.
            var scriptingSettings = settings as ScriptingDataSinkData;

            switch (scriptingSettings.ScriptingHost)
            {
                case ScriptingHost.PowerShell:
                    return ExecutePowershell(scriptingSettings, parameters);
                case ScriptingHost.CommandLine:
                    return ExecuteCommandLine(scriptingSettings, parameters);
                default:
                    // for backwards compatibility default to command line
                    return ExecuteCommandLine(scriptingSettings, parameters);
            }
        }

        private bool ExecuteCommandLine(ScriptingDataSinkData scriptingSettings, MessageParameters parameters)
        {
            // split % values for command line execution
            var regex = new Regex(_placeholderPattern);
            // Matches are collected once from the unchanged script, and each case calls
            // string.Replace, which swaps every occurrence of that exact text, so a placeholder
            // repeated in the script is filled on its first match.
            var matches = regex.Matches(scriptingSettings.Script);

            // replace placeholders with data
            var script = scriptingSettings.Script;

            // Holds paths of temporary image files made below; they are deleted only after the
            // process has finished, so the script can still read them.
            var base64imagesToDelete = new List<string>();

            try
            {
                foreach (var match in matches)
                {
                    switch (match.ToString())
                    {
                        case _allIdentifier:
                            // The all-data placeholder gets the whole field list as one JSON string,
                            // escaped as a single argument.
                            script = script.Replace(match.ToString(), CommandLineHelper.EscapeParameter(JsonConvert.SerializeObject(parameters.Data)));
                            break;
                        case _deviceIdIdentifier:
                            script = script.Replace(match.ToString(), CommandLineHelper.EscapeParameter(parameters.Device?.DeviceId));
                            break;
                        case _deviceNameIdentifier:
                            script = script.Replace(match.ToString(), CommandLineHelper.EscapeParameter(parameters.Device?.DisplayName));
                            break;
                        case _sendTimeIdentifier:
                        case _aquisitionTimeIdentifier:
                            script = script.Replace(match.ToString(), CommandLineHelper.EscapeParameter(parameters?.Timestamp.ToString()));
                            break;
                        case _receiveTimeIdentifier:
                            var now = DateTime.Now; // truncate milliseconds
                            // Subtracting Ticks modulo TicksPerSecond drops the fraction of a second:
                            // at 10:15:30.734 the remainder is 7,340,000 ticks, leaving 10:15:30.000.
                            now = now.AddTicks(-(now.Ticks % TimeSpan.TicksPerSecond));
                            script = script.Replace(match.ToString(), CommandLineHelper.EscapeParameter(now.ToString()));
                            break;
                        case _requiredActionIdentifier:
                            // Only the first requested action is used; with a null or empty action
                            // list the placeholder becomes an empty string.
                            script = script.Replace(match.ToString(), CommandLineHelper.EscapeParameter(parameters.Actions?.ElementAtOrDefault(0) ?? string.Empty));
                            break;

                        default:
                            // Field names match placeholders without regard to case, so %Barcode% is
                            // filled from a field named barcode; SingleOrDefault throws
                            // InvalidOperationException if two fields differ only in case.
                            var data = parameters.Data.Where(e => string.Equals($"%{e.Name}%", match.ToString(), StringComparison.OrdinalIgnoreCase)).SingleOrDefault();
                            if (data == null)
                            {
                                // An unknown placeholder aborts the run before any process is started.
                                throw new ArgumentException($"Expected datafield not found in field collection: {match.ToString()}");
                            }

                            // A field that carries a save error rethrows that exception, so the script
                            // never runs with that field.
                            if (data.SaveError is Exception ex)
                            {
                                throw ex;
                            }
                            if (data.DataType == "image/jpeg")
                            {
                                // create a temporary image file that will be deleted after the shell script executes
                                var imageBytes = Convert.FromBase64String(data.Value);
                                // The temp name keeps its random stem and only its extension changes,
                                // so tmp4A2B.tmp becomes tmp4A2B.jpg.
                                string tempPath = Path.GetTempFileName();
                                string imagePath = tempPath.Replace(".tmp", ".jpg"); // Assign new file name. 
                                File.Move(tempPath, imagePath, true); // The empty .tmp file becomes the image file.
                                File.WriteAllBytes(imagePath, imageBytes); // Replace the file content.
                                // The script receives the file path instead of the base64 text, which
                                // keeps long image data out of the command line.
                                script = script.Replace(match.ToString(), CommandLineHelper.EscapeParameter(imagePath));
                                base64imagesToDelete.Add(imagePath);
                            }
                            else if (data.DataType == "image" && data.Value == "")
                            {
                                // Write empty value when image data is not in v2 format (aka. not scanned) to avoid exception being thrown
                                script = script.Replace(match.ToString(), CommandLineHelper.EscapeParameter(data.Value));
                            }
                            else
                            {
                                script = script.Replace(match.ToString(), CommandLineHelper.EscapeParameter(data.Value));
                            }
                            break;

                    }
                }

                // SplitArgs breaks the filled line into tokens; the first token is the program and the
                // rest are its arguments.
                IEnumerable<string> split = CommandLineHelper.SplitArgs(script);

                // ElementAt(0) throws ArgumentOutOfRangeException when the split yields no tokens.
                string processName = split.ElementAt(0);
                List<string> processArguments = split.Skip(1).ToList();


                // Blocking on Result waits until the process exits, so the output read below is
                // complete and the calling thread is held for the whole run.
                var result = Command.Run(processName, processArguments).Result;

                // In MedallionShell, Success means the process exited with code zero.
                if (result.Success)
                {
                    // Output that is empty or only whitespace sends no feedback.
                    if (!string.IsNullOrWhiteSpace(result.StandardOutput))
                    {
                        var feedbackParameters = new FeedbackParameters
                        {
                            Type = "FEEDBACK",
                            FeedbackType = "INFO",
                            FeedbackData = result.StandardOutput,
                            Source = scriptingSettings.Name,
                            Device = parameters.Device,
                            UUID = parameters.UUID
                        };
                        _changeNotifier.TriggerSendFeedback(this, feedbackParameters);
                    }
                }
                else
                {
                    // A failing script with empty standard error is neither logged nor reported; only
                    // the false return value signals it.
                    if (!string.IsNullOrWhiteSpace(result.StandardError))
                    {
                        var message = $"Script execution failed on {scriptingSettings.Name}: {result.StandardError}";
                        _logger.LogError(message);
                        _changeNotifier.TriggerErrorLogEntry(this, new LogArgs() { Message = message, Source = parameters.Device?.DisplayName });

                        var feedbackParameters = new FeedbackParameters
                        {
                            Type = "FEEDBACK",
                            FeedbackType = "ERROR",
                            FeedbackData = result.StandardError,
                            Code = "SDBC-INSERTERROR-001",
                            Source = scriptingSettings.Name,
                            Device = parameters.Device,
                            UUID = parameters.UUID
                        };
                        _changeNotifier.TriggerSendFeedback(this, feedbackParameters);
                    }
                }

                // The caller gets the exit status whether or not feedback was sent.
                return result.Success;
            }
            finally
            {
                // clean up leftover images from base64encoding, also when a later field or the run
                // failed
                foreach (string path in base64imagesToDelete)
                {
                    File.Delete(path);
                }
            }
        }

        private bool ExecutePowershell(ScriptingDataSinkData scriptingSettings, MessageParameters parameters)
        {
            // powershell
            var regex = new Regex(_placeholderPattern);
            var matches = regex.Matches(scriptingSettings.FileLocation);
            // The path is FileLocation with every placeholder removed and outer spaces trimmed, so
            // 'C:\s\run.ps1 %Barcode%' gives 'C:\s\run.ps1'.
            var scriptPath = regex.Replace(scriptingSettings.FileLocation, "").Trim();

            if (!File.Exists(scriptPath))
            {
                throw new InvalidOperationException("Script file does not exist");
            }
            // The command-line path fills the placeholders and answers with the script's output.
            var powershellSettings = new ScriptingDataSinkData
            {
                Name = scriptingSettings.Name,
                Script = "pwsh -NoProfile -NonInteractive -File " + CommandLineHelper.EscapeParameter(scriptPath) + " " + string.Join(" ", matches.Select(e => e.Value))
            };
            return ExecuteCommandLine(powershellSettings, parameters);
        }
    }
}
