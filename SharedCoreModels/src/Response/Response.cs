/*
 * Base response with a type, a code and a data field held as a string. ResponseWithAddins extends
 * it with a list of add-ins in their parameter form.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using SharedCore.Models.Parameters;

namespace SharedCore.Models.Response
{
    public class Response
    {
        [JsonProperty(PropertyName = "type")]
        public string Type { get; set; }
        
        [JsonProperty(PropertyName = "code")]
        public string Code { get; set; }
        
        [JsonProperty(PropertyName = "data")]
        public string Data { get; set; }

        public Response() { }

    }

    public class ResponseWithAddins : Response
    {
        [JsonProperty(PropertyName = "addins")]
        public List<AddinParameters> Addins { get; set; }
    }
}
