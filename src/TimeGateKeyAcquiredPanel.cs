/*
 * A pooled UI panel that lets the local player spend a time-gate key to start a new time-gate
 * event. Create takes an instance from the pool manager and runs Initialize, which resets the
 * loading state, subscribes to the manager's removed, joined and completed events, and enables the
 * button and glow only when the local user has no time gate. ActivateEvent checks the key and the
 * limits, then sends a create request and swaps the buttons for a loading indicator until
 * TimeGateCreateCallback swaps them back and turns any failure status into a popup. The
 * subscriptions made in Initialize are removed in OnDestroy.
 */
using UnityEngine;
using UnityEngine.UI;


public class TimeGateKeyAcquiredPanel : MonoBehaviour
{
	/// <summary>
	/// Pool identifier passed to the pool manager in Create.
	/// </summary>
	private const int KEY_ACQUIRED_TID = 589148198;
	
	private const string SUBSYSTEM = "TimeGateKeyAcquiredPanel";
	
	/// <summary>
	/// Shown only while the manager reports that a key can be activated; updated in Initialize and
	/// on every time-gate event.
	/// </summary>
	[SerializeField] private GameObject m_alertIcon = null;
	
	/// <summary>
	/// Toggled as the opposite of m_buttonsAnchor by EnableLoadingIndicator, so the buttons are
	/// hidden while a create request is pending.
	/// </summary>
	[SerializeField] private GameObject m_loadingIndicatorAnchor = null;
	
	[SerializeField] private GameObject m_buttonsAnchor = null;
	
	[SerializeField] private Button m_activateButton = null;
	
	[SerializeField] private GameObject m_glowObject = null;
	
	/// <summary>
	/// Expects the pooled object to carry this component; if it does not, GetComponent returns null
	/// and the Initialize call throws.
	/// </summary>
	public static TimeGateKeyAcquiredPanel Create(Transform parent)
	{
		GameObject go = GameClient.Instance.PoolManager.RequestObject(KEY_ACQUIRED_TID, parent, null, true);
		
		TimeGateKeyAcquiredPanel panel = go.GetComponent<TimeGateKeyAcquiredPanel>();
		panel.Initialize();
		
		return panel;
	}
	
	private void Initialize()
	{
		// Start with the buttons shown and the loading indicator hidden, whatever state the object
		// was left in.
		EnableLoadingIndicator(false);
		
		RegisterEvents();
		
		TimeGateInstance currentPlayerTimeGate = TimeGateManager.Instance.GetLocalUserTimeGate();
		
		// Update button interactability.
		if (m_activateButton != null)
		{
			// A null local time gate means the user owns none, so only then can a new one be
			// activated.
			m_activateButton.interactable = currentPlayerTimeGate == null;
		}
		
		// Update the highlight glow.
		if (m_glowObject != null)
		{
			m_glowObject.SetActive(currentPlayerTimeGate == null);
		}
		
		UpdateIconAlert();
	}
	
	/// <summary>
	/// Removes the handlers so the manager's events stop calling into a destroyed panel.
	/// </summary>
	private void OnDestroy()
	{
		UnregisterEvents();
	}
	
	private void RegisterEvents()
	{
		// Skips subscribing when no manager instance exists.
		if (TimeGateManager.HasInstance)
		{
			TimeGateManager.Instance.OnTimeGateRemoved += HandleTimeGateUpdated;
			TimeGateManager.Instance.OnTimeGateJoined += HandleTimeGateUpdated;
			TimeGateManager.Instance.OnTimeGateCompleted += HandleTimeGateUpdated;
		}
	}
	
	private void UnregisterEvents()
	{
		if (TimeGateManager.HasInstance)
		{
			TimeGateManager.Instance.OnTimeGateRemoved -= HandleTimeGateUpdated;
			TimeGateManager.Instance.OnTimeGateJoined -= HandleTimeGateUpdated;
			TimeGateManager.Instance.OnTimeGateCompleted -= HandleTimeGateUpdated;
		}
	}
	
	private void UpdateIconAlert()
	{
		UIUtils.SetActive(m_alertIcon, TimeGateManager.Instance.CanActivateTimeGateKey);
	}
	
	/// <summary>
	/// The checks run in order: with no key it returns silently; an owned gate or the max-active
	/// limit shows a popup and returns; otherwise the request is sent.
	/// </summary>
	public void ActivateEvent()
	{
		// Early out of we don't have an extra key.
		if (!TimeGateManager.Instance.HasTimeGateKey)
		{
			return;
		}
		
		if (TimeGateManager.Instance.GetLocalUserTimeGate() != null)
		{
			GenericPopupControl.DisplayWindow(string.Empty, TimeGateManager.Instance.CreateFailedHasOwnedText.Text, GenericPopupControl.ButtonType.OK);
			return;
		}
		
		// Check for max active already running.
		if (TimeGateManager.Instance.IsAtMaxActiveTimeGates())
		{
			GenericPopupControl.DisplayWindow(string.Empty, TimeGateManager.Instance.CreateFailedMaxActiveText.Text, GenericPopupControl.ButtonType.OK);
			return;
		}
		
		// The key from GetNextTimeGateKey is the one passed to the create request.
		TimeGateManager.PersistedTimeGateKey key = TimeGateManager.Instance.GetNextTimeGateKey();
		
		bool requestSent = TimeGateManager.Instance.CreateTimeGateEvent(key, TimeGateCreateCallback);
		
		// When the request cannot be sent, the loading indicator is never shown, so the buttons
		// stay visible for another try.
		if (!requestSent)
		{
			GenericPopupControl.DisplayWindow(string.Empty, TimeGateManager.Instance.CreateFailedCantSendToServer.Text, GenericPopupControl.ButtonType.OK);
			return;
		}
		
		EnableLoadingIndicator(true);
	}
	
	/// <summary>
	/// Hides the loading indicator first, so the buttons come back whatever the status is.
	/// </summary>
	private void TimeGateCreateCallback(ZenvaTor.CreateTimeGateResponse.Status status)
	{
		EnableLoadingIndicator(false);
		
		// A failure while a tutorial popup is open shows a tutorial-specific message, marks the
		// current tutorial complete, clears the tutorials, closes the time-gate menu popup and
		// skips the status messages below.
		if (status != ZenvaTor.CreateTimeGateResponse.Status.TIMEGATE_CREATE_SUCCESSFUL &&
		    EverClickerTutorialManager.Instance.TutorialPopupActive())
		{
			// It will be possible for the user ot get into a bad state due to the popup being hijacked by the time gate error creation.
			// In that case the tutorial cannot be completed by clicking on the time gate button.
			GenericPopupControl.DisplayWindow(string.Empty, TimeGateManager.Instance.CreateFailedDuringTutorial.Text, GenericPopupControl.ButtonType.OK);
			
			// Immediately mark the tutorial as complete so it will be progressed later.
			EverClickerTutorialManager tlManager = EverClickerTutorialManager.Instance;
			tlManager.MarkTutorialComplete(tlManager.CurrentTutorial);
			tlManager.Cleanup();
			tlManager.ClearActiveTutorials();
			
			TimeGateMenuPopup.Destroy();
			return;
		}
		
		// Make a switch statement for localization purposes.
		switch (status)
		{
		case ZenvaTor.CreateTimeGateResponse.Status.TIMEGATE_CREATE_SUCCESSFUL:
			break;
		case ZenvaTor.CreateTimeGateResponse.Status.TIMEGATE_FOR_USER_ALREADY_ACTIVE:
			GenericPopupControl.DisplayWindow(string.Empty, TimeGateManager.Instance.CreateFailedHasOwnedText.Text, GenericPopupControl.ButtonType.OK);
			break;
		case ZenvaTor.CreateTimeGateResponse.Status.TIMEGATE_COULD_NOT_ADD_OWNER:
			GenericPopupControl.DisplayWindow(string.Empty, TimeGateManager.Instance.CreateFailedCouldNotAddOwner.Text, GenericPopupControl.ButtonType.OK);
			break;
		case ZenvaTor.CreateTimeGateResponse.Status.TIMEGATE_COULD_NOT_SAVE_ID_NULL:
			GenericPopupControl.DisplayWindow(string.Empty, TimeGateManager.Instance.CreateFailedCouldNotSaveIdNull.Text, GenericPopupControl.ButtonType.OK);
			break;
		case ZenvaTor.CreateTimeGateResponse.Status.TIMEGATE_COULD_NOT_SAVE_RESPONSE_NULL:
			GenericPopupControl.DisplayWindow(string.Empty, TimeGateManager.Instance.CreateFailedCouldNotSaveResponseNull.Text, GenericPopupControl.ButtonType.OK);
			break;
		case ZenvaTor.CreateTimeGateResponse.Status.TIMEGATE_COULD_NOT_SAVE_STATUS_INVALID:
			GenericPopupControl.DisplayWindow(string.Empty, TimeGateManager.Instance.CreateFailedCouldNotSaveStatusInvalid.Text, GenericPopupControl.ButtonType.OK);
			break;
		case ZenvaTor.CreateTimeGateResponse.Status.TIMEGATE_NO_RESPONSE_DATA_RECEIVED:
			GenericPopupControl.DisplayWindow(string.Empty, TimeGateManager.Instance.CreateFailedNoResponseData.Text, GenericPopupControl.ButtonType.OK);
			break;
		case ZenvaTor.CreateTimeGateResponse.Status.TIMEGATE_RESPONSE_DATA_EMPTY:
			GenericPopupControl.DisplayWindow(string.Empty, TimeGateManager.Instance.CreateFailedResponseDataEmpty.Text, GenericPopupControl.ButtonType.OK);
			break;
		default:
			GenericPopupControl.DisplayWindow(string.Empty, TimeGateManager.Instance.CreateFailedDefaultText.Text, GenericPopupControl.ButtonType.OK);
			break;
		}
	}
	
	/// <summary>
	/// The time gate argument is not used; only the alert icon is refreshed, and the button and
	/// glow keep the state set in Initialize.
	/// </summary>
	private void HandleTimeGateUpdated(TimeGateInstance timeGate)
	{
		UpdateIconAlert();
	}
	
	/// <summary>
	/// For example, true shows the loading indicator and hides the buttons, and false does the
	/// reverse; either anchor may be unassigned.
	/// </summary>
	private void EnableLoadingIndicator(bool val)
	{
		if (m_loadingIndicatorAnchor != null)
		{
			m_loadingIndicatorAnchor.SetActive(val);
		}
		
		if (m_buttonsAnchor != null)
		{
			m_buttonsAnchor.SetActive(!val);
		}
	}
}
