/*
 * Holds a JSON-loaded table of event descriptions keyed by integer id and returns the text for a
 * key. GetEvent takes the first record whose key matches, and falls back to the DefaultEvent text
 * when the array is null, nothing matches, or the match has a null description.
 */
using Newtonsoft.Json;
using System.Linq;

namespace LogReader.Models.Descroptions
{
    class BaseDescription
    {
        [JsonProperty("Events")]
        public DescriptionRecord[] EventDescriptions { get; set; }

        [JsonProperty("DefaultEvent")]
        private readonly string DefaultEventDescription = null;
        [JsonProperty("Des_id")]
        public readonly string id = "-1";

        public string GetEvent(int key)
        {
            return EventDescriptions?.FirstOrDefault(e => e.key == key)?.description ?? DefaultEventDescription;
        }
      
    }


    class DescriptionRecord
    {
        [JsonProperty("id")]
        public readonly int key;
        [JsonProperty("des")]
        public readonly string description;


        public DescriptionRecord(int key, string description)
        {
            this.key = key;
            this.description = description;
        }
    }
}
