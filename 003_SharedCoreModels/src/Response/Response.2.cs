using Newtonsoft.Json;
using System;

namespace SharedCore.Models.Response
{
    public class Response
    {
        [JsonProperty("type")]
        public string Type { get; set; }

        [JsonProperty("code")]
        public string Code { get; set; }

        [JsonProperty("data")]
        public string Data { get; set; }
    }

    public class ResponseType
    {
        public const string Error = "ERROR";
        public const string Info = "INFO";
        public const string Sync = "SYNC";
        public const string Unsync = "REMOVESYNC";
        public const string Id = "ID";
        public const string InfoMessages = "INFOMESSAGES";
    }
}
