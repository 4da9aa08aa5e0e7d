using DBWedgeLib.Models.DataSinks;
using SharedCore.Models.Parameters;
using System;

namespace DBWedgeLib.DataSinks
{
    /// <summary>
    /// A database target kind; SettingsType names the settings type it expects.
    /// </summary>
    public interface IDataSink
    {
        public Type SettingsType { get; }
        /// <summary>
        /// Returns whether the data was inserted into the target described by settings.
        /// </summary>
        bool Insert(DataSinkData settings, MessageParameters dataToInsert);
    }
}
