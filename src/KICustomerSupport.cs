using UnityEngine;
using Platform.Logging;
using Platform.Utility;

/// <summary>
/// Opens a ticket with the device's customer support desk (Java class
/// com.SelnoDex.player.CustomerSupport) for the player, carrying the ids support looks the player
/// up by. When the desk opens no ticket, CreateSupportTicket answers false and the callers tell the
/// player support cannot be reached.
/// </summary>
public class KICustomerSupport : MonoSingleton<KICustomerSupport>, ICustomerSupportManager
{
	private static AndroidJavaClass m_supportDesk = new AndroidJavaClass("com.SelnoDex.player.CustomerSupport");

	protected override bool DestroyGameObjectOnQuit { get { return true; } }

	/// <summary>
	/// True when the support desk opened with a new ticket.
	/// </summary>
	public bool CreateSupportTicket()
	{
		string cid, pid, supportID;
		LoginIDs.GetAll(out cid, out pid, out supportID);
		bool opened = m_supportDesk.CallStatic<bool>("OpenTicket", cid, pid, supportID);
		Logger.LogStatus("KICustomerSupport", string.Format("CreateSupportTicket - CID[{0}] PID[{1}] SupportID[{2}]: {3}", cid, pid, supportID, opened ? "ticket opened" : "the support desk opened no ticket"));
		return opened;
	}
}
