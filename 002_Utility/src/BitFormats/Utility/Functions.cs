/*
 * Turns text such as "1, 3-5, ~7" into a distinct list of values, and gives the ~-marked
 * exclusions back separately.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace ExtUtility
{
	public static class UnclassifiableFunctions
	{
		public static IEnumerable<uint> UintRange(uint start, ulong end)
		{
			// The counter is a ulong, so an end of uint.MaxValue + 1 still stops the loop; the end
			// itself is not included.
			for (ulong i = start; i < end; i++)
			{
				yield return (uint)i;
			}
		}
		public static List<uint> CalculateValues(string str, out List<uint> excluded)
		{
			List<uint> list = new List<uint>();
			excluded = new List<uint>();

			var inputString = str;
			inputString = inputString.Replace(" ", "");
			string[] parts = inputString.Split(',');
			foreach (var part in parts)
			{

				if (string.IsNullOrEmpty(part)) continue; //игнорировать пустые строки
				// Plain numbers are tried first, so only a part that fails to parse is read as a
				// range or an exclusion.
				if (uint.TryParse(part, out uint value))
				{
					list.Add(value);
				}
				else if (part.Contains('-'))
				{
					var nums = part.Split('-');
					uint from = uint.Parse(nums[0]);
					uint to = uint.Parse(nums[1]);

					// Adding 1 makes the range inclusive, so "3-5" gives 3, 4 and 5; the ulong sum
					// cannot overflow.
					var newList = UintRange(from, to + 1UL).ToList();
					list.AddRange(newList);
				}
				else if (part.Contains('~'))//исключения
				{
					var index = uint.Parse(part.Replace("~", ""));
					excluded.Add(index); //подходит любое значение, кроме index
				}
				else
				{
				}
			}
			// Distinct keeps first-occurrence order, so "5,1-5" gives 5,1,2,3,4; excluded values
			// are not removed here.
			return list.Distinct().ToList(); //вернуть список значений представленных в строке (исключения - в excluded)
		}
	}
}
