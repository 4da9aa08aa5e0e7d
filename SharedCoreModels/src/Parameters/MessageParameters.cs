/*
 * Request body for a message. It can carry plain data entries or an encrypted payload, plus a
 * uuid, add-ins, a device, an optional timestamp, action names and an options string.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace SharedCore.Models.Parameters
{
    public class MessageParameters : ApiParameters
    {
        /// <summary>
        /// Read and written through DataParametersArrayConverter instead of the default list
        /// handling.
        /// </summary>
        [JsonProperty(PropertyName = "data")]
        [JsonConverter(typeof(DataParametersArrayConverter<DataParameters>))]
        public List<DataParameters> Data { get; set; }

        [JsonProperty(PropertyName = "encryptedData")]
        public EncryptedDataParameters EncryptedData { get; set; }

        [JsonProperty(PropertyName = "uuid")]
        public string UUID { get; set; }

        [JsonProperty(PropertyName = "addins")]
        public List<AddinParameters> Addins { get; set; }

        [JsonProperty(PropertyName = "device")]
        public DeviceParameters Device { get; set; }

        [JsonProperty(PropertyName = "timestamp")]
        public DateTime? Timestamp { get; set; }

        [JsonProperty(PropertyName = "actions")]
        public List<string> Actions { get; set; }

        /// <summary>
        /// A raw string here, not a MessageOptionsParameters object.
        /// </summary>
        [JsonProperty(PropertyName = "options")]
        public string Options { get; set; }
    }
}
