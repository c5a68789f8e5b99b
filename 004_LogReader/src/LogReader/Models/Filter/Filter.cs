/*
 * Decides whether a record passes a user filter: its parsed time must lie within DateFrom to
 * DateTo inclusive, and its event must not be unchecked in EventFilters, which starts with one
 * checked entry per known event.
 */
using LogReader.Models.Events;
using System;
using System.Collections.Generic;
using System.Linq;

namespace LogReader.Models.Filter
{
    public class EventFilter
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public bool IsChecked { get; set; } = true;
    }

    /// <summary>
    /// Фильтр записей по дате и событию
    /// </summary>
    public class Filter
    {
        public DateTime DateFrom { get; set; }
        public DateTime DateTo { get; set; }
        public List<EventFilter> EventFilters { get; }

        public Filter(DateTime from, DateTime to, Dictionary<string, Event> events)
        {
            DateFrom = from;
            DateTo = to;
            EventFilters = events.Values.Select(e => new EventFilter { Id = e.Id, Name = e.Description }).ToList();
        }

        public DateTime GetDateTimeFrom() => DateFrom;
        public DateTime GetDateTimeTo() => DateTo;

        public bool isPassed(Record record)
        {
            // A time that fails to parse skips the date check, so that record is judged by its
            // event alone.
            if (DateTime.TryParse(record.recordTime.ToString(), out var time) && (time < DateFrom || time > DateTo))
                return false;

            // A record with no event, or with an event absent from the list, finds no entry and
            // passes.
            var eventFilter = EventFilters.FirstOrDefault(f => f.Id == record.info.Event?.Id);
            return eventFilter?.IsChecked ?? true;
        }
    }
}
