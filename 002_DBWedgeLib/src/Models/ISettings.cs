/*
 * Contract for settings: InitSettings prepares values, and SettingsChanged holds a callback that
 * can be replaced.
 */
using System;

namespace DBWedgeLib.Models
{
    public interface ISettings
    {
        Action SettingsChanged { get; set; }

        void InitSettings();
    }
}
