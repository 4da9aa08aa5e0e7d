/*
 * Chooses how ScriptingDataSink runs its script; Default is the zero value and takes the
 * command-line path.
 */
using SharedCore.Models.Parameters;

namespace DBWedgeLib.Models.DataSinks
{
    public enum ScriptingHost
    {
        Default,
        PowerShell,
        CommandLine
    }
}
