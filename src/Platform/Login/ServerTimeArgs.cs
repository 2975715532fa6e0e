using System;

namespace Platform.Login
{
	public struct ServerTimeArgs
	{
		public ServerTimeArgs(double a_epochMilliseconds)
		{
			// The input is epoch milliseconds; FAILED is built from 0.
			UTC = a_epochMilliseconds.TryParseUTC();
			CreationTimeUTC = DateTime.UtcNow;
		}

		public static ServerTimeArgs FAILED = new ServerTimeArgs(0);

		public DateTime UTC { get; private set; }

		public DateTime CreationTimeUTC { get; private set; }

		public TimeSpan RequestAge { get { return (DateTime.UtcNow - CreationTimeUTC); } }

		public DateTime InLocalTimeZone()
		{
			return UTC.ToLocalTime();
		}

		/// <summary>
		/// Calculates the number of whole milliseconds since the most recent UTC midnight or <paramref name="a_timeZone"/>'s midnight.
		/// </summary>
		/// <returns>The number of milliseconds since the last timeZone midnight</returns>
		/// <param name="a_timeZone">The timezone to check against (or UTC if null).</param>
		public long TimeSinceMidnight(TimeZoneInfo a_timeZone = null)
		{
			DateTime convertedTime = (a_timeZone != null ? TimeZoneInfo.ConvertTime(UTC, a_timeZone) : UTC);
			return (long)convertedTime.TimeOfDay.TotalMilliseconds;
		}

		/// <summary>
		/// Calculates the number of whole milliseconds since the most recent UTC weekly reset or <paramref name="a_timeZone"/>'s weekly reset.
		/// </summary>
		/// <returns>The number of milliseconds since the last UTC weekly reset.</returns>
		/// <param name="a_firstDayAfterReset">The day that the reset happens on, Monday if nothing is provided.</param>
		/// <param name="a_timeZone">The timezone to check against (or UTC if null).</param>
		public long TimeSinceWeekly(DayOfWeek a_firstDayAfterReset = DayOfWeek.Monday, TimeZoneInfo a_timeZone = null)
		{
			DateTime convertedTime = (a_timeZone != null ? TimeZoneInfo.ConvertTime(UTC, a_timeZone) : UTC);
			// The double modulo keeps the day count within 0 to 6 even when the C# remainder is
			// negative. Example: Sunday (0) with a Monday (1) reset gives ((-1 % 7) + 7) % 7 = 6
			// days.
			long millisSinceReset = (((((int)convertedTime.DayOfWeek - (int)a_firstDayAfterReset) % 7) + 7) % 7) * 24 * 60 * 60 * 1000;

			return (millisSinceReset + TimeSinceMidnight(a_timeZone));
		}

		public override string ToString()
		{
			return string.Format("Server Time is {0}, request is {1} old, {2} ms since midnight, {3} ms since reset",
				UTC.ToString(), RequestAge.ToString(), TimeSinceMidnight(), TimeSinceWeekly());
		}
	}
}
