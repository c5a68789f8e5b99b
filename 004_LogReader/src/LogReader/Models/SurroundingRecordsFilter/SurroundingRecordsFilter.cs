/*
 * Widens a filtered record set with neighbours from the full list. For each passed record whose
 * event is switched on in eventsToInclude, the records within a window around its position in the
 * full list are added, and the result follows the full list's order.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace LogReader.Models.SurroundingRecordsFilter
{
    public static class SurroundingRecordsFilter
    {
        /// <summary>
        /// Добавить к отфильтрованным записям записи до и после выбранных событий
        /// </summary>
        public static IEnumerable<Record> ApplyFilter(IEnumerable<Record> filtered, IEnumerable<Record> all,
            int recordsBefore, int recordsAfter, Dictionary<string, bool> eventsToInclude, bool isInvertOrder)
        {
            // With no event switched on or a zero window, the filtered input comes back unchanged
            // and not reordered.
            if (!eventsToInclude.Any(e => e.Value) || (recordsBefore == 0 && recordsAfter == 0))
                return filtered;

            var allRecords = all.ToList();
            var passed = new HashSet<Record>(filtered);
            var result = new HashSet<Record>(passed);

            for (int i = 0; i < allRecords.Count; i++)
            {
                var id = allRecords[i].info.Event?.Id;
                if (!passed.Contains(allRecords[i]) || id == null || !eventsToInclude.TryGetValue(id, out var include) || !include)
                    continue;

                // Более ранние записи стоят после записи при убывающем порядке и перед ней при возрастающем
                int from = isInvertOrder ? i - recordsBefore : i - recordsAfter;
                int to = isInvertOrder ? i + recordsAfter : i + recordsBefore;
                // Example: i = 5, recordsBefore = 2, recordsAfter = 1, isInvertOrder false gives j
                // from 4 to 7; both ends are clamped to the list.
                for (int j = Math.Max(0, from); j <= Math.Min(allRecords.Count - 1, to); j++)
                {
                    result.Add(allRecords[j]);
                }
            }

            // Only records of all are returned, so filtered records absent from all are dropped.
            return allRecords.Where(result.Contains).ToList();
        }
    }
}
