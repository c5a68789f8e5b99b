/*
 * Checks reading end to end: the configuration key as a CRC-32 of the file and choosing the .cfg
 * that matches a log's key. It also covers decoding each kind of record TestLog writes, the change
 * list for a record, signal names from the loaded configuration, and how managers answer missing
 * files and unknown events.
 */
using ConfigurationManager;
using ExtUtility;
using LogReader.Models.Events;
using LogReader.Models.FingerPrints;
using LogReader.ViewModels;
using System;
using System.Linq;
using System.Text;
using Xunit;

namespace LogReader.Tests
{
    public class ReadingTests
    {
        [Fact]
        public void ConfigurationKey_IsCrc32OfTheFile()
        {
            var path = System.IO.Path.GetTempFileName();
            System.IO.File.WriteAllText(path, "123456789", Encoding.ASCII);

            // 0xCBF43926 is the standard CRC-32 check value for ASCII "123456789"; the method
            // returns it as an int, hence the unchecked cast.
            Assert.Equal(unchecked((int)0xCBF43926), CRC_Asm.GetKeyFromFile(path));
        }

        [Fact]
        public void OpeningLogWithConfigurations_ListsItsCfgAndReadsRecords()
        {
            var records = TestLog.Write();
            var openBin = new OpenBinViewModel { BinPath = TestLog.LogPath };

            // The log's records carry station.cfg's key, and ObjectName keeps the space that
            // follows @OBJECT in the cfg text.
            var cfg = Assert.Single(openBin.CfgList);
            Assert.Equal("station.cfg", cfg.Name);
            Assert.Equal(" Станция", cfg.ObjectName);

            var otherLog = System.IO.Path.Combine(TestLog.Folder, "other.bin");
            var otherKey = (uint)CRC_Asm.GetKeyFromFile(System.IO.Path.Combine(TestLog.Folder, "other.cfg"));
            System.IO.File.WriteAllBytes(otherLog, TestLog.Bytes(1, 100, otherKey, 255, 2, 0));
            // Both cfg files sit in the same folder, so switching BinPath to a log keyed by
            // other.cfg shows the list is chosen by key, not by folder.
            openBin.BinPath = otherLog;
            Assert.Equal("other.cfg", Assert.Single(openBin.CfgList).Name);

            var change = records[1];
            // Record 2's signal bytes 0xE9, 0x03 read little-endian as 1001, which station.cfg
            // names Насос.
            Assert.Equal("2", change.recordNumber.ToString());
            Assert.Equal(TestLog.Time(TestLog.Day(1)), change.recordTime.ToString());
            Assert.Equal("Изменение сигнала", change.recordEventType.ToString());
            Assert.Equal("Насос", change.RecordSignalTranslate.Translation);
            Assert.Equal("Дискретный", change.RecordFormatTranslate.Translation);
            Assert.Equal("Состояние: вкл ➔ выкл \n", change.info.Translation);
            Assert.Equal("info", change.info.Event.Id);
        }

        [Fact]
        public void RecordKinds_AreInterpretedByTheirFormats()
        {
            var records = TestLog.Write();
            Assert.Equal(6, records.Count);

            // The header record has type byte 255 and is reported with the event type DICT_ERROR.
            var header = records[0];
            Assert.Equal(1, header.RecordId);
            Assert.Equal("DICT_ERROR", header.recordEventType.ToString());
            Assert.Contains("Версия: 2", header.GetDebugDefinition);

            // Signal bytes 0xEA, 0x03 give 1002, which station.cfg names Задвижка.
            var switchOn = records[2];
            Assert.Equal("Задвижка", switchOn.RecordSignalTranslate.Translation);
            Assert.Contains("Состояние: Авария", switchOn.info.Translation);
            Assert.Equal("alarm", switchOn.info.Event.Id);

            var fault = records[3];
            Assert.Equal("Отказ модуля", fault.info.Translation);
            Assert.Equal("fault", fault.info.Event.Id);
            Assert.Equal("Модуль ввода", Models.Translate.TranslateMetods.CompareTranslation(fault.GetRecordStorage()).CommonValues["duty"].Item2);

            var diagnostics = Models.Translate.TranslateMetods.CompareTranslation(records[4].GetRecordStorage()).CommonValues;
            Assert.Equal("230", diagnostics["voltage"].Item2);
            Assert.Equal("Норма", diagnostics["message"].Item2);

            // Record 6 carries UnknownKey, for which no configuration is loaded, and time 0, which
            // is shown as undefined.
            Assert.Equal($"1001 [ОТСТУТСТВУЕТ КОФИГУРАЦИЯ С КЛЮЧЕМ: {(int)TestLog.UnknownKey}]", records[5].RecordSignalTranslate.Translation);
            Assert.Equal("Значение не определено", records[5].recordTime.ToString());

            var kwargs = new Kwargs { DictPointer = "ev_type_t", Alternative = new Alternative { Values = "~2", AlternativeDictionary = "state_t", MemoryName = "alt" } };
            // FormatMemory is static, so "alt" stays set after this line. With alt 1, which
            // matches "~2", the value 3 reads as вкл; with alt 2, it reads as Диагностика.
            FormatMemory.SetVariable("alt", new System.Collections.BitArray(new byte[] { 1 }));
            Assert.Equal("вкл", Models.Interpritators.BaseInterpritators.DictInterpritator(kwargs, new System.Collections.BitArray(new byte[] { 3 })));
            FormatMemory.SetVariable("alt", new System.Collections.BitArray(new byte[] { 2 }));
            Assert.Equal("Диагностика", Models.Interpritators.BaseInterpritators.DictInterpritator(kwargs, new System.Collections.BitArray(new byte[] { 3 })));
        }

        [Fact]
        public void RecordDetails_ListWhatChanged()
        {
            var records = TestLog.Write();
            var info = new InfoViewModel { Storage = records[1].GetRecordStorage() };

            // Only the state differs between its old and new values, so exactly one change is
            // listed, while the signal stays among the common values.
            var changed = Assert.Single(info.UncommonValues);
            Assert.Equal("Состояние", changed.Name);
            Assert.Equal("вкл", changed.OldValue);
            Assert.Equal("выкл", changed.NewValue);
            Assert.Contains(info.TranslateInfo.CommonValues.Values, v => v.Item1 == "Сигнал" && v.Item2 == "Насос");

            var oneSided = new Models.Translate.CompareTranslateInfo();
            oneSided.UncommonValuesRight.Add("state", Tuple.Create("Состояние", "вкл"));
            // An entry present only on the right side gets an empty left value and is keyed by its
            // display name, not by "state".
            Assert.Equal(Tuple.Create("", "вкл"), oneSided.UncommonValues["Состояние"]);
        }

        [Fact]
        public void SignalNames_ComeFromCfgDefaultsAndModules()
        {
            TestLog.Write();
            int key = CRC_Asm.GetKeyFromFile(TestLog.CfgPath);

            Assert.Equal("Насос", ConfigManager.GetSignalName(key, 1001));
            Assert.Equal("Общий отказ", ConfigManager.GetSignalName(key, 1));
            Assert.Equal("Модуль ввода", ConfigManager.GetSignalName(key, 23));
            Assert.Equal("Процессорный модуль", ConfigManager.GetSignalName(key, 21));
            // An unknown signal gives a message that includes the key, while a key with no loaded
            // configuration gives null.
            Assert.Equal($"Сигнал 5000 не найден с конфигурации с ключем: {key}", ConfigManager.GetSignalName(key, 5000));
            Assert.Null(ConfigManager.GetSignalName(key + 1, 1001));
        }

        [Fact]
        public void Managers_RefuseMissingFilesAndUnknownEvents()
        {
            TestLog.Write();

            Assert.Throws<ArgumentException>(() => FingerPrintManager.LoadFormatFromJson("missing.json"));
            Assert.Throws<ArgumentException>(() => EventManager.LoadEventFromJson("missing.json"));
            // Lookups of a null or unknown event id return null rather than throwing, unlike
            // loading a missing file.
            Assert.Null(EventManager.GetEvent(null));
            Assert.Null(EventManager.GetEvent("unknown"));
            Assert.Equal(new[] { "info", "fault", "alarm" }, EventManager.GetListEvents.Keys.ToArray());
        }
    }
}
