using System;
using UnityEngine;

/// <summary>
/// Tells whether the game can reach the network: the device's own network state, the
/// "OBMELIO.AlwaysOffline" setting, and whether the requests OBMELIO sends get answers.
/// StatusChanged fires on every change, checked each frame once someone listens.
/// </summary>
public static class Reachability
{
	/// <summary>
	/// This many unanswered requests in a row turn a Full network into a Limited one; one answer
	/// turns it back.
	/// </summary>
	private const int LIMITED_AFTER_UNANSWERED = 3;

	private static int sm_unanswered;
	private static bool sm_hasReported;
	private static ReachabilityStatus sm_reported;
	private static bool sm_polling;
	private static Action<ReachabilityStatus> sm_statusChanged;

	public static event Action<ReachabilityStatus> StatusChanged
	{
		add
		{
			if (!sm_polling)
			{
				sm_polling = true;
				Refresh();
				Runnable.OnUpdate += () => Refresh();
			}
			sm_statusChanged += value;
		}
		remove { sm_statusChanged -= value; }
	}

	public static ReachabilityStatus CurrentStatus
	{
		get
		{
			if (ApplicationSettings.Instance().GetValue<bool>("OBMELIO.AlwaysOffline"))
			{
				return ReachabilityStatus.No_Connection;
			}
			bool limited = sm_unanswered >= LIMITED_AFTER_UNANSWERED;
			switch (Application.internetReachability)
			{
				case NetworkReachability.ReachableViaLocalAreaNetwork:
					return limited ? ReachabilityStatus.WiFi_Limited : ReachabilityStatus.WiFi_Full;
				case NetworkReachability.ReachableViaCarrierDataNetwork:
					return limited ? ReachabilityStatus.Mobile_Limited : ReachabilityStatus.Mobile_Full;
			}
			return ReachabilityStatus.Not_Reachable;
		}
	}

	/// <summary>
	/// Hands the current status to a_onStatus (and to StatusChanged listeners if it changed).
	/// </summary>
	public static void Check(Action<ReachabilityStatus> a_onStatus)
	{
		ReachabilityStatus status = Refresh();
		if (a_onStatus != null)
		{
			a_onStatus(status);
		}
	}

	/// <summary>
	/// OBMELIO reports each finished request: whether the network delivered any answer.
	/// </summary>
	public static void ReportAnswer(bool a_answered)
	{
		sm_unanswered = a_answered ? 0 : sm_unanswered + 1;
		Refresh();
	}

	private static ReachabilityStatus Refresh()
	{
		ReachabilityStatus status = CurrentStatus;
		bool changed = sm_hasReported && status != sm_reported;
		sm_hasReported = true;
		sm_reported = status;
		if (changed && sm_statusChanged != null)
		{
			sm_statusChanged(status);
		}
		return status;
	}
}
