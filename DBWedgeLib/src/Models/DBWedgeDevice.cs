/*
 * Extends device parameters with per-device receive statistics and a pause flag; the constructors
 * copy id, display name and password from an existing device, optionally with a received count and
 * last-received time, and reject null.
 */
using SharedCore.Models.Parameters;
using System;

namespace DBWedgeLib.Models
{
    public class DBWedgeDevice : DeviceParameters
    {
        public DBWedgeDevice() { }

        /// <summary>
        /// Only the three base values are copied; IsPaused, Encrypted and the counters keep their
        /// defaults of false, null, 0 and null.
        /// </summary>
        public DBWedgeDevice(DeviceParameters device)
        {
            if (device is null)
            {
                throw new ArgumentNullException(nameof(device));
            }

            DeviceId = device.DeviceId;
            DisplayName = device.DisplayName;
            Password = device.Password;
        }

        public DBWedgeDevice(DeviceParameters device, int totalReceived, DateTime? lastReceived)
        {
            if (device is null)
            {
                throw new ArgumentNullException(nameof(device));
            }

            DeviceId = device.DeviceId;
            DisplayName = device.DisplayName;
            Password = device.Password;
            TotalReceived = totalReceived;
            LastReceived = lastReceived;
        }

        public bool IsPaused { get; set; }

        public DateTime? LastReceived { get; set; }

        public int TotalReceived { get; set; }

        public bool? Encrypted { get; set; }
    }
}
