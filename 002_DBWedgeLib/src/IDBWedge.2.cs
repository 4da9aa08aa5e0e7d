using DBWedgeLib.DataSinks;
using DBWedgeLib.Infrastructure;
using DBWedgeLib.Messages;
using DBWedgeLib.Models;
using DBWedgeLib.Models.DataSinks;
using DBWedgeLib.Runtime;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json;
using SharedCore;
using SharedCore.Models;
using SharedCore.Models.Parameters;
using SharedCore.Models.Response;
using System;
using System.Collections.Generic;
using System.Net.WebSockets;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;

namespace DBWedgeLib;

/// <summary>
/// Contract for the pairing and data service; events report log, data, pairing, sync and connection
/// changes to the host.
/// </summary>
public interface IDBWedge
{
    event EventHandler<LogArgs> LogEntry;
    event EventHandler<DataArgs> DataReceived;
    event EventHandler<PairingCodeArgs> PairingCode;
    event EventHandler<DeviceSyncArgs> DeviceSync;
    event EventHandler<ConnectionOpenedArgs> ConnectionOpened;
    event EventHandler<ConnectionClosedArgs> ConnectionClosed;

    /// <summary>
    /// Returns the server's info messages as a list.
    /// </summary>
    Task<List<InfoMessageResponseData>> GetInfoMessages();
    Task StartAsync();
    /// <summary>
    /// Pairing is started and stopped separately from the service itself via StopPairing.
    /// </summary>
    Task StartPairing();
    Task StopAsync();
    Task StopPairing();
    Task Subscribe(DeviceParameters device);
    Task SetAddin(AddinParameters addin);
    /// <summary>
    /// Takes the address as the user typed it; the Uri overload takes an already parsed address.
    /// </summary>
    Task SetServerUrl(string userEnteredServerAddress);
    Task SetServerUrl(Uri url);
    Uri GetServerUrl();
    AddinParameters GetAddin();
    List<DBWedgeDevice> GetDevices();
    List<DataSinkData> GetDataSinks();
    WedgeSettings GetSettings();
    /// <summary>
    /// Device state changes are asynchronous, while the data sink operations below are synchronous.
    /// </summary>
    Task PauseDevice(DeviceParameters device);
    Task ResumeDevice(DeviceParameters device);
    Task RemoveDevice(DeviceParameters device);

    void RemoveDataSink(DataSinkData sink);
    void AddOrUpdateDataSink(DataSinkData sink);
    void PauseDataSink(DataSinkData sink);
    void ResumeDatasink(DataSinkData sink);

    /// <summary>
    /// Replaces the key pair used for end-to-end encryption.
    /// </summary>
    Task GenerateNewRSAKey();
    Task SetEndToEndEnabled(bool enabled);
}
