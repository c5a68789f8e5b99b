/*
 * Loads record layout definitions and renders raw record bits as labelled text. FormatManager
 * reads the formats JSON, expands @key@ tokens from FunctionalReplacement.json as plain text, then
 * deserializes families of formats. A Format renders by asking each FormatComponent in order. Each
 * component slices its bits, or takes a stored memory variable, and passes them to the interpreter
 * named by its Intep key.
 */
using LogReader.Models.Formats;
using LogReader.Models.Interpritators;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
namespace LogReader.Models.Formats
{
    static class FormatManager
    {
        private static FormatFamily _formats = new FormatFamily();
        public static FormatFamily FormatList => _formats;
        public static void LoadFormatFromJson(string path)
        {

            if (System.IO.File.Exists(path))
            {
				var source = System.IO.File.ReadAllText(path, Encoding.UTF8);
                // The replacement map is read on every load from a fixed path under the current
                // directory. For example, an entry "X": "12" turns every @X@ in the source into 12
                // before parsing, so values can be spliced into any part of the JSON.
                var replacments = JsonConvert.DeserializeObject<Dictionary<string, string>>(
					System.IO.File.ReadAllText(@".\configuration\FunctionalReplacement.json")
					);
				foreach (var map in replacments)
				{
					source = source.Replace("@" + map.Key + "@", map.Value);
				}
                _formats = JsonConvert.DeserializeObject<FormatFamily>(source);
            }
            else
            {
                throw new ArgumentException("Formats.json file is not exists");
            }
        }
    }
    class FormatFamily
    {
        [JsonProperty("FormatLists")]
        public FormatList[] FormatLists { get; set; }
        public FormatList GetFormatList(string family)
        {
            // Linear search by exact family name. Returns null when none matches.
            return FormatLists.FirstOrDefault(list => list.Family == family);
        }
    }
    class FormatList
    {
        [JsonProperty("FormatList")]
        public Format[] Formats { get; set; }
        [JsonProperty("Family")]
        public string Family { get; set; }
        public Format GetFormat(int id)
        {
            // An id that is not found falls back to the family's first format, so any id renders
            // with some layout.
            return Formats?.FirstOrDefault(e => e.id == id) ?? Formats.First();
        }
    }
    public class Format
    {
        [JsonProperty("Id")]
        public readonly int id = -1;
        [JsonProperty("Name")]
        public readonly string name = "";
        [JsonProperty("PathID")]
         public readonly string pathid = "";
        [JsonProperty("ValueSize")]
        public readonly int valueSize = 1;
        [JsonProperty("Components")]
        public readonly FormatComponent[] components = null;
        /// <summary>
        /// Components run in declaration order. This matters because MEM components store variables
        /// that later components read. A component that yields an empty string adds nothing.
        /// Example: name "Ev" with outputs "a: 1" and "b: x\ny" gives "Ev:\na: 1\nb: x\n      y",
        /// with nested lines indented by six spaces.
        /// </summary>
        public string ToString(System.Collections.BitArray source, bool isNoname)
        {
            string result = isNoname ? "" : name + ":";
            foreach (var component in components)
            {
                string componentString = component.ToString(source);
                if (componentString != "")
                {
                    result += ((result == "" ? "" : "\n") + componentString.Replace("\n", "\n      "));
                }

            }
            return result;
        }
    }

    /// <summary>
    /// Формат предназначен для отображения записи
    /// </summary>
    public class FormatComponent
    {
		[JsonProperty("Name")]
		public readonly string name;
		[JsonProperty("Offset")]
		public readonly int offset;
		[JsonProperty("Length")]
		public readonly int length;
		[JsonProperty("Intep")]
		public readonly string interName;
		/// <summary>
		/// Looked up again on each access. Keys the built-ins don't know are passed on to the
		/// extension interpreters.
		/// </summary>
		public ExtUtility.Interpritator GetInterpritator => InterpritatorDict.GetInterpritator(interName);
		[JsonProperty("Memory")]
		public readonly string memoryName = "";
        [JsonProperty("PathID")]
        public readonly string pathid = "";
		[JsonProperty("Kwargs")]
		public readonly ExtUtility.Kwargs kwargs = new ExtUtility.Kwargs();
        /// <summary>
        /// When memoryName is set, it takes precedence: offset and length are ignored and the
        /// stored bits are used instead.
        /// </summary>
        public string ToString(System.Collections.BitArray source)
		{
			System.Collections.BitArray preformattedData = null;
			if (memoryName != "")
			{
				preformattedData = ExtUtility.FormatMemory.GetVariable(memoryName);
			}
			string val = InterpritatorDict.GetInterpritator(interName)(kwargs, preformattedData ?? ExtUtility.BitArrayUtility.GetSegmentFromBitArray(source, offset, length));
            // Noname returns the bare value. Otherwise an empty value stays empty, so the owning
            // Format skips the line instead of printing a lone label.
            if (kwargs.Noname) return val;
			return val != "" ?  name + ": " + val : val;
		}
    }
}
