using System;
using SharedCore.Models.Parameters;

namespace SharedCore.Models
{
    public class Addin
    {
        public virtual string AddinId { get; set; }
        public virtual string Name { get; set; }
        public virtual string Version { get; set; }
        public virtual string AddinType { get; set; }

        public Addin() { }

        public Addin(AddinParameters addin, string versionCode = "N/A")
        {
            AddinId = addin.AddinId;
            Name = addin.Name;

            if (versionCode != null)
            {
                if (versionCode.Contains("_"))
                {
                    string[] tokens = versionCode.Split('_');
                    AddinType = tokens[0];
                    Version = tokens[1];
                }
                else
                {
                    Version = versionCode;
                }
            }

            switch (AddinType)
            {
                case "O":
                    AddinType = "Office";
                    break;
            }
        }


        public AddinParameters ToParameters() => new AddinParameters() { AddinId = AddinId, Name = Name };

        public string GetVersionCode() => $"{AddinType}_{Version}";


    }
}
