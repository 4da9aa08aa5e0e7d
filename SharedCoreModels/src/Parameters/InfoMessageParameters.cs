/*
 * Request body that adds a non-nullable date to the common API fields. A missing date stays
 * DateTime.MinValue.
 */
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace SharedCore.Models.Parameters
{
    public class InfoMessageParameters : ApiParameters
    {
        [JsonProperty(PropertyName = "date")]
        public DateTime Date { get; set; }
    }
}
