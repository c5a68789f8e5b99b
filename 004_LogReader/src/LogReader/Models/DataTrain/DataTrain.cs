/*
 * Keeps one shared string per integer key for the whole process; setting an existing key replaces
 * its value, and unknown keys read as null.
 */
using System.Collections.Generic;

namespace LogReader.Models.DataTrain
{
	/// <summary>
	/// Значения последнего пакета данных по типу элемента
	/// </summary>
	static class DataTrain
	{
		private static Dictionary<int, string> train = new Dictionary<int, string>();

		public static void SetVariable(int key, string value)
		{
			train[key] = value;
		}

		public static string GetVariable(int key)
		{
			return train.TryGetValue(key, out var value) ? value : null;
		}

		public static void Clear() => train.Clear();
	}
}
