using Newtonsoft.Json;
using System;

namespace SharedCore.Models.Response
{
    public class InfoMessageResponse : Response
    {
        [JsonProperty("messages")]
        public InfoMessageResponseData[] Messages { get; set; }
    }

    public class InfoMessageResponseData
    {
        [JsonProperty("text")]
        public string Text { get; set; }

        [JsonProperty("validFrom")]
        public DateTime? ValidFrom { get; set; }
    }
}
