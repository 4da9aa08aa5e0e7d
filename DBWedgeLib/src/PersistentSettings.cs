/*
 * Keeps a settings object mirrored in a JSON file. The constructor loads the file, first writing
 * InitSettings defaults when it is absent, then swaps in the deserialized instance, whose
 * SettingsChanged events rewrite the whole file.
 */
using DBWedgeLib.Models;
using Newtonsoft.Json;
using System;
using System.IO;

namespace DBWedgeLib
{
    public class PersistentSettings<T> where T : class, ISettings, new()
    {
        private T _settings;
        private readonly string _filePath;

        public PersistentSettings(T settings, string filePath)
        {
            _settings = settings;
            _filePath = filePath;
            LoadSettings();
        }

        public T Value
        {
            get { return _settings; }
        }

        /// <summary>
        /// Loads the settings file from disk
        /// </summary>
        private void LoadSettings()
        {
            if (!File.Exists(_filePath))
            {
                _settings.InitSettings();
                SaveSettings();
            }

            // The handler is attached only after deserialization, so saves come from the loaded
            // object.
            _settings.SettingsChanged -= SaveSettings;

            string json = File.ReadAllText(_filePath);
            // This replaces the caller's instance, so Value returns a different object than the
            // one passed in.
            _settings = JsonConvert.DeserializeObject<T>(json);
            
            _settings.SettingsChanged += SaveSettings;
        }

        /// <summary>
        /// Saves the settings file in memory to disk
        /// </summary>
        private void SaveSettings()
        {
            //Convert settings to json
            string json = JsonConvert.SerializeObject(_settings, Formatting.Indented);

            FileInfo fileInfo = new FileInfo(_filePath);
            // A missing directory would make the write fail.
            if (!fileInfo.Directory.Exists)
            {
                fileInfo.Directory.Create();
            }

            //Write the string to the settings file
            File.WriteAllText(_filePath, json);
        }
    }
}
