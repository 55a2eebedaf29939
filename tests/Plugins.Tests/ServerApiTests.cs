/*
 * Checks how ScheduleApiAttribute parses its strings. With two arguments the first is the start
 * time and the second the interval. With one argument it is only the interval, and the schedule
 * starts when the server starts. An unparsable interval makes the attribute invalid instead of
 * throwing.
 */
using System;
using GrapeCity.Forguncy.ServerApi;
using Xunit;

namespace Plugins.Tests
{
    public class ServerApiTests
    {
        [Fact]
        public void ScheduleWithStartTimeRunsAtThatTime()
        {
            // "01:30" parses as one hour thirty minutes and "02:00:00" as two hours.
            var schedule = new ScheduleApiAttribute("01:30", "02:00:00");

            Assert.True(schedule.IsValid);
            Assert.False(schedule.StartWhenServerStart);
            Assert.Equal(new TimeSpan(1, 30, 0), schedule.StartWhen);
            Assert.Equal(TimeSpan.FromHours(2), schedule.Interval);
        }

        [Fact]
        public void ScheduleWithoutStartTimeRunsAtServerStart()
        {
            var schedule = new ScheduleApiAttribute("00:10:00");

            Assert.True(schedule.IsValid);
            Assert.True(schedule.StartWhenServerStart);
            Assert.Equal(TimeSpan.Zero, schedule.StartWhen);
        }

        [Fact]
        public void ScheduleWithUnparsableIntervalIsInvalid()
        {
            var schedule = new ScheduleApiAttribute("01:00", "every hour");

            Assert.False(schedule.IsValid);
            // When the interval can't be parsed, Interval falls back to zero.
            Assert.Equal(TimeSpan.Zero, schedule.Interval);
        }
    }
}
