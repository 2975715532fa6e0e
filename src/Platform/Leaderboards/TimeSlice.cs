/*
 * A fixed set of four time-window values keyed by strings, with conversions both ways so a window
 * can be sent or parsed as its key.
 */
using Platform.Logging;

namespace Platform.Leaderboards
{
	public class TimeSlice
	{
		public const string TIME_SLICE_TODAY = "Today";
		public const string TIME_SLICE_WEEK = "This Week";
		public const string TIME_SLICE_MONTH = "This Month";
		public const string TIME_SLICE_ALLTIME = "Eternal";

		private readonly string m_key;

		private TimeSlice()
		{
		}

		private TimeSlice(string a_key)
		{
			m_key = a_key;
		}

		public static readonly TimeSlice Today = new TimeSlice(TIME_SLICE_TODAY);
		public static readonly TimeSlice Week = new TimeSlice(TIME_SLICE_WEEK);
		public static readonly TimeSlice Month = new TimeSlice(TIME_SLICE_MONTH);
		/// <summary>
		/// Constructors are private, so only these four instances exist and reference comparison
		/// matches by key.
		/// </summary>
		public static readonly TimeSlice AllTime = new TimeSlice(TIME_SLICE_ALLTIME);

		public string Key
		{
			get
			{
				return m_key;
			}
		}

		/// <summary>
		/// Unknown text, including null, logs a warning and falls back to Today instead of
		/// throwing.
		/// </summary>
		public static explicit operator TimeSlice(string a_key)
		{
			switch (a_key)
			{
				case TIME_SLICE_TODAY:
					return Today;
				case TIME_SLICE_WEEK:
					return Week;
				case TIME_SLICE_MONTH:
					return Month;
				case TIME_SLICE_ALLTIME:
					return AllTime;
			}

			Logger.LogWarning("Leaderboard", string.Format("Unknown time slice {0}", a_key));
			return Today;
		}

		public static implicit operator string(TimeSlice a_timeSlice)
		{
			// A null slice becomes an empty string.
			return a_timeSlice == null ? string.Empty : a_timeSlice.Key;
		}
	}
}
