using System;
using System.Linq;
using MelleRa.Windows.Controls.Gantt;
using Xunit;
using static MelleRa.GanttControls.Tests.Tasks;

namespace MelleRa.GanttControls.Tests
{
    // Holiday and exception dates are read with the current culture and day names go through
    // ToLower, so each test runs under the invariant culture that its definitions are written in.
    public class CalendarTests : IDisposable
    {
        const string Week = "MON 09:00:00 17:00:00;TUE 09:00:00 17:00:00;WED 09:00:00 17:00:00;THU 09:00:00 17:00:00;FRI 09:00:00 13:00:00;HOL 2024-01-15";

        readonly System.Globalization.CultureInfo culture = System.Globalization.CultureInfo.CurrentCulture;

        public CalendarTests()
        {
            System.Globalization.CultureInfo.CurrentCulture = System.Globalization.CultureInfo.InvariantCulture;
        }

        public void Dispose()
        {
            System.Globalization.CultureInfo.CurrentCulture = culture;
        }

        [Fact]
        public void CalendarsWithHolidaysAndExceptionsScheduleWork()
        {
            Calendar calendar = new Calendar("Std", Week);
            CalendarWithExceptions exceptions = new CalendarWithExceptions(calendar,
                "WorkDaySpecific 2024-01-13 TimePeriod 10:00:00 14:00:00 NonWorkDaySpecific 2024-01-16 WeekDaySpecific Wed NWork");

            Assert.Equal(Jan(17, 13), calendar.Schedule.GetEnd(Jan(12, 9), TimeSpan.FromHours(16)));
            Assert.Equal(Jan(18, 17), CalendarWithExceptions.CreateWorkTimeSchedule(exceptions).GetEnd(Jan(12, 9), TimeSpan.FromHours(16)));

            // Moving a holiday, or replacing it with another time on the same date, keeps its key.
            calendar.HolidayList.Add(Jan(16, 0));
            calendar.HolidayList.Move(1, 0);
            ((System.Collections.ObjectModel.Collection<DateTime>)calendar.HolidayList)[1] = Jan(15, 12);
            Assert.True(calendar.HolidayList.ContainsKey(Jan(15, 0).Ticks) && calendar.HolidayList.ContainsKey(Jan(16, 0).Ticks));
        }

        [Fact]
        public void ExceptionsOverrideWeekDaysWhichOverrideTheBaseCalendar()
        {
            WorkTimeSchedule schedule = CalendarWithExceptions.CreateWorkTimeSchedule(new CalendarWithExceptions(new Calendar(Week),
                "WorkDaySpecific 2024-01-15 TimePeriod 10:00:00 12:00:00 NonWorkDaySpecific 2024-01-20 WeekDaySpecific Sat 08:00:00 10:00:00;Mon 07:00:00 08:00:00"));

            Assert.Equal(Jan(15, 12), schedule.GetEnd(Jan(15, 0), TimeSpan.FromHours(2)));
            Assert.Equal(Jan(13, 8), schedule.ConvertToNextWorkingTime(Jan(13, 0)));
            Assert.Equal(Jan(22, 7), schedule.ConvertToNextWorkingTime(Jan(20, 0)));
            Assert.Equal(Jan(16, 9), schedule.ConvertToNextWorkingTime(Jan(16, 0)));
        }

        [Fact]
        public void ADayWithoutPeriodsWorksAllDayAnOmittedDayNotAndTheTextReadsBack()
        {
            WorkTimeSchedule schedule = Calendar.CreateSchedule("SAT;MON 08:00:00 12:00:00,13:00:00 17:00:00");

            Assert.Equal(Jan(8, 15), schedule.GetEnd(Jan(8, 8), TimeSpan.FromHours(6)));
            Assert.Equal(Jan(13, 0), schedule.ConvertToNextWorkingTime(Jan(9, 0)));
            Assert.Equal(Jan(15, 15), schedule.GetEnd(Jan(13, 0), TimeSpan.FromHours(30)));
            string written = new Calendar(Week).ToString();
            Assert.Equal(Jan(17, 13), new Calendar(written).Schedule.GetEnd(Jan(12, 9), TimeSpan.FromHours(16)));
        }

        [Fact]
        public void APeriodSpanningSeveralStoredPeriodsJoinsThemAll()
        {
            // One-hour periods from 08:00 to 23:00, an hour apart.
            TimePeriodCollection periods = new TimePeriodCollection(Enumerable.Range(0, 8).Select(i => new TimePeriod(Jan(8, 8 + 2 * i), Jan(8, 9 + 2 * i))));

            periods.Add(new TimePeriod(Jan(8, 7), Jan(8, 12)));
            periods.Add(new TimePeriod(Jan(8, 13), Jan(8, 17)));
            periods.Add(new TimePeriod(Jan(8, 18), Jan(8, 22)));

            Assert.Equal(new[] { Jan(8, 7), Jan(8, 18) }, periods.Select(p => p.Start));
            Assert.Equal(new[] { Jan(8, 17), Jan(8, 23) }, periods.Select(p => p.End));
            Assert.Equal(TimeSpan.FromHours(15), periods.Duration);
        }

        [Fact]
        public void MalformedDefinitionsGiveTheirErrorText()
        {
            Assert.StartsWith("Invalid day name encountered: 'XYZ'", Assert.Throws<Exception>(() => new Calendar("XYZ 08:00:00 12:00:00")).Message);
            Assert.StartsWith("Expected 2 time span strings", Assert.Throws<Exception>(() => new Calendar("MON 08:00:00")).Message);
            Assert.StartsWith("Cannot parse working time string 'ab'", Assert.Throws<Exception>(() => new Calendar("MON ab 12:00:00")).Message);
            Assert.EndsWith("The end time for a day is earlier than the start time.", Assert.Throws<Exception>(() => new Calendar("MON 12:00:00 08:00:00")).Message);
            Assert.StartsWith("Invalid notadate Date value", Assert.Throws<Exception>(() => new Calendar("MON;HOL notadate")).Message);
            Assert.StartsWith("Invalid Date format encountered", Assert.Throws<Exception>(() => new CalendarWithExceptions(new Calendar(Week), "WorkDaySpecific notadate")).Message);
        }
    }
}
