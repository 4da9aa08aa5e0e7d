/*
 * A JSON-mapped add-in record whose identity is its AddinId alone, so sets and lookups treat two
 * records with the same id as one, whatever their name, keys or status.
 */
using Newtonsoft.Json;
using System;

namespace SharedCore.Models.Parameters
{
    public class AddinParameters
    {
        [JsonProperty(PropertyName = "addinId")]
        public string AddinId { get; set; }

        [JsonProperty(PropertyName = "name")]
        public string Name { get; set; }

        [JsonProperty(PropertyName = "publicKey")]
        public string PublicKey { get; set; } = "";

        [JsonProperty(PropertyName = "publicKeyTimestamp")]
        public DateTime PublicKeyTimestamp { get; set; } = DateTime.MinValue;

        [JsonProperty(PropertyName = "key")]
        public string Key { get; set; } = "";

        [JsonProperty(PropertyName = "status")]
        public string Status { get; set; }

        /// <summary>
        /// Only the ids are compared, so two records whose AddinId is null also count as equal.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (!(obj is AddinParameters addin))
            {
                return false;
            }

            return addin.AddinId == AddinId;
        }

        public override int GetHashCode()
        {
            // The hash follows Equals: a null id hashes to 0, which matches the null-equals-null
            // case.
            return AddinId?.GetHashCode() ?? 0;
        }
    }
}
