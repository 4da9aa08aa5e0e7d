/*
 * Handles a published JSON message: it is parsed, decrypted when it carries encrypted data,
 * reported when data logging is on, counted against its device, and then sent to each unpaused
 * sink configuration. Each configuration is passed to the injected IDataSink whose SettingsType
 * equals the configuration's runtime type. A failure at one sink is logged and reported for that
 * sink only, and the loop goes on to the next sink. A failure outside that loop ends the whole
 * message and is reported once.
 */
using DBWedgeLib.Crypto;
using DBWedgeLib.DataSinks;
using DBWedgeLib.Infrastructure;
using DBWedgeLib.Models;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using SharedCore.Models.Parameters;

namespace DBWedgeLib.Messages
{
  internal class PublishMessage : IMessage
  {
    private WedgeSettings _config;
    private IEnumerable<IDataSink> _sinks;
    private ILogger<PublishMessage> _logger;
    private readonly IChangeNotifier _changeNotifier;
    private readonly STOCrypto _crypto;

    /// <summary>
    /// Yields two names for this handler, "PUBLISH" and "MESSAGE".
    /// </summary>
    public IEnumerable<string> Aliases { get { yield return "PUBLISH"; yield return "MESSAGE"; } }

    public PublishMessage(WedgeSettings config, IEnumerable<IDataSink> sinks, ILogger<PublishMessage> logger, IChangeNotifier changeNotifier, STOCrypto crypto)
    {
      _config = config;
      _sinks = sinks;
      _logger = logger;
      _changeNotifier = changeNotifier;
      _crypto = crypto;
    }

    public async Task Handle(string data)
    {
      try
      {
        // DateParseHandling.None keeps date-like strings as plain strings, so sinks receive them
        // exactly as they were sent.
        var messageData = JsonConvert.DeserializeObject<MessageParameters>(data, new JsonSerializerSettings() { DateParseHandling = DateParseHandling.None });
        // Only the presence of EncryptedData decides this. The flag is taken before decryption
        // replaces messageData, so it still describes the message as it arrived.
        var isEncrypted = (messageData.EncryptedData != null);

        if (isEncrypted)
        {
          // Data is encrypted! -> First copy unencrypted values, then decrypt
          messageData = _crypto.DecryptParameters(messageData);
        }

        // Log
        if (_config.Options.LogData)
        {
          _changeNotifier.TriggerDataReceived(this, new DataArgs() { Data = JsonConvert.SerializeObject(messageData.Data), Source = messageData.Device.DisplayName, DeviceId = messageData.Device.DeviceId, Encrypted = isEncrypted });
        }

        // Update config
        var device = _config.Devices.SingleOrDefault(e => e.Equals(messageData.Device));
        // Data from an unknown device still goes to the sinks; only the statistics are skipped. If
        // two configured devices compare equal, SingleOrDefault throws and the whole message is
        // dropped in the outer catch.
        if (device != null)
        {
          device.LastReceived = DateTime.Now;
          device.TotalReceived++;
          device.Encrypted = isEncrypted;

          // The settings are saved after every message from a known device.
          _config.Save();
        }

        // Copy data to all the enabled sinks
        foreach (var sinkData in _config.DataSinks)
        {
          // Paused sinks are skipped without any log entry.
          if (!sinkData.IsPaused)
          {
            try
            {
              // Only insert data to enabled data sinks
              if (IsDemoData(messageData))
              {
                // The check sits inside the per-sink try, so each unpaused sink reports its own
                // error and none of them receives the data.
                throw new Exception("You are using the free demo of the Scan-IT to Office app - please purchase a subscription");
              }

              // The runtime type must match exactly. If no IDataSink, or more than one, has that
              // SettingsType, Single throws, and only this sink is affected.
              _sinks.Single(e => e.SettingsType == sinkData.GetType()).ExecuteStatement(sinkData, messageData);

              var text = "Inserted into " + sinkData.Name;
              _logger.LogInformation(text);
              _changeNotifier.TriggerLogEntry(this, new LogArgs() { Message = text, Source = messageData.Device.DisplayName });
            }
            catch (Exception ex)
            {
              _logger.LogError(ex, "Error inserting data");
              // AffectedId ties the error to the sink configuration that failed.
              _changeNotifier.TriggerErrorLogEntry(this, new LogArgs() { AffectedId = sinkData.Id, Source = sinkData.Name, Message = ex.Message });
            }
          }
        }
      }
      catch (Exception ex)
      {
        _logger.LogError(ex, "Error handling PUBLISH message");
        _changeNotifier.TriggerErrorLogEntry(this, new LogArgs() { Message = ex.Message });
      }

      // Nothing is actually awaited, so the work above runs synchronously.
      await Task.CompletedTask.ConfigureAwait(false);
    }

    private bool IsDemoData(MessageParameters messageData)
    {
      // Only the first data item's DataType is checked. An empty Data list makes First throw,
      // which the per-sink catch reports.
      return new string[] { "text/x.demo", "" }.Contains(messageData.Data.First().DataType);
    }
  }
}
