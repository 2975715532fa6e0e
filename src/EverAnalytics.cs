using Platform.Analytics;

/// <summary>
/// The game's own analytics events, logged through Platform.Analytics.Analytics.
/// </summary>
public class EverAnalytics
{
	public void Initialize()
	{
		Analytics.Instance().Init();
	}

	/// <summary>
	/// An offer of an ad with no reward: whether the player took it up, whether the ad played, and
	/// where it was offered.
	/// </summary>
	public static void LogUnrewardedAdEvent(bool a_engaged, bool a_success, string a_type)
	{
		Analytics.Instance().LogEvent("UNREWARDED_AD", a_type, a_engaged, a_success);
	}
}
