/*
 * Keeps one shared AppSettings instance in memory and saves it as indented JSON in
 * configuration\AppSettings.json under the working directory. Initialize must run first. It sets
 * the debug flag from the -debug command-line argument or an attached debugger, then replaces the
 * defaults with the file's contents if the file exists. Each static property reads or writes the
 * shared instance. Setters raise SettingsChanged with a null sender and, except for IsDebug,
 * rewrite the whole file, so one change saves every field.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;

namespace LogReader.Models
{
    /// <summary>
    /// Data shape of the JSON file. Each property maps to a key of the same name, and keys missing
    /// from the file keep the C# defaults (0 or null), except EventsToInclude, which starts empty.
    /// </summary>
    public class AppSettings
    {
        [JsonProperty("RecordsBefore")]
        public int RecordsBefore { get; set; }

        [JsonProperty("RecordsAfter")]
        public int RecordsAfter { get; set; }

        [JsonProperty("DefaultEventId")]
        public string DefaultEventId { get; set; }

        [JsonProperty("OldDefaultSignalPath")]
        public string OldDefaultSignalPath { get; set; }

        [JsonProperty("NewDefaultSignalPath")]
        public string NewDefaultSignalPath { get; set; }

        [JsonProperty("DefaultSignalPath")]
        public string DefaultSignalPath { get; set; }

        [JsonProperty("PrintWarningThreshold")]
        public int PrintWarningThreshold { get; set; }

        [JsonProperty("EventsToInclude")]
        public Dictionary<string, bool> EventsToInclude { get; set; } = new Dictionary<string, bool>();
    }

    public static class AppSettingsManager
    {
        /// <summary>
        /// LoadSettings replaces this object as a whole. A reference taken earlier, such as the
        /// EventsToInclude dictionary, then still points at the old instance.
        /// </summary>
        private static AppSettings _settings = new AppSettings();
        /// <summary>
        /// Held only in memory. AppSettings has no matching field, so the debug state is never
        /// written to the file.
        /// </summary>
        private static bool _isDebug = false;

        /// <summary>
        /// Relative path, so it resolves against the process's current directory, not the
        /// executable's folder.
        /// </summary>
        private static readonly string _settingsPath = Path.Combine(
            ".\\configuration", "AppSettings.json");

        /// <summary>
        /// Static event with no payload. Handlers get null as sender and must read whichever
        /// property they care about again.
        /// </summary>
        public static event EventHandler SettingsChanged;

        public static bool IsDebug
        {
            get => _isDebug;
            set
            {
                // Only a real change raises the event, so setting the same value twice notifies
                // once.
                if (_isDebug != value)
                {
                    _isDebug = value;
                    SettingsChanged?.Invoke(null, EventArgs.Empty);
                }
            }
        }

        public static int PrintWarningThreshold
        {
            get => _settings.PrintWarningThreshold;
            // This setter has no equality check: every assignment raises SettingsChanged and
            // rewrites the file, even when the value is unchanged.
            set
            {
                _settings.PrintWarningThreshold = value;
                SettingsChanged?.Invoke(null, EventArgs.Empty);
                SaveSettings();
            }
        }

        public static int RecordsBefore
        {
            get => _settings.RecordsBefore;
            set
            {
                if (_settings.RecordsBefore != value)
                {
                    _settings.RecordsBefore = value;
                    SettingsChanged?.Invoke(null, EventArgs.Empty);
                    SaveSettings();
                }
            }
        }

        public static int RecordsAfter
        {
            get => _settings.RecordsAfter;
            set
            {
                if (_settings.RecordsAfter != value)
                {
                    _settings.RecordsAfter = value;
                    SettingsChanged?.Invoke(null, EventArgs.Empty);
                    SaveSettings();
                }
            }
        }

        public static Dictionary<string, bool> EventsToInclude
        {
            get => _settings.EventsToInclude;
            // Assigning replaces the dictionary, raises the event and saves. Editing entries
            // inside the dictionary returned by the getter does neither, so edits are saved only
            // when the dictionary is assigned back.
            set
            {
                _settings.EventsToInclude = value;
                SettingsChanged?.Invoke(null, EventArgs.Empty);
                SaveSettings();
            }
        }

        public static string DefaultEventId
        {
            get => _settings.DefaultEventId;
            set
            {
                if (_settings.DefaultEventId != value)
                {
                    _settings.DefaultEventId = value;
                    SettingsChanged?.Invoke(null, EventArgs.Empty);
                    SaveSettings();
                }
            }
        }

        public static string OldDefaultSignalPath
        {
            get => _settings.OldDefaultSignalPath;
            set
            {
                if (_settings.OldDefaultSignalPath != value)
                {
                    _settings.OldDefaultSignalPath = value;
                    SettingsChanged?.Invoke(null, EventArgs.Empty);
                    SaveSettings();
                }
            }
        }

        public static string NewDefaultSignalPath
        {
            get => _settings.NewDefaultSignalPath;
            set
            {
                if (_settings.NewDefaultSignalPath != value)
                {
                    _settings.NewDefaultSignalPath = value;
                    SettingsChanged?.Invoke(null, EventArgs.Empty);
                    SaveSettings();
                }
            }
        }

        public static string DefaultSignalPath
        {
            get => _settings.DefaultSignalPath;
            set
            {
                if (_settings.DefaultSignalPath != value)
                {
                    _settings.DefaultSignalPath = value;
                    SettingsChanged?.Invoke(null, EventArgs.Empty);
                    SaveSettings();
                }
            }
        }

        public static void Initialize()
        {
            // GetCommandLineArgs includes the executable path as its first element. The match is
            // exact and case-sensitive, so only "-debug" counts.
            var args = Environment.GetCommandLineArgs();
            bool debugInArgs = args.Contains("-debug");
            bool isDebugAttached = Debugger.IsAttached;

            // This runs before loading, so SettingsChanged may fire while the shared settings
            // still hold defaults.
            IsDebug = debugInArgs || isDebugAttached;

            LoadSettings();
        }

        public static void ToggleDebug()
        {
            IsDebug = !IsDebug;
        }

        /// <summary>
        /// If the file is missing, the current settings stay. If the JSON deserializes to null,
        /// they also stay. Any read or parse error shows a message box and resets everything to
        /// defaults.
        /// </summary>
        public static void LoadSettings()
        {
            try
            {
                if (File.Exists(_settingsPath))
                {
                    string json = File.ReadAllText(_settingsPath);
                    var loadedSettings = JsonConvert.DeserializeObject<AppSettings>(json);
                    if (loadedSettings != null)
                    {
                        _settings = loadedSettings;

                        // A file that lacks EventsToInclude or sets it to null gets an empty
                        // dictionary, so callers can index it without a null check.
                        if (_settings.EventsToInclude == null)
                        {
                            _settings.EventsToInclude = new Dictionary<string, bool>();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show($"Ошибка при загрузке настроек: {ex.Message}",
                              "Ошибка", MessageBoxButton.OK, MessageBoxImage.Error);
                _settings = new AppSettings();
            }
        }

        /// <summary>
        /// Creates the configuration folder on first save. Any IO or serialization error is shown
        /// to the user and swallowed, so callers cannot tell whether the write succeeded.
        /// </summary>
        public static void SaveSettings()
        {
            try
            {
                string json = JsonConvert.SerializeObject(_settings, Formatting.Indented);
                string directory = Path.GetDirectoryName(_settingsPath);

                if (!string.IsNullOrEmpty(directory) && !Directory.Exists(directory))
                {
                    Directory.CreateDirectory(directory);
                }

                File.WriteAllText(_settingsPath, json);
            }
            catch (Exception ex)
            {
                MessageBox.Show($"Ошибка при сохранении настроек: {ex.Message}",
                              "Ошибка", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }
    }
}
