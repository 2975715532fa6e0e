using System;



/// <summary>
/// Encapsulates the UTC time that the server confirmed, along with when that information was captured user-side.
/// This is converted to Unix Time (Milliseconds from Jan 1 1970) and passed to this structure to handle the conversion.
/// </summary>
public struct ServerTimeArgs
{
	/// <summary>
	/// Zero epoch milliseconds, used to signal a failed time request.
	/// </summary>
	static public ServerTimeArgs FAILED = new ServerTimeArgs(0.0);

	// UTC DateTime of the Server Time
	public DateTime UTC { get; private set; }
	
	// UTC DateTime of when this data was created
	public DateTime CreationTimeUTC { get; private set; }


	/// <summary>
	/// Constructor - takes the Unix Milliseconds from the server, and sets the object times accordingly
	/// </summary>
	/// <param name="a_epochMilliseconds"> The Server Time as Unix Milliseconds</param>
	public ServerTimeArgs(double a_epochMilliseconds)
	{
		UTC = a_epochMilliseconds.TryParseUTC();
		// Records when the value was captured locally so RequestAge can tell how stale the server
		// time is.
		CreationTimeUTC = DateTime.UtcNow;
	}

	public TimeSpan RequestAge
	{
		get
		{
			return DateTime.UtcNow - CreationTimeUTC;
		}
	}

	public DateTime InLocalTimeZone()
	{
		return UTC.ToLocalTime();
	}

	/// <summary>
	/// Calculates and return how long a_timeZone has been past midnight, as milliseconds.
	/// </summary>
	/// <returns>Milliseconds since midnight.</returns>
	public long TimeSinceMidnight(TimeZoneInfo a_timeZone = null)
	{
		// Without a time zone the result is measured in UTC.
		DateTime target = a_timeZone != null
			? TimeZoneInfo.ConvertTime(UTC, a_timeZone)
				: UTC;
		
		return (long)(target.TimeOfDay.TotalMilliseconds);
	}

	/// <summary>
	/// Calculates and return how long a_timeZone has been past reset time, as milliseconds.
	/// </summary>
	/// <returns>Milliseconds since Some EVENT.</returns>
	/// <param name="a_firstDayAfterReset"> The Day to start "Weekly" events.</param>
	public long TimeSinceWeekly(DayOfWeek a_firstDayAfterReset = DayOfWeek.Monday, TimeZoneInfo a_timeZone = null)
	{
		DateTime target = a_timeZone != null
			? 	TimeZoneInfo.ConvertTime(UTC, a_timeZone)
				: UTC;


		// Whole days since the reset day, wrapped into 0..6: Sunday with a Monday reset gives
		// (0-1+7)%7 = 6 days, 518,400,000 ms; milliseconds since midnight are then added.
		long elapsedMs =  ((((int)(target.DayOfWeek - a_firstDayAfterReset) + 7) % 7) * 24L * 60L * 60L * 1000L);

		return elapsedMs + TimeSinceMidnight(a_timeZone);
	}


	public override string ToString()
	{
		return string.Format("Server Time is {0}, request is {1} old, {2} ms since midnight, {3} ms since reset",
		                     UTC.ToString(), RequestAge.ToString(), TimeSinceMidnight(), TimeSinceWeekly());
	}
}
