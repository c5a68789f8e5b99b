/*
 * Declares the delegate that turns source bits into a string, and the classes that JSON settings
 * fill in for it.
 */
using System.Collections;
using Newtonsoft.Json;
using System.Collections.Generic;
using ExtUtility;

namespace ExtUtility
{
	/// <summary>
	/// Receives the settings for one entry and the bits to read, and returns the resulting string.
	/// </summary>
	public delegate string Interpritator(Kwargs kwargs, BitArray source);

	public class Alternative
	{
		[JsonProperty("values")]
		public string Values = "";
		[JsonProperty("alt_dict")]
		public string AlternativeDictionary = "";
		[JsonProperty("memory_name")]
		public string MemoryName = "";
	}

	/// <summary>
	/// Newtonsoft keeps these initial values for keys the JSON leaves out: a missing "id" stays -1,
	/// and a missing "alternative" stays null.
	/// </summary>
	public class Kwargs
	{
		[JsonProperty("id")]
		public int Id = -1;
		[JsonProperty("family")]
		public string Family = "default";
		[JsonProperty("dict_pointer")]
		public string DictPointer = "";
		[JsonProperty("memory_name")]
		public string MemoryName = "";
		[JsonProperty("value")]
		public string Value = "";
		[JsonProperty("hide")]
		public bool Hide = false;
		[JsonProperty("noname")]
		public bool Noname = false;
		[JsonProperty("datatrain")]
		public Dictionary<int, string> Datatrain = new Dictionary<int, string>();
		[JsonProperty("from_datatrain")]
		public int fromDatatrain = 0;
		[JsonProperty("alternative")]
		public Alternative Alternative = null;

	}
}
