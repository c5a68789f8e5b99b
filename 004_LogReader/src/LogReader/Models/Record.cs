/*
 * Wraps one record's raw bytes and exposes fixed views of it for display: record number, time,
 * event type and the full format rendering. Each view is a RecordValue that slices the shared bits
 * and runs an interpreter on demand. The constructor also builds a RecordStorage from the matching
 * format and asks the translation manager for the record's translated text and its signal and
 * format translations.
 */
using ExtUtility;
using LogReader.Models.Descroptions;
using LogReader.Models.Formats;
using LogReader.Models.Interpritators;
using LogReader.Models.RecordStorage;
using LogReader.Models.Translate;
using Newtonsoft.Json;
using System;
using System.Collections;
using System.Collections.ObjectModel;

namespace LogReader.Models
{
	public class Record
	{
		private BitArray source { get; }
        /// <summary>
        /// Format id chosen by the fingerprint match in Reader. It selects the layout for every
        /// view and for the storage.
        /// </summary>
        public int RecordId { get; set; } = 0;
		public RecordValue recordNumber { get; set; }
		public RecordValue recordTime { get; set; }
		public RecordValue recordEventType { get; set; }
		public RecordValue recordFormat { get; set; }
		public LambdaTranslate RecordSignalTranslate { get; set; }
		public LambdaTranslate RecordFormatTranslate { get; set; }
		/// <summary>
		/// Returns a new one-item collection on each get.
		/// </summary>
		public ObservableCollection<LambdaTranslate> RecordSignalTranslateList
		{
			get => new ObservableCollection<LambdaTranslate>()
			{
				RecordSignalTranslate,
			};
		}
		public ObservableCollection<LambdaTranslate> RecordFormatTranslateList
		{
			get => new ObservableCollection<LambdaTranslate> ()
			{
				RecordFormatTranslate
			};
		}
		public TranslateInfo info { get; set;}
		public Record(byte[] source, int id)
		{
            RecordId = id;
            // A BitArray built from bytes puts each byte's least significant bit first, which sets
            // how the bit offsets below are counted.
            this.source = new BitArray(source);
			// Bits 0–31 read as an unsigned number.
			recordNumber = new RecordValue(
				0,
				32,
				this.source,
				RecordId,
				new Interpritator(BaseInterpritators.IntInterpritator)
				);
			recordTime = new RecordValue(
				32,
				32,
				this.source,
				RecordId,
				new Interpritator(BaseInterpritators.TimeInterpritator)
				);
			// Bits 96–103, decoded through the ev_type_t dictionary that RecordValue.ToString
			// supplies. Bits 64–95 have no view here.
			recordEventType = new RecordValue(
				96,
				8,
				this.source,
                RecordId,
				new Interpritator(BaseInterpritators.DictInterpritator)
				);
			// Covers the whole record, with its length taken from the format's ValueSize. It
			// renders through the Record family's layout for RecordId.
			recordFormat = new RecordValue(
				0,
				FormatManager.FormatList.GetFormatList("Record").GetFormat(RecordId).valueSize,
                this.source,
				RecordId,
				new Interpritator(BaseInterpritators.FormatInterpritator)
				);
			// The storage is built from the complete source, so this step must follow the
			// assignment of source above.
			var storage = this.GetRecordStorage();
			info = TranslateManager.Translates.GetTranslation(storage);

			(RecordSignalTranslate, RecordFormatTranslate) = TranslateMetods.GetSignalAndFormatTranslates(storage);
        }
		/// <summary>
		/// Returns the text from the translation lookup made in the constructor. It is not
		/// recomputed on each access.
		/// </summary>
		public string GetSourceDefinition => info.Translation;
		public string GetDebugDefinition => this.ToString();
		/// <summary>
		/// Unlike RecordValue.GetRecordStorage, this passes the full bit array rather than a slice.
		/// </summary>
		public RecordStorage.RecordStorage GetRecordStorage()
		{
			var kwargs = new ExtUtility.Kwargs { Id = RecordId, Family = "Record", DictPointer = "ev_type_t" };
			var storage = new RecordStorage.RecordStorage(FormatManager.FormatList.GetFormatList(kwargs.Family).GetFormat(kwargs.Id), source, "");
			return storage;
		}
		public override string ToString()
		{
			return recordFormat.ToString();
		}
	}
    public class RecordValue
    {
        public Interpritator Interpritator { get; }
        public int recordId { get; set; }
        public int offset { get; set; }
        public int length { get; set; }
        public BitArray Source { get; private set; }
        /// <summary>
        /// This overload leaves Source unset, and its setter is private. Only the other constructor
        /// supplies the bits that ToString and GetRecordStorage slice.
        /// </summary>
        public RecordValue(int offset, int length, int recordID, Interpritator interpretator = null)
        {
            Interpritator = interpretator ?? new Interpritator(BaseInterpritators.DefaultInterpritator);
            this.offset = offset;
            this.length = length;
            recordId = recordID;
        }
        public RecordValue(int offset, int length, BitArray source, int recordID, Interpritator interpretator = null)
        {
            this.Interpritator = interpretator ?? new Interpritator(BaseInterpritators.DefaultInterpritator);
            this.offset = offset;
            this.length = length;
            this.Source = source;
            recordId = recordID;
        }
        public RecordStorage.RecordStorage RecordStorage { get => GetRecordStorage(); }
        public RecordStorage.RecordStorage GetRecordStorage()
        {
            var kwargs = new ExtUtility.Kwargs { Id = recordId, Family = "Record", DictPointer = "ev_type_t" };
            var recordSource = BitArrayUtility.GetSegmentFromBitArray(Source, offset, length);
            var storage = new RecordStorage.RecordStorage(FormatManager.FormatList.GetFormatList(kwargs.Family).GetFormat(kwargs.Id), recordSource, "");
            return storage;
        }
        public override string ToString()
        {
            // Kwargs are rebuilt on each call with Family Record, the record's id and the
            // ev_type_t dictionary. This tells the DICT and MARKUP interpreters which layout and
            // dictionary to use.
            var kwargs = new ExtUtility.Kwargs { Id = recordId, Family = "Record", DictPointer = "ev_type_t" };
            var recordSource = BitArrayUtility.GetSegmentFromBitArray(Source, offset, length);
            // A null result from the interpreter falls back to a hex dump of the same slice.
            string result = Interpritator.Invoke(kwargs, recordSource) ?? BaseInterpritators.DefaultInterpritator(kwargs, recordSource);
            return result;
        }
    }
}
