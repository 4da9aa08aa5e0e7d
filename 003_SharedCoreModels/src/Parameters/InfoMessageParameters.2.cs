using Newtonsoft.Json;
using System;

namespace SharedCore.Models.Parameters
{
    public class InfoMessageParameters : ApiParameters
    {
        [JsonProperty("date")]
        public DateTime Date { get; set; }
    }
}
