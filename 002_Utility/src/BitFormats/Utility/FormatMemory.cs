/*
 * Holds one shared table of named bit values: SetVariable overwrites any earlier value, and
 * GetVariable gives null for unknown keys.
 */
using System.Collections;
using System.Collections.Generic;

namespace ExtUtility
{
	public static class FormatMemory
	{
		private static Dictionary<string, BitArray> memory = new Dictionary<string, BitArray>();

		public static void SetVariable(string key, BitArray value)
		{
			memory[key] = value;
		}

		public static BitArray GetVariable(string key)
		{
			if(memory.ContainsKey(key))
			{
				return memory[key];
			}
			else return null;
		}
	}
}
