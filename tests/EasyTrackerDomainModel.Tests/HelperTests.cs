/*
 * Checks static helpers that need no database: district lookup by key prefix, Coordinate's range
 * check, rounding and distance, and DateTimeHelper's conversion of tick counts to DateTime. The
 * class does not derive from TrackerTest, so no fixture is set up.
 */
using System;
using System.Linq;
using Xunit;

namespace EasyTrackerDomainModel.Tests
{
    public class HelperTests
    {
        [Fact]
        public void FetchByShortCapReturnsDistrictsWhoseKeyStartsWithPrefix()
        {
            var names = DistrictDataSource.Instance.FetchByShortCap("ch").ToList();
            Assert.Equal(2, names.Count);
            Assert.Contains("朝阳区", names);
            Assert.Contains("昌平区", names);
        }

        [Fact]
        public void CoordinateRoundsToFourPlacesHalfToEven()
        {
            // 31.23455 rounds up to 31.2346 because the kept digit 5 is odd; 31.23445 stays
            // 31.2344 because 4 is even.
            var c = new Coordinate(31.23455m, 31.23445m);
            Assert.Equal(31.2346m, c.Latitude);
            Assert.Equal(31.2344m, c.Longitude);
        }

        [Theory]
        [InlineData(90.1, 0)]
        [InlineData(-90.1, 0)]
        [InlineData(0, 180.1)]
        [InlineData(0, -180.1)]
        [InlineData(90.00004, 0)] // checked before rounding, although it rounds to 90
        public void CoordinateOutOfRangeThrows(double latitude, double longitude)
        {
            Assert.Throws<ArgumentOutOfRangeException>(
                () => new Coordinate((decimal)latitude, (decimal)longitude));
        }

        [Fact]
        public void DistanceIsInMetres()
        {
            var beijing = new Coordinate(39.9042m, 116.4074m);
            var shanghai = new Coordinate(31.2304m, 121.4737m);
            // Beijing to Shanghai is about 1,067 km, so the result must lie within 1% of 1,067,000
            // metres.
            Assert.InRange(Coordinate.Distance(beijing, shanghai), 1067000 * 0.99, 1067000 * 1.01);
        }

        [Fact]
        public void ConvertJavaTicksCountsFromEpochPlusEightHours()
        {
            // 3,600,000 ms is one hour after the epoch; adding eight hours gives 09:00.
            Assert.Equal(new DateTime(1970, 1, 1, 9, 0, 0), DateTimeHelper.ConvertJavaTicks2DateTime(3600000));
        }

        [Fact]
        public void ConfertJSTicksCountsFromEpochMinusFiveHours()
        {
            // Zero ticks is the epoch; five hours earlier is 19:00 on the day before.
            Assert.Equal(new DateTime(1969, 12, 31, 19, 0, 0), DateTimeHelper.ConfertJSTicks2DateTime(0));
        }
    }
}
