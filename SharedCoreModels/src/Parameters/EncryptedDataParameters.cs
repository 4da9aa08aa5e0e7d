/*
 * Holds two strings, a cipher and an IV, read from the JSON names "cipher" and "iv".
 */
using Newtonsoft.Json;

namespace SharedCore.Models.Parameters
{
    public class EncryptedDataParameters
    {
        [JsonProperty(PropertyName = "cipher")]
        public string Cipher { get; set; }

        [JsonProperty(PropertyName = "iv")]
        public string IV { get; set; }
    }
}
