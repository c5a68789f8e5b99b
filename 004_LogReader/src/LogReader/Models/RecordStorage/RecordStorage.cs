/*
 * Decodes one record's bits into a tree keyed by path IDs. RecordStorage walks a format's
 * components and gets each one's bits from a named FormatMemory variable or from a segment of the
 * source. A MARKUP component recurses into a nested format; any other component becomes a
 * RecordParameter, whose values are computed once in its constructor.
 */
using ExtUtility;
using LogReader.Models.Formats;
using System.Collections;
using System.Collections.Generic;

namespace LogReader.Models.RecordStorage
{
	/// <summary>
	/// Дерево значений записи, прочитанной по формату
	/// </summary>
	public class RecordStorage
	{
		public string PathID { get; }
		public Dictionary<string, RecordParameter> Parameters { get; } = new Dictionary<string, RecordParameter>();
		public Dictionary<string, RecordStorage> Markups { get; } = new Dictionary<string, RecordStorage>();

		public RecordStorage(Format format, BitArray source, string path)
		{
			PathID = format.pathid;
			// An empty path marks the root. For example, a root with PathID "record" gets
			// "record", and its component "state" gets "record/state". A nested storage appends
			// its own PathID after the parent's component key.
			string ownPath = path == "" ? PathID : path + "/" + PathID;
			foreach (var component in format.components)
			{
				// A named memory variable takes priority; if it yields null, the bits fall back to
				// the source segment at the component's offset and length.
				BitArray data = (component.memoryName != "" ? FormatMemory.GetVariable(component.memoryName) : null)
					?? BitArrayUtility.GetSegmentFromBitArray(source, component.offset, component.length);
				// Keys are assigned by indexer, so a later component with the same key replaces
				// the earlier one.
				string key = component.pathid != "" ? component.pathid : component.name;
				if (component.interName == "MARKUP")
				{
					var kwargs = component.kwargs;
					int id = kwargs.MemoryName != ""
						? (int)BitArrayUtility.GetUintFromBitArray(FormatMemory.GetVariable(kwargs.MemoryName))
						: kwargs.Id;
					Markups[key] = new RecordStorage(FormatManager.FormatList.GetFormatList(kwargs.Family).GetFormat(id), data, ownPath + "/" + key);
				}
				else
				{
					Parameters[key] = new RecordParameter(component, data, ownPath + "/" + key);
				}
			}
		}
	}

	/// <summary>
	/// Значение компонента формата
	/// </summary>
	public class RecordParameter
	{
		public string Name { get; }
		public string Path { get; }
		public bool isVisible { get; }
		public string GetStringValue { get; }
		public uint GetUIntValue { get; }

		public RecordParameter(FormatComponent component, BitArray data, string path)
		{
			Name = component.name;
			Path = path;
			isVisible = !component.kwargs.Hide;
			GetStringValue = component.GetInterpritator(component.kwargs, data);
			GetUIntValue = BitArrayUtility.GetUintFromBitArray(BitArrayUtility.GetSegmentFromBitArray(data, 0, 32));
		}
	}
}
