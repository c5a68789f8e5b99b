/*
 * Splits a binary log file into Record objects, identifying each record's layout by fingerprints
 * before reading it. Records are read back to back. The number of bytes each record consumes comes
 * from the matched format's ValueSize in bits.
 */
using LogReader.Models.Formats;
using LogReader.Models.FingerPrints;
using Newtonsoft.Json;
using ExtUtility;
using Newtonsoft.Json.Linq;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Remoting.Metadata.W3cXsd2001;

namespace LogReader.Models
{
	static class Reader
	{
		public static List<Record> ReadFile(string path, bool isLittleEnding)
		{
			var records = new List<Record>();
			using (var reader = new BinaryReader(File.Open(path, FileMode.Open, FileAccess.Read)))
			{
				long length = reader.BaseStream.Length;
				// Caps the loop at length/64 iterations. The size check below can end it sooner.
				for (int i = 0; i < length/64; i++)
				{
					// Stops when fewer bytes remain than the smallest Record format needs. For
					// example, 10 bytes left with a 512-bit minimum (64 bytes) ends the read.
					if (reader.BaseStream.Position + FormatManager.FormatList.GetFormatList("Record").Formats.Min(f => f.valueSize)/8 > reader.BaseStream.Length)
					{
						break;
					}
					// Stays 0 when no fingerprint matches. GetFormat then falls back to the first
					// format if id 0 is unknown.
					int formatIndex = 0;
					// Fingerprints are tried in order and the first match wins. Each one reads
					// ahead and then seeks back, so the stream position does not move until the
					// record itself is read.
					foreach (var pr in FingerPrintManager.FingerPrints)
					{
						// Общая длина считываемого буфера
						int bufferLength = (int)(Math.Ceiling(pr.Offset / 8d) + Math.Ceiling(pr.Length / 8d));

						// Чтение буфера
						byte[] buffer = reader.ReadBytes(bufferLength);

						// Перемещение указателя назад
						reader.BaseStream.Seek(-bufferLength, SeekOrigin.Current);

						// Перевод буфера в BitArray
						BitArray recordInspector = new BitArray(buffer);
						// Сегментация буфера по формату отпечатка
						recordInspector = BitArrayUtility.GetSegmentFromBitArray(recordInspector, pr.Offset, pr.Length);

						// Пребразование BitArray буфера в unit
						uint inspectedDword = BitArrayUtility.GetUintFromBitArray(recordInspector);
						if (inspectedDword == pr.Value)
						{
							formatIndex = pr.Id;
							break;
						}
					}

					var recordFormat = FormatManager.FormatList.GetFormatList("Record").GetFormat(formatIndex);
					// ValueSize is in bits, and integer division drops any remainder: 500 bits
					// reads 62 bytes. Near the end of the file, ReadBytes returns fewer bytes
					// instead of throwing.
					int byteSize = recordFormat.valueSize / 8;
					var recordBytes = reader.ReadBytes(byteSize);
					records.Add(new Record(recordBytes, formatIndex));
				}
			}
			return records;
		}

        public static void ReadJsonInterpritatorDescription(string path)
        {

        }
	}
}
