using Newtonsoft.Json;

namespace SharedCore.Models
{
    public class InfoMessageTranslation
    {
        [JsonProperty("lang")]
        public string Lang { get; set; }

        [JsonProperty("text")]
        public string Text { get; set; }
    }
}
