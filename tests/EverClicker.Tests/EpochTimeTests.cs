/*
 * TryParseUTC turns text holding milliseconds into a UTC DateTime, gives the epoch start for text
 * that is not a number, and caps an out-of-range double at DateTime.MaxValue.
 */
using System;
using Xunit;

namespace EverClicker.Tests
{
    public class EpochTimeTests
    {
        [Fact]
        public void ServerMillisecondsBecomeUtcDatesAndBadTextGivesTheEpoch()
        {
            Assert.Equal(new DateTime(2020, 1, 1, 0, 0, 0, DateTimeKind.Utc), "1577836800000".TryParseUTC());
            Assert.Equal(new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc), "not a number".TryParseUTC());
            Assert.Equal(DateTime.MaxValue, ((ValueType)double.MaxValue).TryParseUTC());
        }
    }
}
