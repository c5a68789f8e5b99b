/*
 * Holds the process-wide TranslateList and replaces it from a UTF-8 JSON file. It then expands
 * each rule's Value text with CalculateValues, which Rule.Check depends on. A missing file throws
 * ArgumentException and leaves the current list in place.
 */
using Newtonsoft.Json;
using System;
using System.IO;
using System.Text;

namespace LogReader.Models.Translate
{
    public static class TranslateManager
    {
        private static TranslateList _translates = new TranslateList();
        public static TranslateList Translates => _translates;
      
        public static void LoadTranslateFromJson(string path)
        {
            if (File.Exists(path))
            {
                _translates = JsonConvert.DeserializeObject<TranslateList>(File.ReadAllText(path, Encoding.UTF8));
                foreach (Translate translate in _translates.Translates)
                {
                    foreach (Rule rule in translate.Rules)
                    {
                         rule.CalculateValues();
                    }
                }
            }
            else
            {
                throw new ArgumentException("Formats.json file is not exists");
            }
        }
    }
}
