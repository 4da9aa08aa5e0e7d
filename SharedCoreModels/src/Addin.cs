/*
 * Holds an add-in's identity, key data and version, built from AddinParameters plus a separate
 * version code and converted back to AddinParameters. The constructor splits the code into a type
 * prefix and a version, and GetVersionCode joins them again.
 */
using SharedCore.Models.Parameters;
using System;

namespace SharedCore.Models
{
    public class Addin
    {
        public virtual string AddinId { get; set; }
        public virtual string Name { get; set; }
        public virtual string PublicKey { get; set; }
        public virtual DateTime? PublicKeyTimestamp { get; set; }
        public virtual string Version { get; set; }
        public virtual string AddinType { get; set; }
        
        public Addin() { }

        /// <summary>
        /// A code such as "O_1.2" gives AddinType "Office" and Version "1.2". A code without '_'
        /// sets only Version, and a null code leaves both null. Only the first two '_' pieces are
        /// kept.
        /// </summary>
        public Addin(AddinParameters addin, string versionCode = "N/A")
        {
            if (addin == null)
                throw new ArgumentNullException(nameof(addin));
            AddinId = addin.AddinId;
            Name = addin.Name;
            if (versionCode != null)
            {
                if (versionCode.Contains("_"))
                {
                    var parts = versionCode.Split('_');
                    AddinType = parts[0];
                    Version = parts[1];
                }
                else
                {
                    Version = versionCode;
                }
            }
            if (AddinType == "O")
                AddinType = "Office";
        }

        public AddinParameters ToParameters()
        {
            var result = new AddinParameters() { AddinId = AddinId, Name = Name };
            result.PublicKey = PublicKey ?? "";
            result.PublicKeyTimestamp = PublicKeyTimestamp ?? DateTime.MinValue;
            return result;
        }

        public AddinParameters ToParametersWithoutPublicKeyData()
        {
            return new AddinParameters() { AddinId = AddinId, Name = Name };
        }

        /// <summary>
        /// Joins with '_' even when a part is null, so an add-in with no type gives "_1.2", and one
        /// built from "O_1.2" gives "Office_1.2".
        /// </summary>
        public string GetVersionCode()
        {
            return AddinType + '_' + Version;
        }
    }
}
