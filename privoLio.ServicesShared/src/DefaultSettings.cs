/*
 * Keeps application settings in one JSON file as named sections, each keyed by its SectionKey or,
 * for other objects, by its type name. LoadOrCreate must run first. It makes sure the file exists
 * and parses, adds missing default sections, upgrades stored sections when the version rises, and
 * migrates the older nested layout. GetSection<T> and OverrideSectionAndSave throw until then.
 * Reads convert an entry of the shared dictionary to the requested type, and writes replace an
 * entry and rewrite the whole file.
 */
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.IO;
using System.Linq;
using System.Text.Json;

namespace privoLio.ServicesShared
{
    public class DefaultSettings
    {
        private readonly string _settingsFile;
        /// <summary>
        /// The caller's defaults plus a SettingsInfo; they seed missing keys and list the types to
        /// upgrade.
        /// </summary>
        private readonly IEnumerable<object> _sections;
        private readonly int _version = 0;

        /// <summary>
        /// After loading, values are parsed JSON elements; sections added or overridden later hold
        /// the objects themselves, so reads convert them by a JSON round trip.
        /// </summary>
        private IDictionary<string, object> _settings;

        public bool Initialized { get; private set; }

        public DefaultSettings(string settingsFile, IEnumerable<object> sections, int version = 0)
        {
            // Relative names resolve against the working directory at construction time.
            _settingsFile = Path.IsPathFullyQualified(settingsFile) ? settingsFile : Path.Combine(Directory.GetCurrentDirectory(), settingsFile);
            _sections = sections.Concat(new[] { new SettingsInfo() });
            _version = version;
        }

        public void LoadOrCreate()
        {
            // Up to three tries: an unparsable file is archived, and the next pass creates and
            // loads a fresh empty object.
            var attempts = 0;
            bool loadedSuccessfully;

            do
            {
                CreateFileIfNotExists();
                loadedSuccessfully = LoadSettings();

                if (!loadedSuccessfully)
                {
                    ArchiveSettingsFile();
                }

                attempts++;
            }
            while (!loadedSuccessfully && attempts < 3);

            // Defaults must exist before the upgrade and migration, since OverrideSection only
            // replaces existing keys; Initialized is set first because UpgradeSections reads
            // through the guarded GetSection<T>.
            CreateSections();
            Initialized = true;
            UpgradeSections();
            MigrateSettings_1_0_2_22();
        }

        public T? GetSection<T>() where T : new()
        {
            EnsureInitialized();
            return GetSection(typeof(T)) is T result ? result : default;
        }

        public void OverrideSectionAndSave(object sectionObject)
        {
            EnsureInitialized();

            if (OverrideSection(sectionObject))
            {
                SaveSettings();
            }
        }

        private void CreateNewFile()
        {
            var newConfig = new { };
            var defaultConfigString = JsonSerializer.Serialize(newConfig);
            File.WriteAllText(_settingsFile, defaultConfigString);
        }

        private void ArchiveSettingsFile()
        {
            var timestamp = DateTime.Now.ToString("yyyyMMdd_HHmmss");
            var archivePath = _settingsFile + "." + timestamp;
            File.Move(_settingsFile, archivePath);
        }

        private object? GetSection(Type type)
        {
            var key = GetSectionKey(type);

            if (_settings.TryGetValue(key, out var sectionObject))
            {
                // Serializing by runtime type, then deserializing into the target type, handles
                // both stored forms and returns a fresh instance, so edits reach _settings only
                // through an override.
                var sectionJson = JsonSerializer.Serialize(sectionObject, sectionObject.GetType());
                return JsonSerializer.Deserialize(sectionJson, type);
            }

            return default;
        }

        private void EnsureInitialized()
        {
            if (!Initialized)
            {
                throw new InvalidOperationException("Instance must be initialized before calling this method. Call LoadOrCreate to initialize.");
            }
        }

        private bool OverrideSection(object sectionObject)
        {
            var key = sectionObject is SectionOptions sectionOptions
                ? sectionOptions.SectionKey
                : sectionObject.GetType().Name;

            if (_settings.ContainsKey(key))
            {
                _settings[key] = sectionObject;
                return true;
            }

            return false;
        }

        private void CreateSections()
        {
            bool itemAdded = false;

            foreach (var item in _sections)
            {
                var key = item is SectionOptions section ? section.SectionKey : item.GetType().Name;

                if (!_settings.ContainsKey(key))
                {
                    _settings.Add(key, item);
                    itemAdded = true;
                }
            }

            // Saves only when a default was added, so an already complete file is not rewritten.
            if (itemAdded)
            {
                SaveSettings();
            }
        }

        private void UpgradeSections()
        {
            var settingsInfo = GetSection<SettingsInfo>();

            // Example: a stored Version of 0 with a constructor version of 2 upgrades once; equal
            // versions skip this.
            if (settingsInfo is not null && settingsInfo.Version < _version)
            {
                foreach (var item in _sections)
                {
                    var type = item.GetType();
                    // Reading each section as its type and writing it back drops properties the
                    // class no longer has and fills new ones from constructor defaults; the save
                    // happens below.
                    var section = GetSection(type);
                    OverrideSection(section!);
                }

                settingsInfo.Version = _version;
                OverrideSectionAndSave(settingsInfo);
            }
        }

        private string GetSectionKey(Type type)
        {
            // SectionKey is an instance property, so a throwaway instance is built, which needs a
            // public parameterless constructor.
            return typeof(SectionOptions).IsAssignableFrom(type)
                ? (Activator.CreateInstance(type) as SectionOptions)!.SectionKey
                : type.Name;
        }

        private IDictionary<string, object> DeserializeJsonSettings(string fileName)
        {
            var jsonString = File.ReadAllText(fileName);
            // A file holding JSON null yields null here; LoadSettings treats that as a failed
            // load.
            return JsonSerializer.Deserialize<ExpandoObject>(jsonString)!;
        }

        private bool TryDeserializeJsonFile(string fileName, out IDictionary<string, object>? result)
        {
            result = null;

            try
            {
                result = DeserializeJsonSettings(fileName);
                return true;
            }
            catch (JsonException)
            {
                // Only malformed JSON counts as failure; I/O errors propagate to the caller.
                return false;
            }
        }

        private bool LoadSettings()
        {
            if (TryDeserializeJsonFile(_settingsFile, out var settings) && settings != null)
            {
                _settings = settings!;
                return true;
            }

            return false;
        }

        private void SaveSettings()
        {
            var options = new JsonSerializerOptions { WriteIndented = true };
            var newConfigString = JsonSerializer.Serialize(_settings, _settings.GetType(), options);
            // Writing a temp file and parsing it back before the overwriting move leaves the
            // settings file untouched when the output is not valid JSON.
            var tempFile = Path.GetTempFileName();
            File.WriteAllText(tempFile, newConfigString);

            if (TryDeserializeJsonFile(tempFile, out _))
            {
                File.Move(tempFile, _settingsFile, true);
            }
        }

        private void CreateFileIfNotExists()
        {
            if (!File.Exists(_settingsFile))
            {
                var newConfig = new { };
                var defaultConfigString = JsonSerializer.Serialize(newConfig);
                File.WriteAllText(_settingsFile, defaultConfigString);
            }
        }

        private void MigrateSettings_1_0_2_22()
        {
            // Found only in files of the older layout, which nested the sections under "Settings".
            var settingsOld = GetSection<OldSettings>();

            if (settingsOld is not null)
            {
                // Runs after CreateSections, so these top-level keys exist; the old export path
                // becomes the item data directory.
                OverrideSection(settingsOld.Port);
                OverrideSection(settingsOld.MDNS);
                OverrideSection(settingsOld.SystemInfo);

                var settings = GetSection<ItemOptions>();
                if (settings is not null)
                {
                    settings.DataDirectory = settingsOld.Export.Path;
                    OverrideSection(settings);
                }

                // Dropping the old key makes this migration run only once.
                _settings.Remove(settingsOld.SectionKey);

                SaveSettings();
            }
        }

        private class SettingsInfo : SectionOptions
        {
            /// <summary>
            /// Kept out of the JSON; the stored Version records which upgrade has run.
            /// </summary>
            [System.Text.Json.Serialization.JsonIgnore]
            public override string SectionKey => "SettingsInfo";

            public int Version { get; set; }
        }
    }
}
