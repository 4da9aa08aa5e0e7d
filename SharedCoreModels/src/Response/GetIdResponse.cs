/*
 * Response that adds an integer timeout to the common response fields.
 */
using Newtonsoft.Json;

namespace SharedCore.Models.Response
{
    public class GetIdResponse : Response
    {
        [JsonProperty(PropertyName = "timeout")]
        public int Timeout { get; set; }
    }
}
