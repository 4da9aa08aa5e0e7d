/*
 * Response listing messages, each reduced to its text and optional start date. InfoMessage, by
 * contrast, also carries translations, display flags and an end date.
 */
using System;
using Newtonsoft.Json;

namespace SharedCore.Models.Response
{
    public class InfoMessageResponse : Response
    {
        [JsonProperty(PropertyName = "messages")]
        public InfoMessageResponseData[] Messages { get; set; }
    }

    public class InfoMessageResponseData
    {
        [JsonProperty(PropertyName = "text")]
        public string Text { get; set; }

        [JsonProperty(PropertyName = "validFrom")]
        public DateTime? ValidFrom { get; set; }
    }
}
