/*
 * Describes a displayable message and its JSON form, mapping the lowercase property names through
 * the attributes. Each message has default text, translations as lang/text pairs, flags for where
 * it appears, a version filter string and an optional validity window.
 */
using System;
using Newtonsoft.Json;

namespace SharedCore.Models
{	
	public class InfoMessage
	{
        [JsonProperty(PropertyName = "id")]
        public int ID { get; set; }

        [JsonProperty(PropertyName = "text")]
        public string Text { get; set; }

        [JsonProperty(PropertyName = "translation")]
        public InfoMessageTranslation[] Translation { get; set; }

        [JsonProperty(PropertyName = "showInApp")]
        public bool ShowInApp { get; set; }

        [JsonProperty(PropertyName = "showInAndroid")]
        public bool ShowInAndroid { get; set; }

        [JsonProperty(PropertyName = "showInIOS")]
        public bool ShowInIOS { get; set; }

        [JsonProperty(PropertyName = "showInAddin")]
        public bool ShowInAddin { get; set; }

        [JsonProperty(PropertyName = "showInVersion")]
        public string ShowInVersion { get; set; }

        /// <summary>
        /// Nullable, so JSON lacking validFrom or validTo leaves null here rather than
        /// DateTime.MinValue.
        /// </summary>
        [JsonProperty(PropertyName = "validFrom")]
        public DateTime? ValidFrom { get; set; }

        [JsonProperty(PropertyName = "validTo")]
        public DateTime? ValidTo { get; set; }
	}

    public class InfoMessageTranslation
    {
        [JsonProperty(PropertyName = "lang")]
        public string Lang { get; set; }

        [JsonProperty(PropertyName = "text")]
		public string Text { get; set; }
    }
}
