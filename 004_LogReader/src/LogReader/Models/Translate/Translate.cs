/*
 * Models the translation rules read from JSON and the results built from them. A Rule names a
 * slash-separated path into a RecordStorage tree and a set of accepted numbers. A LambdaTranslate
 * holds rules that must all match, plus the text to show, and derives short and tooltip forms from
 * texts shaped like "Name: old ➔ new". Translate adds an event id, TranslateInfo collects the
 * units and events produced for one record, and CompareTranslateInfo holds side-by-side parameter
 * texts.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace LogReader.Models.Translate
{

    /// <summary>
    /// Values is filled by CalculateValues for rules read from JSON, or is set directly for rules
    /// built in code. Check reads Values, so one of these must happen before Check runs.
    /// </summary>
    public class Rule
    {
        public string Path;
        public List<uint> Values;
        public string Event;
        private List<uint> _excludedValues = new List<uint>();

        /// <summary>
        /// Raw list from the JSON "Value" field, such as "1, 4-6, ~9"; only CalculateValues reads
        /// it.
        /// </summary>
        [JsonProperty("Value")]
        private string _valuesStr;

        public bool Check(RecordStorage.RecordStorage storage)
        {
            var path = Path.Split('/').ToList();
            var value = TranslateMetods.GetValueFromStorage(storage,path);
            if (!value.HasValue)
                return false;
            // Matches when the looked-up number is in Values, or when any ~ entry holds a number
            // different from it. A parameter missing from the storage never matches.
            return Values.Contains(value.Value) || _excludedValues.Any(e => e != value.Value);
        }
        public void CalculateValues()
        {
            var values = new List<uint>();
            // Spaces are dropped first, so "4 - 6" parses like "4-6". Empty pieces from doubled or
            // trailing commas are skipped below.
            _valuesStr = _valuesStr.Replace(" ","");
            var valstrs = _valuesStr.Split(',');
            foreach (var str in valstrs)
            {
                if (string.IsNullOrEmpty(str))
                {
                    continue;
                }
                if (uint.TryParse(str, out var num))
                {
                    values.Add(num);
                    continue;
                }
                if (str.Contains('-'))
                {
                    var s = str.Split('-');
                    var x1 = uint.Parse(s[0]);
                    var x2 = uint.Parse(s[1]);
                    // The end is passed as a ulong, so x2 = uint.MaxValue does not wrap; for "4-6"
                    // this adds 4, 5 and 6.
                    var f = TranslateMetods.UintRange(x1, x2 + 1UL).ToList();
                    values.AddRange(f);
                    continue;
                }
                // "~9" adds 9 to _excludedValues rather than Values. A piece that is not a number
                // and has no '-' or '~' is skipped.
                if (str.Contains('~'))
                {
                    var s = uint.Parse(str.Replace("~", ""));
                    _excludedValues.Add(s);
                    continue;
                }
            }
            // Duplicates from overlapping entries are removed, e.g. "1-3,2" gives 1, 2, 3.
            this.Values = values.Distinct().ToList();
        }
        
    }

    public class LambdaTranslate
    {
        public List<Rule> Rules = new List<Rule>();

        public string Translation { get; set; } = "";
        

        /// <summary>
        /// For "Speed: 10 ➔ 20 " plus a newline, the split yields "Speed: 10 " and " 20 " plus the
        /// newline, giving "Speed: 20". Null text, or text that does not split into exactly two
        /// pieces, is returned unchanged.
        /// </summary>
        public string ShortTranslation
        {
            get 
            {
                if(Translation != null && Translation.Contains("➔"))
                {
                    var splitted = Translation.Split(new char[] { '➔' }, StringSplitOptions.RemoveEmptyEntries);
                    if (splitted.Length == 2)
                    {
                        return splitted[0].Split(':')[0] + ": " + splitted[1].Trim();
                    }
                    

                }
                return Translation;
            }
        }

        /// <summary>
        /// Every rule must match, so a LambdaTranslate with an empty Rules list matches any
        /// storage.
        /// </summary>
        public bool Check(RecordStorage.RecordStorage storage) => Rules.All(r => r.Check(storage));
        

        
        public string TooltipTranslation
        {
            get
            {
                if (Translation != null && Translation.Contains("➔"))
                {
                    // The lazy groups capture the name, the old value, and the new value up to the
                    // first space after the arrow. So "Speed: 10 ➔ 20 " shows old 10 and new 20 on
                    // two labeled lines. A new value containing a space is cut at that space, and
                    // text without the trailing space falls back to Translation.
                    Match match = Regex.Match(Translation, @"^(.*?): (.*?) ➔ (.*?) ");           
                    if (match.Success)
                    {
                        return "было: " + match.Groups[2].Value +"\nстало: " +match.Groups[3].Value;
                    }
                    
                }
                return Translation;
            }
        }
    }
    public class Translate: LambdaTranslate
    {
        [JsonProperty("EventID")]
        private string _eventId = "";
        /// <summary>
        /// Resolved from the JSON "EventID" string through EventManager on every read.
        /// </summary>
        public Events.Event Event => Events.EventManager.GetEvent(_eventId);
        
    }

    public class CompareTranslateInfo
    {
        public Dictionary<string,Tuple<string,string>> CommonValues { get; set; } = new Dictionary<string, Tuple<string, string>>();
        /// <summary>
        /// Recomputed on each read from the two side dictionaries.
        /// </summary>
        public Dictionary<string, Tuple<string, string>> UncommonValues => CompareUncommonValues();
        public Dictionary<string, Tuple<string, string>> UncommonValuesLeft { get; set; } = new Dictionary<string, Tuple<string, string>>();
        public Dictionary<string, Tuple<string, string>> UncommonValuesRight { get; set; } = new Dictionary<string, Tuple<string, string>>();

        public Dictionary<string, Tuple<string,string>> CompareUncommonValues()
        {
            Dictionary<string, Tuple<string, string>> res = new Dictionary<string, Tuple<string, string>>();
            var uncommonKeys = UncommonValuesLeft.Keys.Union(UncommonValuesRight.Keys).Distinct();
            foreach (var item in uncommonKeys)
            {
                UncommonValuesLeft.TryGetValue(item, out var left);
                UncommonValuesRight.TryGetValue(item, out var right);
                // Rows are keyed by display name, taken from the left side when present, with ""
                // standing in for a missing side. Two parameter keys sharing a display name make
                // Add throw.
                res.Add((left ?? right).Item1, new Tuple<string, string>(left?.Item2 ?? "", right?.Item2 ?? ""));
            }
            return res;
        }


    }
    public class TranslateUnit
    {
        public string Name { get; set; }
        public string Path { get; set; }
        public uint Value { get; set; }
    }

    public class TranslateInfo
    {
        public string Translation { get; set; } = "";
        public List<LambdaTranslate> Units { get; set; } = new List<LambdaTranslate>();
        public List<Events.Event> Events = new List<Events.Event>();
        /// <summary>
        /// Picks the event with the highest Priority; ties go to the first one added, since OrderBy
        /// is stable. With no events, it uses the one for AppSettingsManager.DefaultEventId.
        /// </summary>
        public Events.Event Event => Events.OrderBy(e => -e.Priority).FirstOrDefault() ?? Models.Events.EventManager.GetEvent(AppSettingsManager.DefaultEventId);
    }
}
