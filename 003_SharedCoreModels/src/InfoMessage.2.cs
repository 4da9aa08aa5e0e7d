using Newtonsoft.Json;
using System;


namespace SharedCore.Models
{
    public class InfoMessage
    {
        [JsonProperty("id")]
        public int ID { get; set; }

        [JsonProperty("text")]
        public string Text { get; set; }

        [JsonProperty("translation")]
        public InfoMessageTranslation[] Translation { get; set; }

        [JsonProperty("showInApp")]
        public bool ShowInApp { get; set; }

        [JsonProperty("showInAndroid")]
        public bool ShowInAndroid { get; set; }

        [JsonProperty("showInIOS")]
        public bool ShowInIOS { get; set; }

        [JsonProperty("showInAddin")]
        public bool ShowInAddin { get; set; }

        [JsonProperty("showInVersion")]
        public string ShowInVersion { get; set; }

        [JsonProperty("validFrom")]
        public DateTime? ValidFrom { get; set; }

        [JsonProperty("validTo")]
        public DateTime? ValidTo { get; set; }
    }
}
