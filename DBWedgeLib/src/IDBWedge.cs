/*
 * Declares what a host application can do with the connector: start and stop it, run pairing, set
 * the server address, manage paired devices and configured outputs, read settings and control
 * end-to-end keys. Its seven events have the same names and argument types as those on
 * IChangeNotifier, through which ScriptingDataSink raises error logs and feedback. A host can
 * therefore subscribe here to connection, pairing, sync, data, log and feedback notices. Device
 * and connection operations return tasks, while output and settings operations are synchronous.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using DBWedgeLib.Infrastructure;
using DBWedgeLib.Models;
using DBWedgeLib.Models.DataSinks;
using SharedCore.Models.Parameters;
using SharedCore.Models.Response;

namespace DBWedgeLib
{
    public interface IDBWedge
    {
        event EventHandler<LogArgs> LogEntry;
        event EventHandler<DataArgs> DataReceived;
        event EventHandler<PairingCodeArgs> PairingCode;
        event EventHandler<DeviceSyncArgs> DeviceSync;
        event EventHandler<ConnectionOpenedArgs> ConnectionOpened;
        event EventHandler<ConnectionClosedArgs> ConnectionClosed;
        event EventHandler<FeedbackParameters> SendFeedback;

        Task<List<InfoMessageResponseData>> GetInfoMessages();
        Task StartAsync();
        Task StartPairing();
        Task StopAsync();
        Task StopPairing();
        Task Subscribe(DeviceParameters device);
        Task SetAddin(AddinParameters addin);
        /// <summary>
        /// One overload takes the address as text entered by the user, the other a Uri that is
        /// already parsed.
        /// </summary>
        Task SetServerUrl(string userEnteredServerAddress);
        Task SetServerUrl(Uri url);
        Uri GetServerUrl();
        AddinParameters GetAddin();
        List<DBWedgeDevice> GetDevices();
        List<DataSinkData> GetDataSinks();
        void SetDataSinks(List<DataSinkData> sinks);
        WedgeSettings GetSettings();
        Task PauseDevice(DeviceParameters device);
        Task ResumeDevice(DeviceParameters device);
        Task RemoveDevice(DeviceParameters device);
        void SaveDevice(DBWedgeDevice device);
        void RemoveDataSink(DataSinkData sink);
        void AddOrUpdateDataSink(DataSinkData sink);
        void PauseDataSink(DataSinkData sink);
        void ResumeDatasink(DataSinkData sink);
        Task GenerateNewRSAKey();
        Task SetEndToEndEnabled(bool enabled);
        void SetWhatsNewVersionShown(Version version);
    }
}
