/*
 * Holds the description list that maps dictionary names to event texts. It is read from a UTF-8
 * JSON file and looked up by id.
 */
using ConfigurationManager;
using ExtUtility;
using LogReader.Models.Formats;
using LogReader.Models.Interpritators;
using Newtonsoft.Json;
using System;
using System.Linq;
using System.Text;

namespace LogReader.Models.Descroptions
{
    static class DescroptionManager
    {
        private static DescriptionList _descriptions = new DescriptionList();
        public static DescriptionList DescriptionList => _descriptions;
        public static void LoadDescriptionFromJson(string path)
        {
            if (System.IO.File.Exists(path))
            {
                // The new list replaces the old one. Until a successful load, Descriptions is null
                // and every lookup yields null.
                _descriptions = JsonConvert.DeserializeObject<DescriptionList>(
                    System.IO.File.ReadAllText(path, Encoding.UTF8));
            }
            else
            {
                throw new ArgumentException("Description.json file is not exists");
            }
        }
    }
    class DescriptionList
    {
        [JsonProperty("DescriptionList")]
        public BaseDescription[] Descriptions { get; set; }
        public BaseDescription GetDescriptions(string id)
        {
            // Returns null when the list was never filled or no entry has this id. With duplicate
            // ids, the first match wins.
            return Descriptions?.FirstOrDefault(e => e.id == id);
        }
    }
}
