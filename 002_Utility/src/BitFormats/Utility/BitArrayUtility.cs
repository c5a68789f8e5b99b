/*
 * Converts a BitArray into a uint, a ulong or a byte array, and cuts sub-ranges out of it. Every
 * conversion goes through BitArray.CopyTo, so bit 0 of the input ends up as the lowest bit of the
 * result.
 */
using System;
using System.Collections;
using System.Linq;

namespace ExtUtility
{
	public static class BitArrayUtility
	{
		public static uint GetUintFromBitArray(BitArray bitArray)
		{
			if (bitArray.Length > 32)
				throw new ArgumentException("Argument length shall be at most 32 bits.");

			// One int holds all 32 bits; bits [1,0,1] give 5.
			var array = new int[1];
			bitArray.CopyTo(array, 0);
			return (uint)array[0];
		}

		public static ulong GetUlongFromBitArray(BitArray bitArray)
		{
			if (bitArray.Length > 64)
				throw new ArgumentException("Argument length shall be at most 64 bits.");

			// Eight bytes are filled low bit first, and BitConverter then reads them in the
			// platform's byte order.
			var array = new byte[8];
			bitArray.CopyTo(array, 0);
			return BitConverter.ToUInt64(array, 0);
		}

		public static byte[] GetByteArrayFromBitArray(BitArray bitArray)
		{
			// Rounds up, so 9 bits need 2 bytes and the unused bits of the last byte stay zero.
			int size = (int)Math.Ceiling(bitArray.Length / 8.0);
			var array = new byte[size];
			bitArray.CopyTo(array, 0);
			return array;
		}
		public static BitArray GetSegmentFromBitArray(BitArray bitArray, int offset, int length)
		{
			var bits = new bool[bitArray.Length];
			bitArray.CopyTo(bits, 0);
			// Skip and Take stop at the end, so a range past the end comes back shorter or empty
			// instead of throwing.
			var result = new BitArray(bits.Skip(offset).Take(length).ToArray());
			return result;
		}
	}
}
