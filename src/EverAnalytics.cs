using Platform.Analytics;
using Platform.Login.AuthV1;
using ZenvaTor;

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

	/// <summary>
	/// The player invited a_user (null when the user is not known) to the time gate a_timeGate.
	/// </summary>
	public static void TimeGateInviteSent(TimeGateRef a_timeGate, KIWrapUser a_user)
	{
		string invited = (a_user != null && a_user.playerHandle != null) ? a_user.playerHandle.id : string.Empty;
		Analytics.Instance().LogEvent("TIMEGATE_INVITE_SENT", a_timeGate.m_timeGateDataID.ToString(), a_timeGate.m_ownerHandleID, invited);
	}

	/// <summary>
	/// A reward mail of a time gate arrived. False when the mail names no time gate: there is then
	/// nothing to track, and no gate to reward.
	/// </summary>
	public static bool TimeGateRewardMailReceived(TimeGateRef a_timeGate)
	{
		if (a_timeGate == null)
		{
			return false;
		}
		Analytics.Instance().LogEvent("TIMEGATE_REWARD_MAIL", a_timeGate.m_timeGateDataID.ToString(), a_timeGate.m_ownerHandleID);
		return true;
	}
}
