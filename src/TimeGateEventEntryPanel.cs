/*
 * Shows one time gate as a pooled list row: the owner's avatar and name, a kill counter, an event
 * countdown, and an action button. The button label says whether the local player can spawn, can
 * join, or must wait for their next session. Init binds the instance and calls UpdateStatus, which
 * redraws every element from the instance's state. UpdateStatus then schedules itself again one
 * second later, so the row keeps refreshing until OnDisable cancels that timer. ShowEvent opens
 * the time gate menu, fetching server data first when needed, and OnGetTimeGateServerData either
 * opens the menu or shows an error popup.
 */
using System;
using Platform.Utility;
using UnityEngine;
using UnityEngine.UI;

public class TimeGateEventEntryPanel : PlayerAvatarItem
{
	private const string SUBSYSTEM = "TimeGateEventEntryPanel";

	[SerializeField]
	private GameObject m_enemyCountParent;

	[SerializeField]
	private Text m_enemyCount;

	[SerializeField]
	private LocalizedText m_ButtonTimer;

	[SerializeField]
	private LocalizedText m_EventTimer;

	[SerializeField]
	private Button m_TimerRemainingBtn;

	[SerializeField]
	private GameObject m_TimerRemainingBtnActive;

	[SerializeField]
	private GameObject m_TimerRemainingBtnInactive;

	[SerializeField]
	private Button m_CompletedBtn;

	[SerializeField]
	private GameObject m_alertIcon;

	[SerializeField]
	private LocalizationText m_timeGateReadyText;

	[SerializeField]
	private LocalizationText m_timeGateJoinText;

	[SerializeField]
	private GameObject m_loadingParent;

	[SerializeField]
	private GameObject m_buttonsAnchor;

	[SerializeField]
	private GameObject m_waitingForResponseIndicator;

	[SerializeField]
	private GameObject m_quickRemoveButton;

	[SerializeField]
	private GameObject m_fullRoot;

	/// <summary>
	/// Bound only by Init; most methods return early while it is null.
	/// </summary>
	private TimeGateInstance m_timeGate;

	/// <summary>
	/// Name of the pending one-second refresh timer, kept so it can be cancelled before re-arming
	/// and on disable, leaving at most one refresh loop per row.
	/// </summary>
	private string m_runnableName;

	protected override LocalizationText PlayerNameText
	{
		get
		{
			return this.m_timeGate.TitleText;
		}
	}

	protected override string PlayerNameMadLib
	{
		get
		{
			return "OWNER";
		}
	}

	public TimeGateInstance TimeGate
	{
		get
		{
			return this.m_timeGate;
		}
	}

	public static TimeGateEventEntryPanel Create(Transform parent, GameObject a_prefab)
	{
		// Rows come from the pool manager rather than being instantiated, so the caller must call
		// Init to bind a time gate.
		return MonoSingleton<GameClient>.Instance.PoolManager.RequestObject(a_prefab, parent, null, true).GetComponent<TimeGateEventEntryPanel>();
	}

	private void Start()
	{
		this.EnableWaitingForResponseIndicator(false);
	}

	protected override void OnDisable()
	{
		base.OnDisable();
		// Stops the self-rescheduling UpdateStatus loop while the row is inactive; nothing in this
		// class restarts it except another Init or UpdateStatus call.
		if (!string.IsNullOrEmpty(this.m_runnableName))
		{
			Runnable.Cancel(this.m_runnableName);
		}
	}

	public void ShowEvent()
	{
		if (this.m_timeGate == null)
		{
			return;
		}
		// Finished or rewarded gates open the menu straight away with the data already held,
		// without a server round trip.
		if (this.m_timeGate.IsFinished || this.m_timeGate.IsReward)
		{
			this.OpenTimeGateWindow();
		}
		else if (!this.m_timeGate.GetTimeGateServerData(new Action<ZenvaTor.GetTimeGateResponse.Status>(this.OnGetTimeGateServerData)))
		{
			// A false return means the request was not sent, so no callback will arrive and the
			// waiting indicator is not shown.
			GenericPopupControl.DisplayWindow(string.Empty, MonoSingleton<TimeGateManager>.Instance.GetTimeGateSendFailed.Text, GenericPopupControl.ButtonType.OK);
		}
		else
		{
			// The buttons stay hidden behind the indicator until OnGetTimeGateServerData turns it
			// off.
			this.EnableWaitingForResponseIndicator(true);
		}
	}

	public void QuickRemove()
	{
		if (this.m_timeGate != null)
		{
			this.m_timeGate.DenyTimeGateInvite();
		}
	}

	private void OnGetTimeGateServerData(ZenvaTor.GetTimeGateResponse.Status a_status)
	{
		// Turned off first so the buttons come back whatever status arrives.
		this.EnableWaitingForResponseIndicator(false);
		LocalizationText errorText = null;
		switch (a_status)
		{
		case ZenvaTor.GetTimeGateResponse.Status.OP_SUCCESS:
			// A success status that still leaves no instance data falls back to the default
			// failure text instead of opening an empty menu.
			if (this.m_timeGate.HasInstanceData)
			{
				this.OpenTimeGateWindow();
				return;
			}
			errorText = MonoSingleton<TimeGateManager>.Instance.GetFailedDefaultText;
			break;
		case ZenvaTor.GetTimeGateResponse.Status.TIMEGATE_DOES_NOT_EXIST:
			errorText = MonoSingleton<TimeGateManager>.Instance.GetFailedInvalidText;
			break;
		case ZenvaTor.GetTimeGateResponse.Status.LOAD_FAILED:
			errorText = MonoSingleton<TimeGateManager>.Instance.GetTimeGateLoadFailed;
			break;
		case ZenvaTor.GetTimeGateResponse.Status.NO_DATA_TO_LOAD:
			errorText = MonoSingleton<TimeGateManager>.Instance.GetTimeGateNoDataToLoad;
			break;
		case ZenvaTor.GetTimeGateResponse.Status.COULD_NOT_COMPLETING_TIMEGATE:
			errorText = MonoSingleton<TimeGateManager>.Instance.GetTimeGateCouldNotCompleteTimegate;
			break;
		case ZenvaTor.GetTimeGateResponse.Status.SAVE_ERROR_ID_NULL:
			errorText = MonoSingleton<TimeGateManager>.Instance.GetTimeGateSaveErrorIdNull;
			break;
		case ZenvaTor.GetTimeGateResponse.Status.SAVE_ERROR_RESPONSE_NULL:
			errorText = MonoSingleton<TimeGateManager>.Instance.GetTimeGateSaveErrorResponseNull;
			break;
		case ZenvaTor.GetTimeGateResponse.Status.SAVE_ERROR_STATUS_INVALID:
			errorText = MonoSingleton<TimeGateManager>.Instance.GetTimeGateSaveErrorStatusInvalid;
			break;
		case ZenvaTor.GetTimeGateResponse.Status.SERVER_SAVE_FAILED:
			errorText = MonoSingleton<TimeGateManager>.Instance.GetTimeGateSaveFailed;
			break;
		case ZenvaTor.GetTimeGateResponse.Status.SERVER_RESPONSE_NULL:
			errorText = MonoSingleton<TimeGateManager>.Instance.GetTimeGateServerResponseNull;
			break;
		case ZenvaTor.GetTimeGateResponse.Status.SERVER_RESPONSE_DATA_NULL:
			errorText = MonoSingleton<TimeGateManager>.Instance.GetTimeGateResponseDataNull;
			break;
		default:
			errorText = MonoSingleton<TimeGateManager>.Instance.GetFailedDefaultText;
			break;
		}
		// If the manager supplies a null text for a status, no popup is shown.
		if (errorText != null)
		{
			GenericPopupControl.DisplayWindow(string.Empty, errorText.Text, GenericPopupControl.ButtonType.OK);
		}
	}

	private void OpenTimeGateWindow()
	{
		// The menu is parented to the UI canvas and initialised only if Create returned one.
		TimeGateMenu timeGateMenu = TimeGateMenu.Create(Game.instance.uiManager.Canvas.transform);
		if (timeGateMenu != null)
		{
			timeGateMenu.Init(this.m_timeGate);
		}
	}

	private void UpdateLocalizedText(LocalizedText a_field, string a_key, string a_text)
	{
		if (a_field == null)
		{
			return;
		}
		// Sets the value under the mad-lib key, then refreshes so the label redraws with the
		// substitution; a null field is ignored, so optional labels can be left unassigned.
		a_field.m_madLibs.AddArg<string>(a_key, a_text);
		a_field.RefreshText();
	}

	public void Init(TimeGateInstance a_timeGate)
	{
		this.m_timeGate = a_timeGate;
		// The avatar is keyed by the owner handle from the reference, so Init needs a non-null
		// time gate.
		base.InitializeAvatarItem(this.m_timeGate.Reference.m_ownerHandleID);
		this.UpdateStatus();
		if (!this.m_timeGate.HasInstanceData)
		{
			// With a null callback the row does not react to the reply itself; a later one-second
			// UpdateStatus tick shows the data once HasInstanceData turns true.
			this.m_timeGate.GetTimeGateServerData(null);
		}
	}

	private void UpdateStatus()
	{
		if (this.m_timeGate == null)
		{
			return;
		}
		this.RefreshCount();
		bool isFullAndNotJoined = false;
		bool hasInstanceData = this.m_timeGate.HasInstanceData;
		// Running means none of finished, reward, waiting to complete or expired; the timer button
		// is shown only for running gates that have data.
		bool isRunning = !this.m_timeGate.IsFinished && !this.m_timeGate.IsReward && !this.m_timeGate.IsWaitingToComplete && !this.m_timeGate.IsExpired;
		if (!hasInstanceData)
		{
			this.SetLoadingAnimation(true);
			this.m_EventTimer.enabled = false;
			this.m_alertIcon.SetActive(false);
			if (this.m_TimerRemainingBtn != null)
			{
				this.m_TimerRemainingBtn.gameObject.SetActive(false);
			}
		}
		else if (isRunning)
		{
			if (this.m_TimerRemainingBtn != null)
			{
				this.m_TimerRemainingBtn.gameObject.SetActive(true);
			}
			this.SetLoadingAnimation(false);
			DateTime serverTime = MonoSingleton<PelletixServerTime>.Instance.GetServerTime();
			if (this.m_EventTimer != null)
			{
				this.m_EventTimer.enabled = true;
				// Countdown to EventExpireTime on the server clock; for example, an expiry 90
				// seconds after the server time passes 90 to FormatTime.
				this.UpdateLocalizedText(this.m_EventTimer, "Timer", EverUIUtils.FormatTime((float)(this.m_timeGate.EventExpireTime - serverTime).TotalSeconds));
			}
			// Label priority: ready to spawn, then join if the local player is not a participant
			// and the gate has room, then the full case, and otherwise the participant's wait
			// until their next session.
			if (this.m_timeGate.CanSpawnTimeGate())
			{
				this.m_alertIcon.SetActive(true);
				this.m_TimerRemainingBtnActive.SetActive(true);
				this.m_TimerRemainingBtnInactive.SetActive(false);
				this.UpdateLocalizedText(this.m_ButtonTimer, "Timer", this.m_timeGateReadyText.Text);
			}
			else if (this.m_timeGate.LocalParticipant == null)
			{
				if (!this.m_timeGate.IsFull)
				{
					this.m_alertIcon.SetActive(true);
					this.m_TimerRemainingBtnActive.SetActive(true);
					this.m_TimerRemainingBtnInactive.SetActive(false);
					this.UpdateLocalizedText(this.m_ButtonTimer, "Timer", this.m_timeGateJoinText.Text);
				}
				else
				{
					this.m_alertIcon.SetActive(false);
					this.m_TimerRemainingBtn.gameObject.SetActive(false);
					this.m_EventTimer.enabled = false;
					// Read after the branches to show the quick remove button and the full marker.
					isFullAndNotJoined = true;
				}
			}
			else
			{
				if (this.m_alertIcon != null)
				{
					this.m_alertIcon.SetActive(false);
				}
				if (this.m_TimerRemainingBtnActive != null)
				{
					this.m_TimerRemainingBtnActive.SetActive(false);
				}
				if (this.m_TimerRemainingBtnInactive != null)
				{
					this.m_TimerRemainingBtnInactive.SetActive(true);
				}
				// Until the server clock has updated at least once, a waiting message replaces the
				// session countdown.
				if (!MonoSingleton<PelletixServerTime>.Instance.TimeUpdatedAtLeastOnce)
				{
					this.UpdateLocalizedText(this.m_ButtonTimer, "Timer", new LocalizationText("TimeGate", "WaitingForServerTimeUpdate").Text);
				}
				else
				{
					this.UpdateLocalizedText(this.m_ButtonTimer, "Timer", EverUIUtils.FormatTime((float)(this.m_timeGate.LocalParticipant.NextSessionTime - serverTime).TotalSeconds));
				}
			}
		}
		else
		{
			this.SetLoadingAnimation(false);
			this.m_EventTimer.enabled = false;
			if (this.m_TimerRemainingBtn != null)
			{
				this.m_TimerRemainingBtn.gameObject.SetActive(false);
			}
		}
		// The completed button appears for loaded gates that are not running: finished, rewarded,
		// waiting to complete or expired.
		UIUtils.SetActive(this.m_CompletedBtn, hasInstanceData && !isRunning);
		if (this.m_quickRemoveButton != null)
		{
			this.m_quickRemoveButton.SetActive(isFullAndNotJoined);
		}
		if (this.m_fullRoot != null)
		{
			this.m_fullRoot.SetActive(isFullAndNotJoined);
		}
		// The previous timer is cancelled before scheduling so each call leaves exactly one
		// pending refresh.
		if (!string.IsNullOrEmpty(this.m_runnableName))
		{
			Runnable.Cancel(this.m_runnableName);
		}
		// Schedules the next refresh one second later and keeps the returned name for
		// cancellation.
		this.m_runnableName = GameUtils.AddTimer(delegate
		{
			this.UpdateStatus();
		}, "TGEEP:UpdateStatus", 1f, false, -1f, true);
	}

	private void SetLoadingAnimation(bool a_loading)
	{
		// Calls SetActive only when the state actually changes, since this runs on every
		// one-second tick.
		if (this.m_loadingParent != null && this.m_loadingParent.activeSelf != a_loading)
		{
			this.m_loadingParent.SetActive(a_loading);
		}
	}

	protected override void RefreshName(bool a_kiWrapLoaded)
	{
		if (this.m_timeGate == null)
		{
			base.RefreshName(a_kiWrapLoaded);
		}
		else if (!this.m_timeGate.HasInstanceData)
		{
			// While gate data is unloaded, a loaded user goes through the base class; otherwise
			// the failed or loading text is shown depending on whether the lookup has finished.
			// Without a GameClient instance, the name is left unchanged.
			if (MonoSingleton<GameClient>.HasInstance)
			{
				if (this.m_kiWrapUser != null)
				{
					base.RefreshName(a_kiWrapLoaded);
				}
				else if (a_kiWrapLoaded)
				{
					this.UpdateNameText(MonoSingleton<GameClient>.Instance.ClientConstants.PlayerInfoLoadFailedText);
				}
				else
				{
					this.UpdateNameText(MonoSingleton<GameClient>.Instance.ClientConstants.PlayerInfoLoadingText);
				}
			}
		}
		else
		{
			base.RefreshName(a_kiWrapLoaded);
		}
	}

	private void RefreshCount()
	{
		if (this.m_enemyCount == null || this.m_enemyCountParent == null)
		{
			return;
		}
		// The counter is hidden without data, and for full gates the local player has not joined.
		if (this.m_timeGate == null || !this.m_timeGate.HasInstanceData || (this.m_timeGate.IsFull && !this.m_timeGate.IsJoined))
		{
			this.m_enemyCountParent.SetActive(false);
		}
		else
		{
			this.m_enemyCountParent.SetActive(true);
			int shownKills = this.m_timeGate.TotalKillsAcquired;
			// Caps the shown kills at the target, so 12 acquired of 10 needed reads "10/10".
			if (shownKills > this.m_timeGate.TotalKillsNeeded)
			{
				shownKills = this.m_timeGate.TotalKillsNeeded;
			}
			this.m_enemyCount.text = shownKills + "/" + this.m_timeGate.TotalKillsNeeded;
		}
	}

	private void EnableWaitingForResponseIndicator(bool a_val)
	{
		// The buttons and the waiting indicator are shown in turn, never together.
		if (this.m_buttonsAnchor != null)
		{
			this.m_buttonsAnchor.SetActive(!a_val);
		}
		if (this.m_waitingForResponseIndicator != null)
		{
			this.m_waitingForResponseIndicator.SetActive(a_val);
		}
	}
}
