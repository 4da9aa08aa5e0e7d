/*
 * Processes scanned data from a paired device: the JSON is parsed, decrypted when it carries
 * EncryptedData, optionally logged, counted against the stored device, and its JPEG items are
 * written to disk and replaced by file paths. The data then goes to every configured endpoint that
 * is not paused, not a group, matches any named destination and supports the requested actions.
 * Each endpoint that runs sends its own success or error feedback. When none ran, one feedback
 * explains why: destination not found, endpoint paused, no endpoints, or no endpoint for the
 * action. Any other exception becomes unexpected-error feedback.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using DBWedgeLib.Crypto;
using DBWedgeLib.DataSinks;
using DBWedgeLib.Infrastructure;
using DBWedgeLib.Models;
using DBWedgeLib.Models.DataSinks;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using SharedCore.Models.Parameters;
using SharedCore.Models.Response;
using System.IO;
using System.Security.Cryptography;
using System.Text.Encodings.Web;


namespace DBWedgeLib.Messages
{
   internal class PublishMessage : IMessage
   {
      private WedgeSettings              _config;
      private IEnumerable<IDataSink>     _sinks;
      private ILogger<PublishMessage>    _logger;
      private IChangeNotifier            _changeNotifier;
      private readonly STOCrypto         _crypto;
      public IEnumerable<string> Aliases { get { yield return "PUBLISH"; yield return "MESSAGE"; } }

      public PublishMessage(WedgeSettings config, IEnumerable<IDataSink> sinks, ILogger<PublishMessage> logger, IChangeNotifier changeNotifier, STOCrypto crypto)
      {
         _config         = config;
         _sinks          = sinks;
         _logger         = logger;
         _changeNotifier = changeNotifier;
         _crypto         = crypto;
      }

      /// <summary>
      /// The order matters: decrypting first lets logging, device matching and image saving see
      /// plain data, and saving images before the endpoints run means the endpoints receive paths,
      /// not base64.
      /// </summary>
      public async Task Handle(string data)
      {
         try
         {
            GetMessageData(data, out var messageData, out bool isEncrypted);
            LogReceivedData(messageData, isEncrypted);
            UpdateDeviceData(messageData, isEncrypted);

            messageData = SaveImages(messageData);

            ProcessDataSinks(messageData, out bool messageProcessed, out bool destinationFound);
            if (destinationFound) {
               // Reached when no endpoint ran, because every candidate was paused, a group, or
               // lacked the required actions. A paused endpoint that would accept the actions is
               // named first. Otherwise, having no active endpoints gives the no-endpoints error,
               // and anything else gives the action error.
               if (!messageProcessed)
               {
                  bool actionPaused = false;
                  string pausedActionName = "";
                  if (messageData.Actions?.Count > 0) {
                     foreach (var sink in _config.DataSinks) {
                        if (sink.IsPaused == true && RequiredActionsSupported(sink, messageData.Actions)) {
                              actionPaused = true;
                              pausedActionName = sink.Name;
                              break;
                        }
                     }
                  }
                  if (actionPaused) {
                     SendActionPausedFeedback(messageData, pausedActionName);
                  } else if (_config.DataSinks.Count == 0 || _config.DataSinks.All(x => x.IsPaused == true))
                  {
                     SendNoEndpointsFeedback(messageData);
                  }
                  else
                  {
                     SendActionFailedFeedback(messageData);
                  }
               }
            }
            else {
               SendDestinationNotFoundFeedback(messageData);
            }
         }
         catch (Exception ex)
         {
            _logger.LogError(ex, "Error handling PUBLISH message");
            _changeNotifier.TriggerErrorLogEntry(this, new LogArgs { Message = ex.Message });

            // Parsed again without decryption, so the feedback can still be built when decryption
            // was what threw.
            GetMessageData(data, out var messageData, out bool isEncrypted, skipDecryption: true);
            SendUnexpectedErrorFeedback(messageData, ex.Message);
         }

         await Task.CompletedTask.ConfigureAwait(false);
      }

      /// <summary>
      /// Each image/jpeg item is written to the image folder, and its value becomes the file path
      /// while its type becomes text/plain. For example, the name Front gives
      /// Front_&lt;yyyyMMddHHmmss&gt;_&lt;32 hex digits&gt;.jpg. A failure on one item sets its
      /// SaveError, leaves it as base64 and moves on to the next item. With no folder configured,
      /// images are left untouched.
      /// </summary>
      private MessageParameters SaveImages(MessageParameters messageData) {
         if (messageData.Data == null) {
            return messageData;
         }

         string imagePath = _config.Options.imagePath;
         messageData.Data.ForEach((x) => {
            try {
               if (x.DataType == "image/jpeg" && !string.IsNullOrEmpty(imagePath)) {
                  byte[] imageBytes = Convert.FromBase64String(x.Value);
                  string imageTimestamp = DateTime.Now.ToString("yyyyMMddHHmmss");
                  string imageGuid = Guid.NewGuid().ToString("N");
                  // Items without a name get EMPTY, and the endpoints see that name too.
                  if (string.IsNullOrEmpty(x.Name)) {
                     x.Name = "EMPTY";
                  }
                  string imageFilename = Path.Combine(imagePath, $"{x.Name}_{imageTimestamp}_{imageGuid}.jpg");
                  // The name comes from the device, so a name with ../ segments or a rooted path
                  // could resolve outside the folder; such items are rejected here.
                  if (!IsInsideFolder(imagePath, imageFilename)) {
                     throw new IOException("Invalid image name: " + x.Name);
                  }
                  File.WriteAllBytes(imageFilename, imageBytes);
                  x.DataType = "text/plain";
                  x.Value = imageFilename;
               }
            }
            catch (Exception ex) {
               x.SaveError = ex;
               _changeNotifier.TriggerErrorLogEntry(this, new LogArgs { Message = "Saving image failed: " + ex.Message});
            }
         });

          return messageData;
      }

      /// <summary>
      /// Both paths are resolved to full form and compared by prefix. The trailing separator is
      /// added so that /data/img does not accept /data/img2/x.jpg. The ordinal comparison is case
      /// sensitive.
      /// </summary>
      private static bool IsInsideFolder(string folder, string path)
      {
         string basePath = Path.GetFullPath(folder);
         if (!Path.EndsInDirectorySeparator(basePath)) {
            basePath += Path.DirectorySeparatorChar;
         }
         return Path.GetFullPath(path).StartsWith(basePath, StringComparison.Ordinal);
      }

      /// <summary>
      /// Runs the message through each eligible endpoint in configuration order.
      /// messageProcessedBySink becomes true once an endpoint is about to execute, or for demo
      /// data. destinationFound is false only when destinations are named and none matches any
      /// endpoint name, paused endpoints included.
      /// </summary>
      private void ProcessDataSinks(MessageParameters messageData, out bool messageProcessedBySink, out bool destinationFound)
      {
         messageProcessedBySink = false;
         List<string> destinations = new List<string>();
         if (!string.IsNullOrEmpty(messageData.Options)) {
            var options = JsonConvert.DeserializeObject<MessageOptionsParameters>(messageData.Options, new JsonSerializerSettings { DateParseHandling = DateParseHandling.None });
            if (!string.IsNullOrEmpty(options.Destination)) {
               // A comma list is split as given, so 'Orders, Stock' yields 'Orders' and ' Stock';
               // the comparisons below trim and lower-case both sides.
               if (options.Destination.Contains(",")) {
                  destinations = new List<string>( options.Destination.Split(",") );
               }
               else {
                  destinations = new List<string>( new string[] { options.Destination } );
               }
            }
         }

         if (destinations.Count > 0 && _config.DataSinks.FindAll(elem => destinations.Exists(dest => elem.Name.ToLower().Trim() == dest.ToLower().Trim())).Count == 0) {
            destinationFound = false;
         }
         else 
         {
            destinationFound = true;
         }

         for (int i = 0; i < _config.DataSinks.Count; i++)
         {
            var sinkData = _config.DataSinks[i];
            if (sinkData.IsPaused || sinkData.Type is "GROUP") {
               continue;
            }
            if (destinations.Count <= 0 || destinations.Exists(dest => sinkData.Name.ToLower().Trim() == dest.ToLower().Trim())) {
               try
               {
                  // Demo data is not executed. The thrown demo text is caught below, written to
                  // the error log and answered with success feedback.
                  if (messageData.Data is not null && IsDemoData(messageData))
                  {
                     messageProcessedBySink = true;
                     throw new Exception(demoExceptionMessage);
                  }
                  // Endpoints that cannot handle the requested actions are skipped without
                  // feedback.
                  if (!RequiredActionsSupported(sinkData, messageData.Actions)) {
                     _logger.LogInformation("Skipped endpoint " + sinkData.Name + " - required action not supported");
                     continue;
                  }

                  // Picks the one sink implementation whose settings type equals this entry's
                  // runtime type. Single throws if there is none or several, and that error is
                  // reported for this endpoint.
                  var sink = _sinks.Single(e => e.SettingsType == sinkData.GetType());

                  // Set before executing, so an endpoint that returns false still counts as
                  // processed and no fallback feedback follows; only a true result sends success
                  // feedback.
                  messageProcessedBySink = true;
                  bool success = sink.ExecuteStatement(sinkData, messageData);

                  if (success)
                  {
                     string typeName = "Endpoint";
                     if (sinkData is OdbcDataSinkData) {
                        typeName = "SQL Statement";
                     }
                     else if (sinkData is ScriptingDataSinkData) {
                        typeName = "Script";
                     }
                     string message = typeName + " executed on " + sinkData.Name;
                     _logger.LogInformation(message);
                     _changeNotifier.TriggerLogEntry(this, new LogArgs { Message = message, Source = messageData.Device.DisplayName });
                     SendSuccessFeedback(sinkData, messageData);
                  }
               }
               catch (Exception ex)
               {
                  _logger.LogError(ex, "Error inserting data from device '" + messageData.Device.DisplayName + "' (Device ID: " + messageData.Device.DeviceId + ")");
                  string errorMessage = "Data: " + JsonConvert.SerializeObject(messageData.Data);
                  // Keeps the first 5001 characters and appends ' ...'.
                  if (errorMessage.Length > 5000) {
                     errorMessage = errorMessage.Remove(5001) + " ...";
                  }
                  if (messageData.Actions?.Count > 0) {
                     errorMessage += "\nActions: " + string.Join("; ", messageData.Actions);
                  }
                  _logger.LogError(errorMessage);
                  _changeNotifier.TriggerErrorLogEntry(this, new LogArgs { AffectedId = sinkData.Id, Source = sinkData.Name, Message = ex.Message});

                  if (ex.Message == demoExceptionMessage)
                  {
                     SendSuccessFeedback(sinkData, messageData);
                  }
                  else
                  {
                     var insertErrorFeedbackMessage = new FeedbackParameters
                     {
                        Type         = "FEEDBACK",
                        FeedbackType = "ERROR",
                        FeedbackData = ex.Message,
                        Code         = "SDBC-INSERTERROR-001",
                        Source       = sinkData.Name,
                        Device       = messageData.Device,
                        UUID         = messageData.UUID
                     };

                     _changeNotifier.TriggerSendFeedback(this, insertErrorFeedbackMessage);
                  }
               }
            }
         }
      }

      /// <summary>
      /// SupportedActions is split on ';' and each part is trimmed. With 'print; label', the
      /// required list [print] gives true, [scan] gives false, and an empty list gives false
      /// because the endpoint declares actions. When both lists are empty the result is true.
      /// Matching is exact and case sensitive, and a null settings argument throws.
      /// </summary>
      public bool RequiredActionsSupported(DataSinkData settings, List<string> requiredActions)
      {
         if (settings == null)
            throw new ArgumentNullException(nameof(settings));
         if (requiredActions == null)
            requiredActions = new List<string>();
         List<string> supportedActions = settings.SupportedActions?.Split( new[] { ';' }, StringSplitOptions.RemoveEmptyEntries)
            .Select(x => x.Trim()).ToList();
         if (supportedActions == null)
            supportedActions = new List<string>();
         if (requiredActions.Count == 0) {
            if (supportedActions.Count == 0)
               return true;
            if (supportedActions.Count >= 1)
               return false;
         }
         return requiredActions.All(x => supportedActions.Contains(x));
      }

      /// <summary>
      /// The sender is matched against stored devices with Equals, so unknown devices are not
      /// counted; settings are saved on every message. SingleOrDefault throws if two stored entries
      /// are equal.
      /// </summary>
      private void UpdateDeviceData(MessageParameters messageData, bool isEncrypted )
      {
         var device = _config.Devices.SingleOrDefault(e => e.Equals(messageData.Device));
         if (device is not null)
         {
            device.LastReceived  =  DateTime.Now;
            device.TotalReceived += 1;
            device.Encrypted     =  isEncrypted;
            _config.Save();
         }
      }

      /// <summary>
      /// Raises nothing when data logging is off. Otherwise the data is serialized, HTML-encoded
      /// and cut to 5001 characters plus ' ...' before any actions are appended.
      /// </summary>
      private void LogReceivedData(MessageParameters messageData, bool isEncrypted) {
         if (_config.Options.LogData) {
            string dataLog = "Data: " + HtmlEncoder.Default.Encode(JsonConvert.SerializeObject(messageData.Data));
            if (dataLog.Length > 5000) {
               dataLog = dataLog.Remove(5001) + " ...";
            }
            if (messageData.Actions?.Count > 0) {
               dataLog += "\nActions: " + string.Join("; ", messageData.Actions);
            }
            _changeNotifier.TriggerDataReceived(this, new DataArgs { Data = dataLog, Source = messageData.Device.DisplayName, DeviceId = messageData.Device.DeviceId, Encrypted = isEncrypted });
         }
      }

      /// <summary>
      /// Thrown for demo data and compared in the catch to tell the demo case from real endpoint
      /// failures, so both uses must stay the same string.
      /// </summary>
      private static string demoExceptionMessage = "You are using the free demo of the Scan-IT to Office app - please purchase a subscription - for more information see <a target=\"_blank\" href=\"https://www.vendor.example/sto#pricing\">https://www.vendor.example/sto</a>";

      /// <summary>
      /// DateParseHandling.None keeps date-like strings as plain strings, so scanned values reach
      /// endpoints unchanged. isEncrypted reflects the raw message even when decryption is skipped.
      /// </summary>
      private void GetMessageData(string data, out MessageParameters messageData, out bool isEncrypted, bool skipDecryption = false)
      {
         messageData                       = JsonConvert.DeserializeObject<MessageParameters>(data,new JsonSerializerSettings{DateParseHandling = DateParseHandling.None});
         isEncrypted                       = messageData.EncryptedData != null;
         if (isEncrypted && !skipDecryption)
         {
            messageData = _crypto.DecryptParameters(messageData);
         }
      }

      /// <summary>
      /// No success feedback is sent when SupportedActions starts with fieldQuery_ (ignoring case).
      /// Only the start is checked, so 'print;fieldQuery_x' still gets feedback.
      /// </summary>
      private void SendSuccessFeedback(DataSinkData sinkData, MessageParameters messageData)
      {
         if (string.IsNullOrWhiteSpace(sinkData.SupportedActions) || !sinkData.SupportedActions.StartsWith("fieldQuery_", StringComparison.OrdinalIgnoreCase))
         {
            var successFeedbackMessage = new FeedbackParameters
            {
               Type         = "FEEDBACK",
               FeedbackType = "SUCCESS",
               FeedbackData = "",
               Code         = "SDBC-SUCCESS-001",
               Source       = sinkData.Name,
               Device       = messageData.Device,
               UUID         = messageData.UUID
            };

            _changeNotifier.TriggerSendFeedback(this, successFeedbackMessage);
         }
      }
      /// <summary>
      /// Only reached when Options named a destination, so it is parsed again here to report the
      /// raw Destination text.
      /// </summary>
      private void SendDestinationNotFoundFeedback(MessageParameters messageData)
      {
         var destinationNotFoundFeedbackMessage = new FeedbackParameters
         {
            Type = "FEEDBACK",
            FeedbackType = "ERROR",
            FeedbackData = "Destination Endpoint '" + JsonConvert.DeserializeObject<MessageOptionsParameters>(messageData.Options).Destination + "' not found",
            Code = "SDBC-INSERTERROR-002",
            Device = messageData.Device,
            UUID = messageData.UUID
         };

         _changeNotifier.TriggerSendFeedback(this, destinationNotFoundFeedbackMessage);
      }

      private void SendActionFailedFeedback(MessageParameters messageData)
      {
         var FeedbackMessage = new FeedbackParameters
         {
            Type = "FEEDBACK",
            FeedbackType = "ERROR",
            FeedbackData = "No endpoint configured to handle this action",
            Code = "SDBC-ACTIONERROR-001",
            Device = messageData.Device,
            UUID = messageData.UUID
         };

         _changeNotifier.TriggerSendFeedback(this, FeedbackMessage);
      }

      private void SendActionPausedFeedback(MessageParameters messageData, string pausedSinkName)
      {
         var FeedbackMessage = new FeedbackParameters
         {
            Type = "FEEDBACK",
            FeedbackType = "ERROR",
            FeedbackData = "The endpoint to handle this action is paused: " + pausedSinkName,
            Code = "SDBC-ACTIONERROR-002",
            Device = messageData.Device,
            UUID = messageData.UUID
         };

         _changeNotifier.TriggerSendFeedback(this, FeedbackMessage);
      }

      private void SendNoEndpointsFeedback(MessageParameters messageData)
      {
         var noEndpointsFeedbackMessage = new FeedbackParameters
         {
            Type = "FEEDBACK",
            FeedbackType = "ERROR",
            FeedbackData = "No endpoints configured or all endpoints paused",
            Code = "SDBC-INSERTERROR-003",
            Device = messageData.Device,
            UUID = messageData.UUID
         };

         _changeNotifier.TriggerSendFeedback(this, noEndpointsFeedbackMessage);
      }

      private void SendUnexpectedErrorFeedback(MessageParameters messageData, string errorMessage)
      {
         var unexpectedErrorFeedbackMessage = new FeedbackParameters
         {
            Type = "FEEDBACK",
            FeedbackType = "ERROR",
            FeedbackData = "Unexpected Error: " + errorMessage,
            Code = "SDBC-INSERTERROR-004",
            Device = messageData.Device,
            UUID = messageData.UUID
         };

         _changeNotifier.TriggerSendFeedback(this, unexpectedErrorFeedbackMessage);
      }

      /// <summary>
      /// Only the first data item decides; First throws on an empty list, and that error is
      /// reported for the endpoint being tried.
      /// </summary>
      private bool IsDemoData(MessageParameters messageData)
      {
         return new[] { "text/x.demo", "" }.Contains(messageData.Data.First().DataType);
      }
   }
}
