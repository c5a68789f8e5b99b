/*
 * Keeps only records whose event type, as text, equals a description listed under "ev_type_t". If
 * that entry or its descriptions are missing, the valid list is empty and every record is dropped.
 */
using LogReader.Models.Descroptions;
using System.Collections.Generic;
using System.Linq;

namespace LogReader.Models.Filter
{
    public static class EventTypeFilter
    {
        /// <summary>
        /// Оставить записи, тип события которых есть в описании ev_type_t
        /// </summary>
        public static List<Record> FilterRecordsByValidEventTypes(List<Record> records)
        {
            var validTypes = DescroptionManager.DescriptionList.GetDescriptions("ev_type_t")?.EventDescriptions?
                .Select(d => d.description).ToList() ?? new List<string>();

            return records.Where(r => validTypes.Contains(r.recordEventType.ToString())).ToList();
        }
    }
}
