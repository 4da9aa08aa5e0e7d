/*
 * Request body for feedback. It carries a uuid, a feedback type, free-form data, a code and a
 * source, all as plain strings, plus the related add-in and device objects, on top of the common
 * API fields.
 */
using Newtonsoft.Json;

namespace SharedCore.Models.Parameters
{
    public class FeedbackParameters : ApiParameters
    {
        [JsonProperty(PropertyName = "uuid")]
        public string UUID { get; set; }
        
        [JsonProperty(PropertyName = "feedbackType")]
        public string FeedbackType { get; set; }
        
        [JsonProperty(PropertyName = "feedbackData")]
        public string FeedbackData { get; set; }
        
        [JsonProperty(PropertyName = "code")]
        public string Code { get; set; }
        
        [JsonProperty(PropertyName = "source")]
        public string Source { get; set; }
        
        [JsonProperty(PropertyName = "addin")]
        public AddinParameters Addin { get; set; }
        
        [JsonProperty(PropertyName = "device")]
        public DeviceParameters Device { get; set; }
    }
}
