using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace SharedCore.Models.Parameters
{
    public class AddinParameters
    {
        [JsonProperty("addinId")]
        public string AddinId { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("status")]
        public string Status { get; set; }

        public override bool Equals(object obj)
        {
            return ((AddinParameters)obj).AddinId == AddinId;
        }
        public override int GetHashCode()
        {
            return AddinId.GetHashCode();
        }
    }
}
