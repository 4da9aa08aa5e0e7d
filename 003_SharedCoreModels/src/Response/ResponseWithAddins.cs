using Newtonsoft.Json;
using SharedCore.Models.Parameters;

namespace SharedCore.Models.Response
{
    public class ResponseWithAddins : Response
    {
        [JsonProperty("addins")]
        public AddinParameters[] Addins { get; set; }
    }
}
