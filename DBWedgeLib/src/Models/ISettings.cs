/*
 * Contract for settings that can be initialized and report changes through a settable callback.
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
