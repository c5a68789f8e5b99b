/*
 * Loads name tables for a configuration from a text file read as code page 1251, using regular
 * expressions to turn numbered signal lines and "@UNIT" lines into dictionaries keyed by number.
 * OpenConfiguration builds a Configuration from a file plus a key from
 * ExtUtility.CRC_Asm.GetKeyFromFile. The caller must pass that result to Add before GetSignalName
 * or GetDutyName can find it by hash in the shared static list. Every Configuration constructor
 * also reads a default file and merges its entries into the dictionaries it was given. Lookups
 * return null for an unknown hash and a message string for an unknown number.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;


namespace ConfigurationManager
{
    public static class ConfigManager
    {
        /// <summary>
        /// Shared process-wide store searched by GetConfiguration; if two entries share a hash, the
        /// one added first is returned.
        /// </summary>
        private static List<Configuration> configurations=new List<Configuration>();

        /// <summary>
        /// Очистить настройки
        /// </summary>
        public static void Clear() => configurations.Clear();
        public static void Add(Configuration cfg) => configurations.Add(cfg);


        /// <summary>
        /// Открыть конфигурацию из файла
        /// </summary>
        /// <param name="path">Путь к файлу</param>
        public static Configuration OpenConfiguration(string path)
        {
            var f = File.ReadAllText(path, Encoding.GetEncoding(1251));

            // The constructor also loads the default file, so that file must exist or opening any
            // configuration fails; roles are passed as null, so GetRole on the result always
            // returns null.
            Configuration cfg = new Configuration(
                                        ExtUtility.CRC_Asm.GetKeyFromFile(path),
                                        ReadAllSignals(f),
                                        ReadAllDuties(f),
                                        null) { Name = Path.GetFileName(path) };

            return cfg;
        }

        public static Configuration GetConfiguration(int hash)
        {
            return configurations.FirstOrDefault(c => c.Hash == hash);
        }

        /// <summary>
        /// Получить имя сигнала
        /// </summary>
        /// <param name="hash">Контрольная сумма конфигурации</param>
        /// <param name="signal">Номер сигнала</param>
        /// <returns>Имя сигнала</returns>
        public static string GetSignalName(int hash, int signal)
        {
            Configuration cfg = GetConfiguration(hash);

            if (cfg == null)
                return null;

            // Numbers 21 to 999 are treated as unit numbers offset by 20: signal 25 looks up unit
            // 5. Numbers up to 20 and from 1000 up go to the signal table.
            if (signal > 20 && signal < 1000)
            {
                return GetDutyName(hash, signal-20) ?? $"Сигнал {signal} не найден с конфигурации с ключем: {hash}";
            }

            return cfg.GetSignal(signal) ?? $"Сигнал {signal} не найден с конфигурации с ключем: {hash}";
        }

        /// <summary>
        /// Получить наименование модуля
        /// </summary>
        /// <param name="hash">Контрольная сумма конфигурации</param>
        /// <param name="duty">Привязка</param>
        /// <returns>Наименование модуля</returns>
        public static string GetDutyName(int hash, int duty)
        {
            Configuration cfg = GetConfiguration(hash);
            if (cfg == null)
                return null;

            return cfg.GetDuty(duty) ?? $"Модуль {duty} не найден с конфигурации с ключем: {hash}";
        }

        /// <summary>
        /// Получить все сигналы
        /// </summary>
        /// <returns>Словарь сигналов</returns>
        public static Dictionary<int, string> ReadAllSignals(string file, string regEx = null)
        {
            // The default pattern needs a 4- or 5-digit number, one space, then the name. With
            // Multiline, ^ and $ match at each line, and $ matches before "\n" but not before
            // "\r", which is why the name is stripped of "\r" below.
            string pattern = regEx ?? @"^(?<id>\d{4,5}) (?<name>.+)$";

            Dictionary<int, string> signals = new Dictionary<int, string>();
            Regex regex = new Regex(pattern, RegexOptions.Multiline | RegexOptions.Compiled);

            for (Match m = regex.Match(file); m.Success; m = m.NextMatch())
            {
                var id = int.Parse(m.Groups["id"].Value);
                var name = m.Groups["name"].Value.Replace("\r", "");

                // The indexer is used instead of Add, so a repeated number keeps the name from its
                // last line instead of throwing.
                signals[id] = name;
            }

            return signals;
        }

        /// <summary>
        /// Получить все модули
        /// </summary>
        /// <returns>Словарь модулей</returns>
        public static Dictionary<int, string> ReadAllDuties(string file, string regEx = null)
        {
            // The type word is required for a match but is not stored. A unit number too large for
            // int makes int.Parse throw OverflowException.
            string pattern = regEx ?? @"^@UNIT (?<type>\w+) (?<dutyId>\d+) (?<name>.+)$";

            Dictionary<int, string> duties = new Dictionary<int, string>();
            Regex regex = new Regex(pattern, RegexOptions.Multiline | RegexOptions.Compiled);

            for (Match m = regex.Match(file); m.Success; m = m.NextMatch())
            {
                var dutyId = int.Parse(m.Groups["dutyId"].Value);
                var name = m.Groups["name"].Value.Replace("\r", "");

                duties[dutyId] = name;
            }

            return duties;
        }
    }


    /// <summary>
    /// Конфигурация безопасного ПО
    /// </summary>
    public class Configuration
    {
        private Dictionary<int, string> _signals; //Список сигналов
        private Dictionary<int, string> _duties; //Список привязок
        private Dictionary<int, string> _roles; //Список ролей


        private int    _hash; //Контрольная сумма
        /// <summary>
        /// Relative path, so it is resolved against the process's current working directory, not
        /// the location of the opened file.
        /// </summary>
        private string _defaultCfg = @"./configuration/DefCFG.cfg";

        public Configuration(int hash, Dictionary<int, string> signals,  Dictionary<int, string> duties, Dictionary<int, string> roles)
        {
            _hash    = hash;
            _signals = signals;
            _duties  = duties;
            _roles   = roles;

            LoadDefaultCfg();
        }


        /// <summary>
        /// Контрольная сумма конфигурации
        /// </summary>
        public int Hash { get { return _hash; } }

        /// <summary>
        /// Публичная переменная названия конфигурации
        /// </summary>
        public string Name { get; set; }


        /// <summary>
        /// Прочитать имя сигнала
        /// </summary>
        /// <param name="signal">Сигнал</param>
        /// <returns>Имя сигнала</returns>
        public string GetSignal(int signal)
        {
            if (_signals.ContainsKey(signal))
            {
                return _signals[signal];
            }

            return null;
        }

        /// <summary>
        ///  Прочитать имя привязки
        /// </summary>
        /// <param name="dutyId">Привязка</param>
        /// <returns>Именование привязки</returns>
        public string GetDuty(int dutyId)
        {
            if (_duties.ContainsKey(dutyId))
            {
                return _duties[dutyId];
            }

            return null;
        }

        /// <summary>
        /// Прочитать номенклатурное имя модуля
        /// </summary>
        /// <param name="role">Роль</param>
        /// <returns>Имя модуля</returns>
        public string GetRole(int role)
        {
            // Unlike the signal and unit tables, the role table may be null, as OpenConfiguration
            // passes null for it.
            if (_roles != null && _roles.ContainsKey(role))
            {
                return _roles[role];
            }

            return null;
        }

        /// <summary>
        /// Открыть файл конфигурации
        /// </summary>
        private void LoadDefaultCfg()
        {
            var f = File.ReadAllText(_defaultCfg, Encoding.GetEncoding(1251));

            // The default file uses its own formats: signal numbers may have 1 to 5 digits, and
            // "@UNIT" lines have no type word before the number.
            Dictionary<int, string> signals = ConfigManager.ReadAllSignals(f, @"^(?<id>\d{1,5}) (?<name>.+)$");
            Dictionary<int, string> duties  = ConfigManager.ReadAllDuties(f, @"^@UNIT (?<dutyId>\d+) (?<name>.+)$");
            

            foreach (KeyValuePair<int, string> s in signals)
            {
                // Dictionary.Add throws ArgumentException when the key already exists. A number
                // present in both the opened file and the default file therefore makes
                // construction fail. The dictionaries passed to the constructor are modified in
                // place.
                _signals.Add(s.Key, s.Value);
            }

            foreach (KeyValuePair<int, string> d in duties)
            {
                _duties.Add(d.Key, d.Value);
            }
        }
    }
}
