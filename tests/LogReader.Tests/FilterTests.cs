/*
 * Checks record filtering on the log that TestLog.Write produces: date and event filters, unknown
 * event types, neighbouring records, translation rules and the settings reset. That log fixes the
 * indices: 0 is the header, 1 an info change, 2 an alarm, 3 a fault and 5 a record with an
 * unloaded key.
 */
using LogReader.Models;
using LogReader.Models.Events;
using LogReader.Models.Filter;
using System;
using System.Collections.Generic;
using System.Linq;
using Xunit;
using Record = LogReader.Models.Record;
using Surrounding = LogReader.Models.SurroundingRecordsFilter.SurroundingRecordsFilter;

namespace LogReader.Tests
{
    public class FilterTests
    {
        [Fact]
        public void DateAndEventFilter_PassesRecordsInsideAndChecked()
        {
            var records = TestLog.Write();
            // Times count seconds from 2001-01-01. Records 1 and 2 (2 and 3 January) fall in
            // range, record 3 (4 January) lies after it, and record 0 (100 seconds) lies before
            // it.
            var filter = new Filter(new DateTime(2001, 1, 2), new DateTime(2001, 1, 3, 12, 0, 0), EventManager.GetListEvents);

            Assert.False(filter.isPassed(records[0]));
            Assert.True(filter.isPassed(records[1]));
            Assert.True(filter.isPassed(records[2]));
            Assert.False(filter.isPassed(records[3]));
            Assert.True(filter.isPassed(records[5]));

            // Unchecking the alarm event filter rejects the alarm record, while the info record
            // still passes.
            filter.EventFilters.Single(f => f.Id == "alarm").IsChecked = false;
            Assert.False(filter.isPassed(records[2]));
            Assert.True(filter.isPassed(records[1]));
        }

        [Fact]
        public void EventTypeFilter_DropsRecordsOfUnknownType()
        {
            var records = TestLog.Write();

            var valid = EventTypeFilter.FilterRecordsByValidEventTypes(records);

            // Only the header, whose event type is DICT_ERROR, is dropped.
            Assert.Equal(records.Skip(1), valid);
        }

        [Fact]
        public void SurroundingRecords_AddEarlierAndLaterRecordsOfIncludedEvents()
        {
            var records = TestLog.Write().Take(5).ToList();
            var alarm = new List<Record> { records[2] };
            // With the list descending and the flag false, 2 records before and 1 after the alarm
            // are added in the list's own order. The ascending call with true gives the same set
            // in ascending order.
            var descending = Enumerable.Reverse(records).ToList();
            var include = new Dictionary<string, bool> { { "alarm", true } };

            Assert.Equal(new[] { records[3], records[2], records[1], records[0] },
                Surrounding.ApplyFilter(alarm, descending, 2, 1, include, false));
            Assert.Equal(new[] { records[0], records[1], records[2], records[3] },
                Surrounding.ApplyFilter(alarm, records, 2, 1, include, true));
            // An include map without the alarm id, or zero counts, leaves the selection as it was.
            Assert.Equal(alarm, Surrounding.ApplyFilter(alarm, descending, 2, 1, new Dictionary<string, bool> { { "fault", true } }, false));
            Assert.Equal(alarm, Surrounding.ApplyFilter(alarm, descending, 0, 0, include, false));
        }

        [Fact]
        public void TranslationFilter_ChecksTheValueOfAnotherRecord()
        {
            var records = TestLog.Write();
            var unit = records[1].info.Units.Single();

            Assert.True(unit.Check(records[1].GetRecordStorage()));
            Assert.False(unit.Check(records[2].GetRecordStorage()));

            // With Value "~2", the rule holds for the info record, whose type byte is 1, and fails
            // for the fault record, whose type byte is 2.
            var notFault = Newtonsoft.Json.JsonConvert.DeserializeObject<Models.Translate.Rule>("{ \"Path\": \"record/ev_type\", \"Value\": \"~2\" }");
            notFault.CalculateValues();
            Assert.True(notFault.Check(records[1].GetRecordStorage()));
            Assert.False(notFault.Check(records[3].GetRecordStorage()));
        }

        [Fact]
        public void SettingsReset_UnchecksEventsOnScreen()
        {
            TestLog.Write();
            var settings = new ViewModels.SettingsViewModel();
            var alarm = settings.Events.Single(e => e.EventId == "alarm");
            alarm.IsSelected = true;
            var notified = false;
            // The flag is rewritten on every PropertyChanged, so the last notification must be for
            // IsSelected.
            alarm.PropertyChanged += (s, e) => notified = e.PropertyName == "IsSelected";

            settings.ResetCommand.Execute(null);

            Assert.False(alarm.IsSelected);
            Assert.True(notified);
        }
    }
}
