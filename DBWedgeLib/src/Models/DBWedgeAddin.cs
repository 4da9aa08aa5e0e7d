/*
 * Supplies connector identity defaults: a generated id and a machine-based name are created on
 * first read and kept, while the type tag and this assembly's version are computed on each read
 * and left out of JSON.
 */
using Newtonsoft.Json;
using SharedCore.Models;
using System;
using System.Reflection;

namespace DBWedgeLib.Models
{
    public class DBWedgeAddin : Addin
    {
        private readonly string _version = Assembly.GetExecutingAssembly().GetName().Version.ToString();

        public override string AddinId
        {
            get
            {
                // The GUID is stored on first read, so later reads and serialization return the
                // same id until a non-empty value is set.
                if (string.IsNullOrEmpty(base.AddinId))
                {
                    base.AddinId = Guid.NewGuid().ToString();
                }
                return base.AddinId;
            }
            set => base.AddinId = value;
        }

        public override string Name
        {
            get
            {
                if (string.IsNullOrEmpty(base.Name))
                {
                    base.Name = "Smart Database Connector";
                    if (!string.IsNullOrWhiteSpace(Environment.MachineName))
                    {
                        base.Name += " - " + Environment.MachineName;
                    }
                }
                return base.Name;
            }
            set => base.Name = value;
        }

        [JsonIgnore]
        public override string AddinType => "SDC";

        [JsonIgnore]
        public override string Version => _version;
    }
}
