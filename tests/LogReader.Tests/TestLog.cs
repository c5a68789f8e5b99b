/*
 * Builds the shared fixture for the tests. A static constructor loads the shipped JSON
 * configuration once. Write creates a fresh folder holding two .cfg files and a six-record log,
 * loads only station.cfg, and reads the log back. The static path properties are replaced on each
 * Write, and the assembly attribute turns off parallel test runs, so one test's Write never
 * overlaps another's.
 */
using ExtUtility;
using LogReader.Models;
using LogReader.Models.Descroptions;
using LogReader.Models.Events;
using LogReader.Models.FingerPrints;
using LogReader.Models.Formats;
using LogReader.Models.Translate;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using Xunit;
using Record = LogReader.Models.Record;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace LogReader.Tests
{
    /// <summary>
    /// Shipped configuration, loaded as MainWindowViewModel does, and a log with its .cfg written by the test.
    /// </summary>
    public static class TestLog
    {
        /// <summary>
        /// A record key for which no .cfg is written or loaded.
        /// </summary>
        public const uint UnknownKey = 0x12345678;

        static TestLog()
        {
            // Relative paths resolve against the working directory, which must contain the
            // configuration folder.
            FingerPrintManager.LoadFormatFromJson(@".\configuration\FingerPrints.json");
            FormatManager.LoadFormatFromJson(@".\configuration\Formats.json");
            DescroptionManager.LoadDescriptionFromJson(@".\configuration\Description.json");
            TranslateManager.LoadTranslateFromJson(@".\configuration\Translate.json");
            EventManager.LoadEventFromJson(@".\configuration\Event.json");
            // AppSettingsManager.LoadSettings shows a MessageBox on error, which Mono cannot compile.
            typeof(AppSettingsManager).GetField("_settings", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null,
                JsonConvert.DeserializeObject<AppSettings>(File.ReadAllText("configuration/AppSettings.json")));
        }

        public static string Folder { get; private set; }
        public static string CfgPath { get; private set; }
        public static string LogPath { get; private set; }

        /// <summary>Writes station.cfg, a second cfg and log.bin into a new folder; returns the records read with station.cfg loaded.</summary>
        public static List<Record> Write()
        {
            // A new GUID folder per call keeps each test's files apart.
            Folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            Directory.CreateDirectory(Folder);
            CfgPath = Path.Combine(Folder, "station.cfg");
            File.WriteAllText(CfgPath, "@OBJECT Станция\n1001 Насос\n1002 Задвижка\n@UNIT MOD 3 Модуль ввода\n", Encoding.GetEncoding(1251));
            File.WriteAllText(Path.Combine(Folder, "other.cfg"), "@OBJECT Другая\n1001 Другой\n", Encoding.GetEncoding(1251));
            // The key is the CRC-32 of the bytes just written, so it changes with the cfg's text
            // or encoding.
            uint key = (uint)CRC_Asm.GetKeyFromFile(CfgPath);

            var train = new List<byte> { 1, 4, 230, 0, 0, 0, 2, 5 };
            train.AddRange(Encoding.GetEncoding(1251).GetBytes("Норма"));
            train.Add(255);

            LogPath = Path.Combine(Folder, "log.bin");
            File.WriteAllBytes(LogPath, new[]
            {
                Bytes(1, 100, key, 255, 2, 0),
                Bytes(2, Day(1), key, 1, 0xE9, 0x03, 1, 1, 0),
                Bytes(3, Day(2), key, 1, 0xEA, 0x03, 1, 0, 1),
                Bytes(4, Day(3), key, 2, 3, 0, 7),
                Bytes(5, Day(4), key, 3, train.ToArray()),
                Bytes(6, 0, UnknownKey, 1, 0xE9, 0x03, 1, 1, 0),
            }.SelectMany(b => b).ToArray());

            // Only station.cfg is loaded, so records keyed by other.cfg or UnknownKey have no
            // loaded configuration.
            ConfigurationManager.ConfigManager.Clear();
            ConfigurationManager.ConfigManager.Add(ConfigurationManager.ConfigManager.OpenConfiguration(CfgPath));
            return Reader.ReadFile(LogPath, true);
        }

        /// <summary>
        /// One day is 86400 seconds, so Day(2) is 172800.
        /// </summary>
        public static uint Day(int days) => (uint)(days * 86400);

        /// <summary>
        /// Gives the expected text of a record time: the given seconds after 2001-01-01, formatted
        /// in the current culture.
        /// </summary>
        public static string Time(uint seconds) => new DateTime(2001, 1, 1).AddSeconds(seconds).ToString();

        /// <summary>
        /// Lays out a 64-byte record in BitConverter's machine byte order: number at 0, time at 4,
        /// key at 8, type at 12 and event bytes from 13. The rest stays zero, and more than 51
        /// event bytes makes CopyTo throw.
        /// </summary>
        public static byte[] Bytes(uint number, uint time, uint key, byte type, params byte[] ev)
        {
            var record = new byte[64];
            BitConverter.GetBytes(number).CopyTo(record, 0);
            BitConverter.GetBytes(time).CopyTo(record, 4);
            BitConverter.GetBytes(key).CopyTo(record, 8);
            record[12] = type;
            ev.CopyTo(record, 13);
            return record;
        }
    }
}
