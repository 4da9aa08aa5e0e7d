/*
 * Exception for a failed device password check, with overloads that quote the device ID in the
 * message.
 */
using System;
using SharedCore.Models;

namespace SharedCore.Exceptions
{
    public class AuthenticationException : Exception
    {
        public AuthenticationException() { }
        public AuthenticationException(string message, Exception innerException) : base(message, innerException) { }
        /// <summary>
        /// A call with no argument picks the parameterless overload. A bare null argument is
        /// ambiguous with the Device overload.
        /// </summary>
        public AuthenticationException(String deviceId = "unknown") : base($"Authentication failed for the device with deviceId = \"{ deviceId }\"") { }
        /// <summary>
        /// A null device gives empty quotes in the message.
        /// </summary>
        public AuthenticationException(Device device): base($"Authentication failed for the device with deviceId = \"{ device?.DeviceId }\"") { }
    }
}
