using Platform.Logging;
using Platform.Utility;

/// <summary>
/// Opens a ticket with the customer support desk for the player, carrying the ids support looks
/// the player up by. This player has no support desk, so no ticket can be opened:
/// CreateSupportTicket answers false and the callers tell the player support cannot be reached.
/// </summary>
public class KICustomerSupport : MonoSingleton<KICustomerSupport>, ICustomerSupportManager
{
	protected override bool DestroyGameObjectOnQuit { get { return true; } }

	/// <summary>
	/// True when the support desk opened with a new ticket.
	/// </summary>
	public bool CreateSupportTicket()
	{
		string cid, pid, supportID;
		LoginIDs.GetAll(out cid, out pid, out supportID);
		Logger.LogStatus("KICustomerSupport", string.Format("CreateSupportTicket - CID[{0}] PID[{1}] SupportID[{2}]: no support desk on this player", cid, pid, supportID));
		return false;
	}
}
