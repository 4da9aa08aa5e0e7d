using System;

namespace SharedCore.Exceptions
{
    public class AuthenticationException : Exception
    {
        public AuthenticationException(string deviceId = "unknown") : base($"Authentication failed for the device with deviceId = \"{deviceId}\"") { }
        public AuthenticationException(Models.Device device) : base($"Authentication failed for the device with deviceId = \"{device.DeviceId}\"") { }        
    }
}
