/*
 * Declares a notification hub contract that pairs each event with a Trigger method. Code that
 * produces log, data, pairing-code, device-sync and connection events raises them through the
 * notifier, and subscribers attach to the matching event. Info messages use a set/wait pair
 * instead of an event.
 */
using DBWedgeLib.Messages;
using DBWedgeLib.Models.Errors;
using SharedCore.Models;
using SharedCore.Models.Response;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace DBWedgeLib.Infrastructure
{
    public interface IChangeNotifier
    {
        public event EventHandler<LogArgs> LogEntry;
        void TriggerLogEntry(object sender, LogArgs e);
        void TriggerErrorLogEntry(object sender, LogArgs e);

        public event EventHandler<DataArgs> DataReceived;
        void TriggerDataReceived(object sender, DataArgs e);

        public event EventHandler<PairingCodeArgs> PairingCode;
        void TriggerPairingCode(object sender, PairingCodeArgs e);

        public event EventHandler<DeviceSyncArgs> DeviceSync;
        void TriggerDeviceSync(object sender, DeviceSyncArgs deviceSyncArgs);

        /// <summary>
        /// Callers await this with a wait bound in milliseconds, 2000 by default, while
        /// SetInfoMessages supplies the list.
        /// </summary>
        Task<List<InfoMessageResponseData>> WaitInfoMessages(int maxWaitTimeMs = 2000);
        void SetInfoMessages(List<InfoMessageResponseData> messages);

        public event EventHandler<ConnectionOpenedArgs> ConnectionOpened;
        void TriggerConnectionOpened(object sender, ConnectionOpenedArgs e);

        public event EventHandler<ConnectionClosedArgs> ConnectionClosed;
        void TriggerConnectionClosed(object sender, ConnectionClosedArgs e);
    }
}
