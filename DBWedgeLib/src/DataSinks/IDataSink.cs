/*
 * Contract for an output: SettingsType names the settings class it expects, and ExecuteStatement
 * applies one message and reports success.
 */
using System;
using DBWedgeLib.Exceptions;
using DBWedgeLib.Models;
using DBWedgeLib.Models.DataSinks;
using SharedCore.Models.Parameters;

namespace DBWedgeLib.DataSinks
{
    public interface IDataSink
    {
        Type SettingsType { get; }

        bool ExecuteStatement(DataSinkData settings, MessageParameters dataToInsert);
    }
}
