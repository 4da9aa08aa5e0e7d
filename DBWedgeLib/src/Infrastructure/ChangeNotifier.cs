/*
 * Relays library events to subscribers and hands a list of info messages from a producer to a
 * waiter. Each Trigger method raises its matching event with the given sender and args, and does
 * nothing when no handler is attached. WaitInfoMessages starts a one-shot timer and returns the
 * task of a shared TaskCompletionSource. SetInfoMessages stops that timer and completes the task
 * with the list, and if the timer fires first the task completes with null. Dispose stops and
 * releases any timer still pending.
 */
using DBWedgeLib.Helper;
using SharedCore.Models.Parameters;
using SharedCore.Models.Response;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Timers;

namespace DBWedgeLib.Infrastructure
{
    internal class ChangeNotifier : IChangeNotifier, IDisposable
    {
        public event EventHandler<LogArgs> LogEntry;
        public event EventHandler<DataArgs> DataReceived;
        public event EventHandler<PairingCodeArgs> PairingCode;
        public event EventHandler<DeviceSyncArgs> DeviceSync;
        public event EventHandler<FeedbackParameters> SendFeedback;
        public event EventHandler<ConnectionOpenedArgs> ConnectionOpened;
        public event EventHandler<ConnectionClosedArgs> ConnectionClosed;

        public void TriggerLogEntry(object sender, LogArgs e)
        {
            LogEntry?.Invoke(sender, e);
        }

        /// <summary>
        /// Sets IsError on the caller's own LogArgs object before raising LogEntry, so handlers see
        /// it as an error and the caller's instance stays changed.
        /// </summary>
        public void TriggerErrorLogEntry(object sender, LogArgs e)
        {
            e.IsError = true;
            LogEntry?.Invoke(sender, e);
        }

        public void TriggerDataReceived(object sender, DataArgs e)
        {
            DataReceived?.Invoke(sender, e);
        }

        public void TriggerPairingCode(object sender, PairingCodeArgs e)
        {
            PairingCode?.Invoke(sender, e);
        }

        public void TriggerDeviceSync(object sender, DeviceSyncArgs e)
        {
            DeviceSync?.Invoke(sender, e);
        }

        public void TriggerConnectionOpened(object sender, ConnectionOpenedArgs e)
        {
            ConnectionOpened?.Invoke(sender, e);
        }

        public void TriggerConnectionClosed(object sender, ConnectionClosedArgs e)
        {
            ConnectionClosed?.Invoke(sender, e);
        }

        public void TriggerSendFeedback(object sender, FeedbackParameters e)
        {
            SendFeedback?.Invoke(sender, e);
        }

        /// <summary>
        /// Shared by WaitInfoMessages, which returns its task, and SetInfoMessages, which completes
        /// it; it is replaced by a fresh source once it has completed.
        /// </summary>
        private TaskCompletionSource<List<InfoMessageResponseData>> _infoMessagesSource = new TaskCompletionSource<List<InfoMessageResponseData>>();

        /// <summary>
        /// Rejects zero or negative waits, replaces an already completed source, then arms the
        /// timeout and returns the pending task; with the default the awaiter gets the list passed
        /// to SetInfoMessages afterwards, or null after 2000 ms.
        /// </summary>
        public Task<List<InfoMessageResponseData>> WaitInfoMessages(int maxWaitTimeMs = 2000)
        {
            if (maxWaitTimeMs <= 0)
            {
                throw new ArgumentOutOfRangeException(nameof(maxWaitTimeMs),
                                                        $"{maxWaitTimeMs} can not be 0 or negative");
            }
            if (_infoMessagesSource.Task.IsCompleted)
            {
                _infoMessagesSource = new TaskCompletionSource<List<InfoMessageResponseData>>();
            }
            StartInfoTimeout(maxWaitTimeMs);
            return _infoMessagesSource.Task;
        }

        /// <summary>
        /// The timeout is stopped first so it cannot complete the task a second time; a source that
        /// has already completed is swapped for a new one. TrySetResult, since a timeout that fires
        /// as the answer arrives may get here at the same moment.
        /// </summary>
        public void SetInfoMessages(List<InfoMessageResponseData> messages)
        {
            ClearInfoTimeout();
            if (_infoMessagesSource.Task.IsCompleted)
            {
                // reset taskcompletionsource
                _infoMessagesSource = new TaskCompletionSource<List<InfoMessageResponseData>>();
            }
            _infoMessagesSource.TrySetResult(messages);
        }

        private Timer _timeout_info;

        /// <summary>
        /// AutoReset false makes the timer fire once, and it is kept in a field so ClearInfoTimeout
        /// and Dispose can stop it.
        /// </summary>
        private void StartInfoTimeout(int maxWaitTimeMs)
        {
            ClearInfoTimeout();
            _timeout_info = new Timer
            {
                AutoReset = false,
                Interval = maxWaitTimeMs
            };
            _timeout_info.Elapsed += TimeoutInfoElapsed;
            _timeout_info.Start();
        }

        /// <summary>
        /// Timeout path: completes the waiting task with null through the same reset logic as a
        /// real result.
        /// </summary>
        private void TimeoutInfoElapsed(object sender, ElapsedEventArgs e)
        {
            SetInfoMessages(null);
        }

        /// <summary>
        /// The handler is unhooked before stopping so that a late Elapsed cannot call
        /// SetInfoMessages.
        /// </summary>
        private void ClearInfoTimeout()
        {
            if (_timeout_info != null)
            {
                _timeout_info.Elapsed -= TimeoutInfoElapsed;
                _timeout_info.Stop();
                _timeout_info.Dispose();
            }
        }

        #region IDisposable Support
        private bool disposedValue;

        /// <summary>
        /// disposedValue makes repeat calls do nothing; only the timer is released, and event
        /// subscribers stay attached.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                if (disposing)
                {
                    ClearInfoTimeout();
                }

                disposedValue = true;
            }
        }
        
        public void Dispose()
        {
            Dispose(true);
        }
        #endregion
    }
}
