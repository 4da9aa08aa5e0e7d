/*
 * Declares the payload types for each notification; IChangeNotifier.cs holds the interface.
 */
using SharedCore.Models.Parameters;
using SharedCore.Models.Response;
using System;

namespace DBWedgeLib.Infrastructure
{
    #region EventArgs

    public class LogArgs
    {
        public string Message { get; set; }

        public string Source { get; set; }

        public string AffectedId { get; set; }

        public bool IsError { get; set; }
    }

    public class DataArgs
    {
        public string Data { get; set; }

        public string Source { get; set; }

        public string DeviceId { get; set; }

        public bool Encrypted { get; set; }
    }

    public class PairingCodeArgs
    {
        public string PairingCode { get; set; }
        
        public int Timeout { get; set; }
    }

    public class DeviceSyncArgs
    {
        /// <summary>
        /// Tells handlers whether Device was added or removed.
        /// </summary>
        public enum DeviceAction
        { 
            Add,
            Remove
        }

        public DeviceParameters Device { get; set; }
        public DeviceAction Action { get; set; }
    }

    /// <summary>
    /// Carries no data; raising the event is itself the signal.
    /// </summary>
    public class ConnectionOpenedArgs
    {}

    public class ConnectionClosedArgs
    {}

    #endregion
}
