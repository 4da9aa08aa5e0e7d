/*
 * Wire form of a device's ID, password and display name, with equality by ID only.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace SharedCore.Models.Parameters
{
    public class DeviceParameters : IEquatable<DeviceParameters>
    {
        [JsonProperty(PropertyName = "deviceId")]
        public string DeviceId { get; set; }
        [JsonProperty(PropertyName = "password")]
        public string Password { get; set; }
        [JsonProperty(PropertyName = "displayName")]
        public string DisplayName { get; set; }
        
        public override bool Equals(object obj)
        {
            return Equals(obj as DeviceParameters);
        }

        /// <summary>
        /// Instances with matching DeviceIds are equal whatever their passwords or display names,
        /// so a set or dictionary keeps one per ID.
        /// </summary>
        public bool Equals(DeviceParameters other)
        {
            return other != null && DeviceId == other.DeviceId;
        }

        public override int GetHashCode()
        {
            // Hashes DeviceId alone to stay consistent with Equals. A null ID hashes as 0, leaving
            // just the constant.
            return -693647698 + EqualityComparer<string>.Default.GetHashCode(DeviceId);
        }
    }
}
