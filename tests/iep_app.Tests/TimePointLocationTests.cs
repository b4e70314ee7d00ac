/*
 * Checks TimePoint clock arithmetic, which wraps at midnight, and the parsing and comparison rules
 * of Location.
 */
using System;
using iep_interop_main;
using Xunit;

namespace iep_app.Tests
{
    public class TimePointLocationTests
    {
        [Fact]
        public void TimePointArithmeticWrapsAcrossMidnight()
        {
            TimePoint late = new TimePoint(23, 50, 40);
            // 23:50:40 plus 20:30 is 24:11:10, which wraps to 00:11:10; 00:05:10 minus 10:20 goes
            // below zero and wraps to 23:54:50.
            TimePoint sum = late.Add(new TimeSpan(0, 20, 30));
            Assert.Equal((0, 11, 10), (sum.hour, sum.minute, sum.second));
            TimePoint diff = new TimePoint(0, 5, 10).Substract(new TimeSpan(0, 10, 20));
            Assert.Equal((23, 54, 50), (diff.hour, diff.minute, diff.second));
            // The span from 22:30 to 01:15 runs forward across midnight and comes to 2 h 45 min.
            Assert.Equal(new TimeSpan(2, 45, 0), TimePoint.GetSpan(new TimePoint(22, 30, 0), new TimePoint(1, 15, 0)));
            // A 3 h window from 22:00 ends at 01:00, so 00:30 is inside and 01:30 is not; 23:30 is
            // 1.5 h in, half the window.
            Assert.True(new TimePoint(0, 30, 0).InRange(new TimePoint(22, 0, 0), TimeSpan.FromHours(3)));
            Assert.False(new TimePoint(1, 30, 0).InRange(new TimePoint(22, 0, 0), TimeSpan.FromHours(3)));
            Assert.Equal(0.5, new TimePoint(23, 30, 0).AtRange(new TimePoint(22, 0, 0), TimeSpan.FromHours(3)));
        }

        [Fact]
        public void TimePointTryParseRefusesBadTextAndKeepsTheResult()
        {
            TimePoint result = new TimePoint(5, 6, 7);
            // Missing parts, three parts, letters, hour 24, minute 60 and negative values are
            // refused and leave the ref value untouched.
            foreach (string bad in new[] { null, "", "12", "1:2:3", "a:10", "24:00", "10:60", "-1:10" })
            {
                Assert.False(TimePoint.TryParse(bad, ref result));
                Assert.Equal((5, 6, 7), (result.hour, result.minute, result.second));
            }
            // Single digits are accepted and printed padded to two digits.
            Assert.True(TimePoint.TryParse("7:5", ref result));
            Assert.Equal("07:05", result.ToString());
        }

        [Fact]
        public void LocationTryParseTakesInclusiveBoundsOnly()
        {
            Location loc = new Location();
            // The ends of the ranges, -90 and 180, are accepted, while values just past the bounds
            // fail.
            Assert.True(Location.TryParse("-90,180", loc));
            Assert.Equal((-90.0, 180.0, false), (loc.latitude, loc.longitude, loc.null_value));
            foreach (string bad in new[] { null, "1", "1,2,3", "x,2", "90.5,0", "0,-180.5" })
                Assert.False(Location.TryParse(bad, new Location()));
        }

        [Fact]
        public void LocationIsEqualTreatsEmptyLocationsAsOne()
        {
            // Two empty locations are equal whatever coordinates they hold, an empty one never
            // equals 0,0, and set coordinates must match exactly.
            Assert.True(new Location(1, 2, true).IsEqual(new Location()));
            Assert.True(new Location(1, 2).IsEqual(new Location(1, 2)));
            Assert.False(new Location(1, 2).IsEqual(new Location(1, 2.0000001)));
            Assert.False(new Location(0, 0).IsEqual(new Location()));
            Assert.Equal("", new Location().ToString());
        }
    }
}
