/*
 * Declares a contract for types exposing a readable, writable parameterless callback.
 */
using System;

namespace DBWedgeLib.Models
{
    public interface ISettingsChanged
    {
        /// <summary>
        /// Assigning replaces any held delegate; += combines through get and set.
        /// </summary>
        Action SettingsChanged { get; set; }
    }
}
