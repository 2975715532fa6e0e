/*
 * Runs a free-gems popup that offers gems through an offer wall or a rewarded video, and keeps at
 * most one popup in the static Instance. OpenFreeGemsPopup destroys any open copy, builds the
 * prefab, parents it under the UI canvas, calls Init and then stores it in Instance. Init
 * subscribes to the marketing manager's ad-request result, fills in the labels and starts the
 * cooldown countdown. The button handlers disable the buttons while a request is pending, and
 * OnAdRequestResponse re-enables them, shows an error popup, or grants gems and starts a saved
 * cooldown. Destroy unsubscribes, clears Instance and removes the object.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class FreeGemsControl : MonoBehaviour
{
	// Pointers ----------------------
	#region Subsystem
		public const string SUBSYSTEM = "FreeGemsControl";
		/// <summary>
		/// Assigned only by OpenFreeGemsPopup and cleared by Destroy, so ClosePopUp and a later
		/// open both reach the current popup through it.
		/// </summary>
		public static FreeGemsControl Instance{get;private set;}
	#endregion Subsystem
	#region Editor
		/// <summary>
		/// Template id passed to AssetFactory to build the popup prefab, and written into the error
		/// log if that fails.
		/// </summary>
		public const int FREE_GEMS_TID = 810069317;
	#endregion Editor
	#region Developer
		#region LifeSpan
			// ------------------------------------------------------------
			public static FreeGemsControl OpenFreeGemsPopup()
			{
				//If theres an instance then destroy it. 
				if(null != Instance)
				{
					// Destroy also unsubscribes the old popup, so only the new one receives ad
					// results.
					Instance.Destroy();
				}

				FreeGemsControl returnControl = AssetFactory.Instance().InstantiateComponent<FreeGemsControl>(FREE_GEMS_TID);
				if(null == returnControl)
				{
					Platform.Logging.Logger.LogError(SUBSYSTEM,"OpenFreeGemsPopup - Unable to create object using AssetPath - "+FREE_GEMS_TID);
					// Instance stays null here, because any earlier popup was already destroyed
					// above.
					return null;
				}

				RectTransform popupRect = returnControl.GetComponent<RectTransform>();
				Transform parentTransform;
				if(null != Game.instance && null != Game.instance.uiManager)
				{
					parentTransform = Game.instance.uiManager.Canvas.transform;
				}
				else
				{
					// Used when the game or its UI manager does not exist yet, taking the first
					// Canvas found in the scene.
					parentTransform = (GameObject.FindObjectOfType(typeof(Canvas)) as Canvas).transform;
				}

				EverUIUtils.SetParent(popupRect,parentTransform);

				returnControl.Init();

				// Instance is set only after Init has subscribed and started the countdown.
				Instance = returnControl;

				return returnControl;
			}

			// ------------------------------------------------------------
			public static void ClosePopUp()
			{
				// Unity's bool conversion also treats a destroyed but still referenced popup as
				// false.
				if( Instance ) Instance.Destroy();
			}
		#endregion LifeSpan
		#region UI
			[SerializeField] private Text m_freeGemsUI;
			[SerializeField] private Text m_offerWallUI;
			[SerializeField] private Text m_watchVideoUI;
			[Tooltip("Text field to show when the cooldown timer is active.")]
			[SerializeField] private LocalizedText m_cooldownTimerUI;
			[Tooltip("UI to enable when the cooldown timer is active.")]
			[SerializeField] private RectTransform m_cooldownUI;
			[SerializeField] private LocalizationText m_freeGemsText;
			[SerializeField] private LocalizationText m_offWallText;
			[SerializeField] private LocalizationText m_watchVideoText;
			[SerializeField] private Button m_offerButton;
			[SerializeField] private Button m_videoButton;

			/// <summary>
			/// Set by OnDestroy when it tells the game the modal closed, and read by Start before
			/// it posts MODAL_POPUP.
			/// </summary>
			private bool m_sentEvent;
		#endregion UI
		#region Pointers
			// ------------------------------------------------------------
			protected void Init()
			{
				if(Platform.Utility.MonoSingleton<MarketingManager>.HasInstance)
				{
					// Destroy removes this handler under the same HasInstance check.
					Platform.Utility.MonoSingleton<MarketingManager>.Instance.OnAdRequestComplete += OnAdRequestResponse;
				}

				if(null != m_freeGemsUI)
				{
					m_freeGemsUI.text = m_freeGemsText.Text;
				}				
				if(null != m_offerWallUI)
				{
					m_offerWallUI.text = m_offWallText.Text;
				}
				
				if(null != m_watchVideoUI)
				{
					m_watchVideoUI.text = m_watchVideoText.Text;
				}
				
				// Shows a cooldown saved by an earlier opening as soon as the popup appears.
				StartCoroutine(FreeGemsCooldown());
			}

			// ------------------------------------------------------------
			protected void OnAdRequestResponse(MarketingManager.AdRequestType a_request, MarketingManager.AdRequestResponse a_response)
			{
				// Both buttons come back on every result because the two button handlers turned
				// them off; a cooldown started below turns video off again.
				m_offerButton.interactable = true;
				m_videoButton.interactable = true;

				// A failed offer wall response is reported as a connection error, whatever the
				// failure; a successful one shows no error.
				if((MarketingManager.AdRequestType.OfferWall == a_request && MarketingManager.AdRequestResponse.Success != a_response)
					|| MarketingManager.AdRequestResponse.Error_Reachability == a_response
					|| MarketingManager.AdRequestResponse.Error_Server == a_response)
				{
					// Example: a failed offer wall of any kind, or a video with Error_Server,
					// shows the connection error, while a video that fails with any other code
					// gets the content error.
					TriggerConnectionErrorPopUp();
				}
				else if(MarketingManager.AdRequestResponse.Success != a_response)
				{
					TriggerContentErrorPopup();											
				}
				else if (a_request == MarketingManager.AdRequestType.ClientRewardedVideoAd)
				{
					// Only a successful client rewarded video grants gems, using the configured
					// amount and logging a Reward ledger entry.
					Platform.Utility.MonoSingleton<GameClient>.Instance.AddGems(
						Platform.Utility.MonoSingleton<GameClient>.Instance.ClientConstants.FreeGemsRewardAmount,
						GameClient.CreatePurchaseInfo(Accounting.Ledger.Reason.Reward));

					// Example: with a cooldown of 3600 the expiry is one hour after the current
					// UTC time, stored as ticks.
					DateTime expireTime = DateTime.UtcNow.AddSeconds(
						Platform.Utility.MonoSingleton<GameClient>.Instance.ClientConstants.FreeGemsCooldownSeconds);

					GlobalStats.FreeGemsCooldownExpiration.Set(expireTime.Ticks);
					// Saved right away so the cooldown still holds if the popup is reopened or the
					// game restarts.
					GlobalStats.Container.WriteToPersistence();
					// The new coroutine reads the expiry that was just stored.
					StartCoroutine(FreeGemsCooldown());
				}
			}

			// ------------------------------------------------------------
			private void TriggerConnectionErrorPopUp()
			{
				GenericPopupControl.DisplayWindow(null, Platform.Utility.MonoSingleton<MarketingManager>.Instance.TapJoyConnectionFailed.Text, GenericPopupControl.ButtonType.OK);
			}

			// ------------------------------------------------------------
			private void TriggerContentErrorPopup()
			{
				GenericPopupControl.DisplayWindow(null, Platform.Utility.MonoSingleton<MarketingManager>.Instance.TapJoyContentFailed.Text, GenericPopupControl.ButtonType.OK);
			}
		
			// ------------------------------------------------------------
			private void OnBackButton (EventParticipant a_participant, ClickerEvents a_event)
			{
				if(null != a_participant.GetDataByType<BackButtonEventData>())
				{
					// Marks the back-button request as handled before the popup closes.
					a_participant.GetDataByType<BackButtonEventData>().Complete=true;
				}

				// Calls this class's Destroy, not Object.Destroy, so the unsubscribe and Instance
				// reset also run.
				Destroy();
			}

			// ------------------------------------------------------------
			private void OnDestroy()
			{
				// Unregister with global events, if it has been created
				if(Platform.Utility.MonoSingleton<GameClient>.HasInstance)
				{
					Platform.Utility.MonoSingleton<GameClient>.Instance.ClientEventManager
					.UnregisterEvent(ClickerEvents.EVENT_ON_BACK_BUTTON_CLOSE_POPUP, OnBackButton);
				}

				// Notify game we are closed, so it may resume touches, cleanup, etc...
				if(null != Game.instance && !Game.instance.StateMachine.IsInState(Game.Keys.FEAST_HALL) && !Game.instance.StateMachine.IsInState(Game.Keys.MODAL_POPUP))
				{
					// The game is told only when it is in neither FEAST_HALL nor MODAL_POPUP.
					m_sentEvent = true;
					Game.instance.ModalPopupClosed(false);
				}//if
			}//method

			// ------------------------------------------------------------
			private void Start()
			{
				if(Platform.Utility.MonoSingleton<GameClient>.HasInstance)
				{
					// Register for any global cleanup events
					Platform.Utility.MonoSingleton<GameClient>.Instance.ClientEventManager
					.RegisterForEvent(ClickerEvents.EVENT_ON_BACK_BUTTON_CLOSE_POPUP, OnBackButton);

				}

				//Because notifications are close to immediate alert the event just before
				//the game posts it's open event to complete the game action. 
				if(m_sentEvent)
				{
					if(null != Game.instance && !Game.instance.StateMachine.IsInState(Game.Keys.FEAST_HALL) )
					{
						Game.instance.StateMachine.Post(Game.Events.MODAL_POPUP,null,true);
					}
				}	
			}//method
		#endregion Pointers
		#region LifeSpan
			// ------------------------------------------------------------
			private IEnumerator FreeGemsCooldown()
			{
				// A configured cooldown of zero or less turns off the countdown completely.
				if (Platform.Utility.MonoSingleton<GameClient>.Instance.ClientConstants.FreeGemsCooldownSeconds <= 0)
				{
					yield break;
				}

				// The stat holds the tick count that OnAdRequestResponse wrote.
				DateTime expirationDate = new DateTime(GlobalStats.FreeGemsCooldownExpiration);
				DateTime currentDate = DateTime.UtcNow;

				TimeSpan diff = expirationDate.Subtract(currentDate);
				// The cast truncates, so 90.7 seconds becomes 90, and 0.9 seconds becomes 0, which
				// ends here with no countdown.
				int secondsRemaining = (int) diff.TotalSeconds;

				if (secondsRemaining <= 0)
				{
					yield break;
				}

				if (null != m_videoButton)
				{
					// Only video is blocked during the cooldown, and the offer wall stays usable.
					m_videoButton.interactable = false;
				}

				if (null != m_cooldownUI)
				{
					m_cooldownUI.gameObject.SetActive(true);
				}

				if (null != m_cooldownTimerUI)
				{
					m_cooldownTimerUI.gameObject.SetActive(true);
				}

				while (secondsRemaining > 0)
				{
					if (null != m_cooldownTimerUI)
					{
						// Rebuilds the localized text each second with the TIME argument, showing
						// 90, 89 and so on down to 1.
						m_cooldownTimerUI.m_madLibs.AddArg("TIME", EverUIUtils.FormatTime(secondsRemaining));
						m_cooldownTimerUI.RefreshText();
					}

					// WaitForSeconds follows scaled game time, so the shown count can drift from
					// the real expiry, but the saved expiry is what is read on the next opening.
					yield return new WaitForSeconds(1.0f);
					secondsRemaining--;
				}
				// Undoes the cooldown state set before the loop once the count reaches zero.
				if (null != m_cooldownTimerUI)
				{
					m_cooldownTimerUI.gameObject.SetActive(false);
				}

				if (null != m_cooldownUI)
				{
					m_cooldownUI.gameObject.SetActive(false);
				}

				if (null != m_videoButton)
				{
					m_videoButton.interactable = true;
				}
			}
		#endregion LifeSpan
	#endregion Developer
	#region EditorUse
		public void OnWatchVideoButton()
		{
			m_offerButton.interactable = false;
			m_videoButton.interactable = false;
			// The buttons stay disabled until OnAdRequestResponse runs.
			Platform.Utility.MonoSingleton<MarketingManager>.Instance.DisplayClientRewardedVideoAd("FreeGems");
		}

		public void OnOfferWallButton()
		{
			// The buttons are disabled only if the offer wall reports that it opened, so a refusal
			// leaves them usable.
			if (Platform.Utility.MonoSingleton<MarketingManager>.Instance.DisplayOfferWall())
			{
				m_offerButton.interactable = false;
				m_videoButton.interactable = false;
			}
		}

		public void Destroy()
		{
			if (Platform.Utility.MonoSingleton<MarketingManager>.HasInstance)
			{
				// Unsubscribes before the object is destroyed so the manager's event no longer
				// calls into this popup.
				Platform.Utility.MonoSingleton<MarketingManager>.Instance.OnAdRequestComplete -= OnAdRequestResponse;
			}
			Instance = null;
			GameObject.Destroy(gameObject);
		}

		public void OnCloseButton()
		{
			// The close button uses the same path as ClosePopUp and the back button.
			Destroy();
		}
	#endregion EditorUse
}//clas
