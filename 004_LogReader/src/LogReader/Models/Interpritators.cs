/*
 * Turns bit slices of a record into display text. All interpreters share the delegate shape
 * (Kwargs, BitArray). Most follow the same steps: replace the input with a named FormatMemory
 * variable if MemoryName is set, return a value already produced by a TRAIN field if fromDatatrain
 * names one, then decode the bits. InterpritatorDict maps the Intep keys from the formats JSON to
 * these methods and hands other keys to the extension interpreters. MEM and TRAIN write shared
 * state that later components of the same record read.
 */
using ExtUtility;
using LogReader.Models.DataTrain;
using LogReader.Models.Descroptions;
using LogReader.Models.Formats;
using Newtonsoft.Json;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using ConfigurationManager;

namespace LogReader.Models.Interpritators
{
    static class BaseInterpritators
    {
		/// <summary>
		/// Zero means no data-train field is linked. A stored null also falls through to normal
		/// decoding.
		/// </summary>
		private static string CheckDataTrain(int fromDatatrain)
		{
			if (fromDatatrain != 0) {
				string s = DataTrain.DataTrain.GetVariable(fromDatatrain);
				if (s != null)
				{
					return s;
				}
			}
			return null;
		}
		public static string DefaultInterpritator(Kwargs kwargs, BitArray source)
		{
			BitArray data = source;
			if (kwargs.MemoryName != "")
			{
				data = FormatMemory.GetVariable(kwargs.MemoryName);
			}

			string datatrainResult = CheckDataTrain(kwargs.fromDatatrain);
			if (datatrainResult != null) return datatrainResult;

			// Produces a hex dump with bytes separated by spaces and a line break before the 17th,
			// 33rd and later 16-byte boundaries. The step is 49 because each line holds 16 bytes
			// of three characters and each inserted newline shifts the rest by one. For 20 bytes
			// the break lands at index 48, leaving a trailing space at the end of the first line.
			byte[] bytes = BitArrayUtility.GetByteArrayFromBitArray(data);
			string source16 = BitConverter.ToString(bytes).Replace("-", " ");
			for (int i = 48; i < source16.Length; i += 49)
			{
				source16 = source16.Insert(i, "\n");
			}
			return source16;
		}
		public static string IntInterpritator(Kwargs kwargs, BitArray source)
		{
			BitArray data = source;
			if (kwargs.MemoryName != "")
			{
				data = FormatMemory.GetVariable(kwargs.MemoryName);
			}

			string datatrainResult = CheckDataTrain(kwargs.fromDatatrain);
			if (datatrainResult != null) return datatrainResult;

			return BitArrayUtility.GetUintFromBitArray(data).ToString();
		}
		public static string TimeInterpritator(Kwargs kwargs, BitArray source)
		{
			BitArray data = source;
			if (kwargs.MemoryName != "")
			{
				data = FormatMemory.GetVariable(kwargs.MemoryName);
			}

			string datatrainResult = CheckDataTrain(kwargs.fromDatatrain);
			if (datatrainResult != null) return datatrainResult;

			// Counts seconds from the fixed start date. For example, 86400 yields the start plus
			// one day, formatted with the current culture. Zero is reported as undefined rather
			// than as the start date.
			uint time = BitArrayUtility.GetUintFromBitArray(data);
			if (time == 0)
			{
				return "Значение не определено";
			}
			var start = new DateTime(2001, 1, 1);
			return start.AddSeconds(time).ToString();
		}
		public static string DictInterpritator(Kwargs kwargs, BitArray source)
		{
			BitArray data = source;
			if (kwargs.MemoryName != "")
			{
				data = FormatMemory.GetVariable(kwargs.MemoryName);
			}

			string datatrainResult = CheckDataTrain(kwargs.fromDatatrain);
			if (datatrainResult != null) return datatrainResult;
			// Runs before the normal lookup and, when it applies, decodes a different memory
			// variable with a different dictionary. It receives the original source rather than
			// the memory-swapped data.
			string alternativeCheck = AlternativeCheck(kwargs, source);
			if (alternativeCheck != null) return alternativeCheck;

			uint valueNum = BitArrayUtility.GetUintFromBitArray(data);

			// A missing description list, an unknown DictPointer or an unknown number all produce
			// DICT_ERROR.
			string value = DescroptionManager.DescriptionList?.GetDescriptions(kwargs.DictPointer)?.GetEvent((int)valueNum) ?? "DICT_ERROR";
			return value;
		}
		public static string FormatInterpritator(Kwargs kwargs, BitArray source)
		{
			if (kwargs.MemoryName != "")
			{
				 // When a memory name is set, the stored variable's numeric value becomes the
				 // format id. A value saved earlier by a MEM component thereby selects which
				 // nested layout renders this slice.
				 kwargs.Id = (int)BitArrayUtility.GetUintFromBitArray(FormatMemory.GetVariable(kwargs.MemoryName));
			}

			string datatrainResult = CheckDataTrain(kwargs.fromDatatrain);
			if (datatrainResult != null) return datatrainResult;

			// Renders the nested format on the whole incoming slice, so its components' offsets
			// count from the start of that slice.
			return FormatManager.FormatList.GetFormatList(kwargs.Family).GetFormat(kwargs.Id).ToString(source, kwargs.Noname);
		}
		public static string SignalInterpreter(Kwargs kwargs, BitArray source)
		{
			string datatrainResult = CheckDataTrain(kwargs.fromDatatrain);
			if (datatrainResult != null) return datatrainResult;

			// The configuration key comes from the memory variable named by MemoryName, which an
			// earlier MEM component must have stored. Only the value comes from this slice. An
			// unknown key prints the raw value with a marker text.
			int hash = (int)BitArrayUtility.GetUintFromBitArray(FormatMemory.GetVariable(kwargs.MemoryName));
			int value = (int)BitArrayUtility.GetUintFromBitArray(source);
			return ConfigManager.GetSignalName(hash, value) ?? $"{value} [ОТСТУТСТВУЕТ КОФИГУРАЦИЯ С КЛЮЧЕМ: {hash}]";
		}

		public static string DutyInterpreter(Kwargs kwargs, BitArray source)
		{
			string datatrainResult = CheckDataTrain(kwargs.fromDatatrain);
			if (datatrainResult != null) return datatrainResult;

			// Same scheme as SignalInterpreter, resolved through the duty lookup instead.
			int hash = (int)BitArrayUtility.GetUintFromBitArray(FormatMemory.GetVariable(kwargs.MemoryName));
			int value = (int)BitArrayUtility.GetUintFromBitArray(source);
			return ConfigManager.GetDutyName(hash, value) ?? $"{value} [ОТСТУТСТВУЕТ КОФИГУРАЦИЯ С КЛЮЧЕМ: {hash}]";
		}

		public static string TrainInterpritator(Kwargs kwargs, BitArray source)
		{
			BitArray data = source;
			if (kwargs.MemoryName != "")
			{
				data = FormatMemory.GetVariable(kwargs.MemoryName);
			}
			// Clears the previous record's fields first, so stale values cannot carry over into
			// this record.
			DataTrain.DataTrain.Clear();
			BitArray childs = data;
			// Walks a chain of entries, each an 8-bit type, an 8-bit size in bytes, then the
			// payload. For example, type 3 with size 2 takes a 16-bit payload at bit 16, and the
			// next entry starts at bit 32. The walk stops at type 255 or once 32 bits or fewer
			// remain.
			while(childs.Length > 32)
			{
				BitArray typeArray = BitArrayUtility.GetSegmentFromBitArray(childs, 0, 8);
				int type = (int)BitArrayUtility.GetUintFromBitArray(typeArray);
				if (type == 255)
				{
					break;
				}
				BitArray sizeArray = BitArrayUtility.GetSegmentFromBitArray(childs, 8, 8);
				int size = (int)BitArrayUtility.GetUintFromBitArray(sizeArray) * 8;
				BitArray recordArray = BitArrayUtility.GetSegmentFromBitArray(childs, 16, size);

				childs = BitArrayUtility.GetSegmentFromBitArray(childs, 16 + size, childs.Length - (16 + size));
				// Types with no converter in Datatrain are stored as hex. The result goes into
				// DataTrain under the type number, where components whose fromDatatrain matches it
				// pick it up.
				string converter = kwargs.Datatrain.ContainsKey(type) ? kwargs.Datatrain[type] : "HEX";
				string val = InterpritatorDict.GetInterpritator(converter)(kwargs, recordArray);
				DataTrain.DataTrain.SetVariable(type, val);
			}

			// The TRAIN field itself displays as a plain hex dump of its input slice.
			return DefaultInterpritator(kwargs, source);
		}

		public static string AlternativeCheck(Kwargs kwargs, BitArray source)
		{
			// Without an Alternative block, the normal dictionary lookup proceeds.
			if (kwargs.Alternative == null) return null;
			BitArray alternativeValueArray = FormatMemory.GetVariable(kwargs.Alternative.MemoryName);

			List<uint> values = UnclassifiableFunctions.CalculateValues(kwargs.Alternative.Values, out List<uint> excluded);

			uint alternativeValue = BitArrayUtility.GetUintFromBitArray(alternativeValueArray);

			if (!values.Contains(alternativeValue) && !excluded.Any(e => e != alternativeValue)) return null;
			// The copy sets Alternative to null, so the nested DictInterpritator call cannot
			// recurse again. It also points MemoryName at the alternative variable, which is what
			// that call decodes.
			var newKwargs = new Kwargs
			{
				Id = kwargs.Id,
				Family = kwargs.Family,
				DictPointer = kwargs.Alternative.AlternativeDictionary,
				MemoryName = kwargs.Alternative.MemoryName,
				Value = kwargs.Value,
				Hide = kwargs.Hide,
				Noname = kwargs.Noname,
				Alternative = null
			};
			return DictInterpritator(newKwargs, alternativeValueArray);
		}

		public static string MemoryInterpritator(Kwargs kwargs, BitArray source)
		{
			// Stores the slice for later components and returns empty text, so the owning Format
			// prints nothing for it.
			FormatMemory.SetVariable(kwargs.MemoryName, source);
			return "";
		}
	}
	static class InterpritatorDict
	{
		/// <summary>
		/// Built-ins that yield plain values. FormatInterpritator is kept apart because it returns
		/// multi-line markup.
		/// </summary>
		static List<Interpritator> _valueReturnedInterpritators = new List<Interpritator>()
        {
			new Interpritator(BaseInterpritators.IntInterpritator),
			new Interpritator(BaseInterpritators.DefaultInterpritator),
			new Interpritator(BaseInterpritators.DictInterpritator),
			new Interpritator(BaseInterpritators.TrainInterpritator),
			new Interpritator(BaseInterpritators.TimeInterpritator),
			new Interpritator(BaseInterpritators.SignalInterpreter),
			new Interpritator(BaseInterpritators.DutyInterpreter),
        };
		static List<Interpritator> _markupReturnedInterpritators = new List<Interpritator>()
        {
			new Interpritator(BaseInterpritators.FormatInterpritator),
        };
		public static List<Interpritator> ValueReturnedInterpritators
		{
			// Builds a new list on each access, appending the extension interpreters after the
			// built-ins.
			get => _valueReturnedInterpritators.Concat(InterpreterExtension.ExtendedInterpretors.ValueReturnedInterpritators).ToList();
		}
		public static List<Interpritator> MarkupReturnedInterpritators
		{
			get => _markupReturnedInterpritators.Concat(InterpreterExtension.ExtendedInterpretors.MarkupReturnedInterpritators).ToList();
		}


		public static Interpritator GetInterpritator(string key)
		{
			// Returns a new delegate on each call. MEM is mapped here but appears in neither list
			// above.
			switch (key)
			{
				case "INT": return new Interpritator(BaseInterpritators.IntInterpritator);
				case "HEX": return new Interpritator(BaseInterpritators.DefaultInterpritator);
				case "DICT": return new Interpritator(BaseInterpritators.DictInterpritator);
				case "TIME": return new Interpritator(BaseInterpritators.TimeInterpritator);
				case "MARKUP": return new Interpritator(BaseInterpritators.FormatInterpritator);
				case "MEM": return new Interpritator(BaseInterpritators.MemoryInterpritator);
				case "TRAIN": return new Interpritator(BaseInterpritators.TrainInterpritator);
				case "SIGNAL": return new Interpritator(BaseInterpritators.SignalInterpreter);
				case "DUTY": return new Interpritator(BaseInterpritators.DutyInterpreter);
				default: return InterpreterExtension.ExtendedInterpretors.GetExtendedInterpretator(key);
			}
		}
	}
}
