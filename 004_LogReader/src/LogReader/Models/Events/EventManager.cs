/*
 * Loads event definitions from the "EventList" array of a UTF-8 JSON file into a shared dictionary
 * keyed by each event's Id, and answers lookups from it. Until a load succeeds the dictionary is
 * empty, so GetEvent returns null for every id.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace LogReader.Models.Events
{
    public class Event
    {
        public string Id { get; set; }
        public string Description { get; set; }
        public string Color { get; set; }
        public int Priority { get; set; }
    }

    public static class EventManager
    {
        private static Dictionary<string, Event> _events = new Dictionary<string, Event>();
        public static Dictionary<string, Event> GetListEvents => _events;

        public static void LoadEventFromJson(string path)
        {
            if (File.Exists(path))
            {
                // The whole dictionary is replaced, not merged; a missing "EventList" key or a
                // duplicate Id throws before the assignment, leaving the previous events in place.
                _events = JsonConvert.DeserializeObject<Dictionary<string, Event[]>>(
                    File.ReadAllText(path, Encoding.UTF8))["EventList"].ToDictionary(e => e.Id);
            }
            else
            {
                throw new ArgumentException("Event.json file is not exists");
            }
        }

        public static Event GetEvent(string id)
        {
            // The null check comes first because TryGetValue throws on a null key.
            return id != null && _events.TryGetValue(id, out var e) ? e : null;
        }
    }
}
