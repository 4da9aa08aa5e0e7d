/*
 * Lets components raise events through one shared notifier instead of holding references to
 * subscribers. Each event is paired with a Trigger method taking a sender and the same argument
 * type; ScriptingDataSink, for example, calls TriggerErrorLogEntry and TriggerSendFeedback. Error
 * log entries have their own trigger but no event of their own in this contract. Info messages
 * work differently: SetInfoMessages supplies a list, and WaitInfoMessages returns a task for such
 * a list, with a wait limit given in milliseconds.
 */
using DBWedgeLib.Models;
using SharedCore.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using SharedCore.Models.Parameters;
using SharedCore.Models.Response;

namespace DBWedgeLib.Infrastructure
{
    public interface IChangeNotifier
    {
        // log entry
        public event EventHandler<LogArgs> LogEntry;
        public void TriggerLogEntry(object sender, LogArgs e);
        public void TriggerErrorLogEntry(object sender, LogArgs e);

        //data received
        public event EventHandler<DataArgs> DataReceived;
        public void TriggerDataReceived(object sender, DataArgs e);

        //pairing code received
        public event EventHandler<PairingCodeArgs> PairingCode;
        public void TriggerPairingCode(object sender, PairingCodeArgs e);

        // device syncronized
        public event EventHandler<DeviceSyncArgs> DeviceSync;
        public void TriggerDeviceSync(object sender, DeviceSyncArgs deviceSyncArgs);

        // info message from client
        // Task while waiting on info messages
        public Task<List<InfoMessageResponseData>> WaitInfoMessages(int maxWaitTimeMs = 2000);
        public void SetInfoMessages(List<InfoMessageResponseData> messages);

        // connect opened
        public event EventHandler<ConnectionOpenedArgs> ConnectionOpened;
        public void TriggerConnectionOpened(object sender, ConnectionOpenedArgs e);

        // connection closed
        public event EventHandler<ConnectionClosedArgs> ConnectionClosed;
        public void TriggerConnectionClosed(object sender, ConnectionClosedArgs e);

        // data received feedback
        public event EventHandler<FeedbackParameters> SendFeedback;
        public void TriggerSendFeedback(object sender, FeedbackParameters e);

    }
}
