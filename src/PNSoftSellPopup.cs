/*
 * Asks the player about push notifications. Start posts a modal-popup event to the game state
 * machine. Each button stores the choice in CanRegisterPN and calls its optional delegate.
 * CloseWindow then marks the soft sell as seen, tells the game that the modal closed, and destroys
 * the popup.
 */
using UnityEngine;
using Platform.Logging;
using Platform.Utility;

public class PNSoftSellPopup : MonoBehaviour
{
	public delegate void EnablePNsDelegate();
	public delegate void DeclinePNsDelegate();

	private const string SUBSYSTEM = "SOFTSELLPOPUP";

	public EnablePNsDelegate EnablePNs;
	public DeclinePNsDelegate DeclinePNs;

	public void Start()
	{
		Logger.LogStatus(SUBSYSTEM, "PNSoftSellPopup Started");
		Game.instance.StateMachine.Post(Game.Events.MODAL_POPUP);
	}

	public void OnEnablePNs()
	{
		Logger.LogStatus(SUBSYSTEM, "OnEnablePNs");
		EverClickerNotificationManager.Instance.CanRegisterPN = true;
		if (EnablePNs != null)
		{
			EnablePNs();
		}
		CloseWindow();
	}

	public void OnDeclinePNs()
	{
		Logger.LogStatus(SUBSYSTEM, "OnDeclinePNs");
		EverClickerNotificationManager.Instance.CanRegisterPN = false;
		if (DeclinePNs != null)
		{
			DeclinePNs();
		}
		CloseWindow();
	}

	private void CloseWindow()
	{
		Logger.LogStatus(SUBSYSTEM, "Closing window..");
		EverClickerNotificationManager.Instance.HasSeenPNSoftSell = true;
		Game.instance.ModalPopupClosed();
		Destroy(gameObject);
	}
}
