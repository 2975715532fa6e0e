/*
 * Drives one boost row in the boost inventory. Init binds a BoostAsset, fills in the name, count,
 * icon, description and duration, and subscribes to locale changes and to the boost's own display
 * events so the text refreshes. Pressing the button either activates the boost at once or goes
 * through the confirmation dialog. After a successful activation, a coroutine disables the button,
 * highlights the background and counts down the remaining time until the boost's expiry event
 * restores the default look. Sorter orders the rows for the inventory view.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using Platform.Utility;

public class BoostDisplay : MonoBehaviour
{
	[TemplateIDFieldAttribute(typeof(GameObject), "Confirm Dialog Prefab", "Dialog used to ensure the user confirms the use of the boost")]
	[SerializeField]
	protected int m_confirmDialogPrefabID;
	[SerializeField]
	protected UnityEngine.UI.Image m_icon;
	[SerializeField]
	protected UnityEngine.UI.Image m_background;
	[SerializeField]
	protected Text m_name;
	[SerializeField]
	protected Text m_description;
	[SerializeField]
	protected Text m_count;
	[SerializeField]
	protected UnityEngine.UI.Button m_button;
	[SerializeField]
	protected Text m_buttonText;
	[SerializeField]
	protected UnityEngine.Color m_buttonHighlight;
	[SerializeField]
	protected LocalizationText m_useText;
	[SerializeField]
	protected Text m_durationText;

	private BoostAsset m_boost;
	private UnityEngine.Color m_default;
	/// <summary>
	/// Handle of the running countdown, kept so the expiry handler can stop it.
	/// </summary>
	private Coroutine m_updateCoroutine;

	/// <summary>
	/// Nulls sort first, then boosts with no level weights (by name), then the rest by the first
	/// entry's level from highest to lowest, with ties broken by name ignoring case. Example:
	/// levels 3 and 5 put 5 before 3, because lhsLevel 3 &lt; rhsLevel 5 returns 1.
	/// </summary>
	public class Sorter : IComparer<BoostDisplay>
	{
		public int Compare(BoostDisplay a_lhs, BoostDisplay a_rhs)
		{
			if(a_lhs == null && a_rhs == null)
			{
				return 0;
			}

			if(a_lhs == null)
			{
				return -1;
			}

			if(a_rhs == null)
			{
				return 1;
			}

			// Should sort by boost level, then alphabetically
			if(a_lhs.m_boost.LevelWeights.IsNullOrEmpty())
			{
				if(a_rhs.m_boost.LevelWeights.IsNullOrEmpty())
				{
					return string.Compare(a_lhs.m_boost.Name, a_rhs.m_boost.Name, System.StringComparison.OrdinalIgnoreCase);
				}

				return -1;
			}

			if(a_rhs.m_boost.LevelWeights.IsNullOrEmpty())
			{
				return 1;
			}

			// By the time we get here, we know they're both non-null and non-empty
			int lhsLevel = a_lhs.m_boost.LevelWeights[0].Level;
			int rhsLevel = a_rhs.m_boost.LevelWeights[0].Level;

			if(lhsLevel == rhsLevel)
			{
				return string.Compare(a_lhs.m_boost.Name, a_rhs.m_boost.Name, System.StringComparison.OrdinalIgnoreCase);
			}

			if(lhsLevel < rhsLevel)
			{
				return 1;
			}
			
			return -1;
		}
	}

	public BoostAsset Boost
	{
		get
		{
			return m_boost;
		}
	}

	public void Init(BoostAsset a_boostAsset)
	{
		m_boost = a_boostAsset;

		// Make sure we update on locale change
		if(KILocale.HasInstance)
		{
			KILocale.Instance().OnLocaleChanged += OnLocaleChanged;
		}

		m_count.text = InventoryManager.GetQuantity(a_boostAsset.TID).ToString();

		SpriteDisplayData spriteData = MonoSingleton<AssetCacher>.Instance.CacheAsset<SpriteDisplayData>(a_boostAsset.IconTID);
			
		if (spriteData != null)
		{
			m_icon.sprite = spriteData.UISprite;
		}

		// Captures the background colour before any highlight so that BoostExpiredHandler can
		// restore it.
		m_default = m_background.color;

		foreach(ClickerEvents clickerEvent in m_boost.UpdateDisplayEvents)
		{
			MonoSingleton<GameClient>.Instance.ClientEventManager.RegisterForEvent(clickerEvent, AbilityUpdateHandler);
		}	

		UpdateDisplay();
	}

	public void RefreshQuantity()
	{
		m_count.text = InventoryManager.GetQuantity(m_boost.TID).ToString();
	}

	void OnEnable()
	{
		UpdateDisplay();

		// Unity stops a component's coroutines when its object is disabled, so the countdown is
		// restarted here if this row's boost is still the active one.
		if(GameScreen.Instance.ActiveBoostInstance != null && GameScreen.Instance.ActiveBoostInstance.Boost == m_boost)
		{
			m_updateCoroutine = StartCoroutine(BoostTimerUpdateCR());
		}
	}

	protected void OnLocaleChanged(CultureInfo a_cultureInfo, string a_isoCode)
	{
		UpdateDisplay();
	}

	void OnDestroy()
	{
		if(KILocale.HasInstance)
		{
			KILocale.Instance().OnLocaleChanged -= OnLocaleChanged;
		}

		// Skips unregistering when the client or its event manager is gone, or when the boost
		// lists no display events.
		if(!MonoSingleton<GameClient>.HasInstance || !MonoSingleton<GameClient>.Instance.ClientEventManager || m_boost.UpdateDisplayEvents.Count < 1)
		{
			return;
		}

		foreach(ClickerEvents clickerEvent in m_boost.UpdateDisplayEvents)
		{
			MonoSingleton<GameClient>.Instance.ClientEventManager.UnregisterEvent(clickerEvent, AbilityUpdateHandler);
		}
	}

	public void BoostButtonClick()
	{
		// Asks first when the boost demands it or when another boost is already running and would
		// be replaced; no cancel callback is passed, so cancelling does nothing here.
		if(m_boost.RequireConfirm || GameScreen.Instance.ActiveBoostInstance != null)
		{
			BoostOverrideConfirmation.Create(m_boost, ConfirmActivateBoost, null);
		}
		else
		{
			ConfirmActivateBoost();
		}
	}

	void ConfirmActivateBoost()
	{
		if(GameScreen.Instance.ActivateBoost(m_boost))
		{
			BoostInstance currentInstance = GameScreen.Instance.ActiveBoostInstance;
			
			// ActiveBoostInstance is read only after ActivateBoost returns true, so the expiry
			// handler is attached to the instance just started.
			currentInstance.OnBoostExpiredEvent += BoostExpiredHandler;
			
			m_updateCoroutine = StartCoroutine(BoostTimerUpdateCR());
		}
	}

	IEnumerator BoostTimerUpdateCR()
	{
		m_button.interactable = false;
		m_background.color = m_buttonHighlight;

		while(true)
		{
			// Ends when no boost is active; the button and background are reset only by
			// BoostExpiredHandler.
			if(GameScreen.Instance.ActiveBoostInstance == null)
			{
				break;
			}

			float timeRemaining = GameScreen.Instance.ActiveBoostInstance.BoostTimer;

			if(m_buttonText != null)
			{
				m_buttonText.text = EverUIUtils.FormatTime(timeRemaining);
			}

			// Polls every half second, then every tenth of a second in the last two seconds.
			// Example: with 5 s left it waits 0.5 s; with 1.5 s left it waits 0.1 s.
			if(timeRemaining > 2f)
			{
				yield return new WaitForSeconds(0.5f);
			}
			else
			{
				yield return new WaitForSeconds(0.1f);
			}
		}
	}

	protected void BoostExpiredHandler()
	{
		if(m_updateCoroutine != null)
		{
			StopCoroutine(m_updateCoroutine);
		}

		m_background.color = m_default;

		if(m_buttonText != null)
		{
			m_buttonText.text = m_useText.Text;
		}

		m_button.interactable = true;
	}

	void AbilityUpdateHandler(EventParticipant a_participant, ClickerEvents a_event)
	{
		UpdateDisplay();	
	}

	void UpdateDisplay()
	{
		if(m_boost == null)
		{
			return;
		}

		m_name.text = m_boost.Name;

		RefreshQuantity();

		// A boost with madlib arguments formats its localized description with them; otherwise the
		// plain Description is used.
		L10N.MadlibBlock madlib = m_boost.GetMadlibs();

		if (madlib == null)
		{
			m_description.text = m_boost.Description;
		}
		else
		{
			m_description.text = m_boost.LocalizationDescription.GetStringWithFormat(madlib);
		}

		m_buttonText.text = m_useText.Text;
		m_durationText.text = EverUIUtils.FormatTime(m_boost.GetTotalBoostTime());
	}
}
