/*
 * Modal dialog that asks the player to confirm using a boost or replacing the active one. Create
 * reuses the one open instance held in a static field, sets its boost and callbacks, and parents
 * it under the UI canvas. Start then enters the modal-popup state, hooks the back button and picks
 * the message. Both buttons and the back button run the matching callback and destroy the dialog;
 * its OnDestroy closes the modal state and clears the static instance.
 */
using UnityEngine;
using UnityEngine.UI;
using Platform.Utility;

public class BoostOverrideConfirmation : MonoBehaviour
{
	private const int BOOST_OVERRIDE_TID = 696212604;

	[SerializeField]
	protected Button m_confirmButton;
	[SerializeField]
	protected Button m_cancelButton;

	[LocalizedTextArgument("BOOST_NAME")]
	[SerializeField]
	protected LocalizationText m_boostUseConfirm;
	[LocalizedTextArgument("ACTIVE_BOOST_NAME")]
	[LocalizedTextArgument("NEW_BOOST_NAME")]
	[SerializeField]
	protected LocalizationText m_boostReplaceConfirm;
	[SerializeField]
	protected Text m_messageDisplayText;

	protected BoostAsset Boost { get; set; }

	protected System.Action m_confirmClickEvent;
	protected System.Action m_cancelClickEvent;
	
	protected static BoostOverrideConfirmation m_instance = null;

	void Start()
	{
		Game.instance.StateMachine.Post(Game.Events.MODAL_POPUP);
		
		if(MonoSingleton<GameClient>.HasInstance)
		{
			MonoSingleton<GameClient>.Instance.ClientEventManager.RegisterForEvent(ClickerEvents.EVENT_ON_BACK_BUTTON_CLOSE_POPUP, OnBackButton);
		}

		// Relies on Create having set Boost, which holds because Start runs after the synchronous
		// Create call returns. Boosts that need confirmation get the use message even when another
		// boost is active.
		if(Boost.RequireConfirm)
		{
			L10N.MadlibBlock madlib = new L10N.MadlibBlock();
			madlib.AddArg("BOOST_NAME", Boost.Name);
			m_messageDisplayText.text = m_boostUseConfirm.GetStringWithFormat(madlib);
		}
		else if(GameScreen.Instance.ActiveBoostInstance != null)
		{
			L10N.MadlibBlock madlib = new L10N.MadlibBlock();
			madlib.AddArg("NEW_BOOST_NAME", Boost.Name);
			madlib.AddArg("ACTIVE_BOOST_NAME", GameScreen.Instance.ActiveBoostInstance.Boost.Name);
			m_messageDisplayText.text = m_boostReplaceConfirm.GetStringWithFormat(madlib);
		}
	}

	void OnDestroy()
	{
		Game.instance.ModalPopupClosed();

		if (MonoSingleton<GameClient>.HasInstance)
		{
			MonoSingleton<GameClient>.Instance.ClientEventManager.UnregisterEvent(ClickerEvents.EVENT_ON_BACK_BUTTON_CLOSE_POPUP, OnBackButton);
		}

		if(m_instance != null)
		{
			m_instance = null;
		}
	}

	public void ConfirmButtonClickedHandler()
	{
		if ( m_confirmClickEvent != null )
		{
			m_confirmClickEvent();
		}

		Destroy(gameObject);
	}

	public void CancelButtonClickedHandler()
	{
		if ( m_cancelClickEvent != null )
		{
			m_cancelClickEvent();
		}

		Destroy(gameObject);
	}

	private void OnBackButton(EventParticipant a_participant, ClickerEvents a_event)
	{
		// Marks the back-button event complete when it carries that data, then treats the press as
		// a cancel.
		if ( a_participant.GetDataByType<BackButtonEventData>() != null )
		{
			a_participant.GetDataByType<BackButtonEventData>().Complete = true;
		}

		CancelButtonClickedHandler();
	}

	public static void Create(BoostAsset a_boost, System.Action a_okCallbackEvent, System.Action a_cancelCallbackEvent)
	{
		// Reuses an open dialog instead of stacking another; callbacks given to a reused dialog
		// replace the ones it held before.
		if(m_instance == null)
		{
			m_instance = AssetFactory.Instance().InstantiateComponent<BoostOverrideConfirmation>(BOOST_OVERRIDE_TID);
		}

		m_instance.Boost = a_boost;

		m_instance.transform.SetParent(Game.instance.uiManager.Canvas.transform, false);

		// A null callback leaves the previously stored one in place rather than clearing it.
		if ( a_okCallbackEvent != null )
		{
			m_instance.m_confirmClickEvent = a_okCallbackEvent;
		}

		if ( a_cancelCallbackEvent != null )
		{
			m_instance.m_cancelClickEvent = a_cancelCallbackEvent;
		}
	}
}
