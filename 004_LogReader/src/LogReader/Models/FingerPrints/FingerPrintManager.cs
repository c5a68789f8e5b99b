/*
 * Holds the fingerprint definitions read from the "FingerPrints" array of a UTF-8 JSON file;
 * before any load the array is empty.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace LogReader.Models.FingerPrints
{
	/// <summary>
	/// Отпечаток: значение поля записи, по которому выбирается её формат
	/// </summary>
	class FingerPrint
	{
		public int Id { get; set; }
		public int Offset { get; set; }
		public int Length { get; set; }
		public int BitMask { get; set; }
		public uint Value { get; set; }
	}

	static class FingerPrintManager
	{
		private static FingerPrint[] _fingerPrints = new FingerPrint[0];
		public static FingerPrint[] FingerPrints => _fingerPrints;

		public static void LoadFormatFromJson(string path)
		{
			if (File.Exists(path))
			{
				// Replaces the whole array; a file lacking the "FingerPrints" key throws at the
				// indexer and keeps the previous array.
				_fingerPrints = JsonConvert.DeserializeObject<Dictionary<string, FingerPrint[]>>(
					File.ReadAllText(path, Encoding.UTF8))["FingerPrints"];
			}
			else
			{
				// A missing file throws, and the current array stays as it was.
				throw new ArgumentException("FingerPrints.json file is not exists");
			}
		}
	}
}
