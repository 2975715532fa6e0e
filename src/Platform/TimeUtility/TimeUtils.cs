using System;
using UnityEngine;

namespace Platform.TimeUtility
{
	public class TimeUtils
	{
		public const double ONE_SECOND_IN_MILLIS = 1000;

		public TimeUtils()
		{

		}
		
		/** Returns "now" as the number of seconds since 1970 (used for server sync) */
		public static double EpochSeconds()
		{
			// The epoch DateTime has an unspecified Kind; subtracting it from UtcNow uses the
			// ticks alone, which gives Unix seconds.
			return ( DateTime.UtcNow - new DateTime( 1970, 1, 1 ) ).TotalSeconds;
		}

		/** Returns "now" as the number of milliseconds since 1970 (used for server sync) */
		public static double EpochMillis()
		{
			return ( DateTime.UtcNow - new DateTime( 1970, 1, 1 ) ).TotalMilliseconds;
		}
	}
}
