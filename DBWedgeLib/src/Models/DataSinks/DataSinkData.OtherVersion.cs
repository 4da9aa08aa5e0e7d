/*
 * Holds a data sink's identity and settings, and is read and written as JSON through
 * DataSinkDataConverter. Equality and hashing look only at Id, so two sinks with the same Id match
 * even when Name or Type differ.
 */
using DBWedgeLib.Models.DataSinks.Files.TextFile;
using DBWedgeLib.Static;
using DBWedgeLib.Static.JsonConversion;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace DBWedgeLib.Models.DataSinks
{
    [JsonConverter(typeof(DataSinkDataConverter))]
    public class DataSinkData : IEquatable<DataSinkData>
    {
        public virtual string Id { get; set; }




        /// <summary>
        /// The private setter means only code inside this class can assign Type.
        /// </summary>
        public virtual string Type { get; private set; }
        public virtual string Name { get; set; }
        public virtual string Comments { get; set; } = string.Empty;
        public virtual bool IsPaused { get; set; }

        public DataSinkData GetSafeInstance()
        {
            // Comments is not copied, so the copy keeps its default empty string.
            return new DataSinkData
            {
                Id = Id,
                Type = Type,
                Name = Name,
                IsPaused = IsPaused,
            };
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as DataSinkData);
        }

        public bool Equals(DataSinkData other)
        {
            // Two instances whose Ids are both null count as equal.
            return other != null &&
                   Id == other.Id;
        }

        public override int GetHashCode()
        {
            // A null Id hashes to 0 here, so the result is just the constant.
            return 539060726 + EqualityComparer<string>.Default.GetHashCode(Id);
        }
    }
}
