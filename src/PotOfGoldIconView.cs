/*
 * Shows the premium pot-of-gold button and drives its animated icon from two global stats. The pot
 * level picks which icon and button image are shown, and the uncollected gold amount picks an
 * Empty, HasGold or LotsOfGold trigger on that icon. Start subscribes to both stat change events
 * and to the new-game-rewards client event, and OnDestroy removes them, so the handlers run only
 * while the view exists. m_activeAnimator is the shared state: level changes swap it, while gold
 * changes and clicks only fire triggers on it, each after clearing the others.
 */
using Platform.Utility;
using UnityEngine;
using UnityEngine.UI;

public class PotOfGoldIconView : MonoBehaviour
{
	private const string EXIT = "Exit";
	private const string HAS_GOLD = "HasGold";
	private const string LOTS_OF_GOLD = "LotsOfGold";
	private const string EMPTY = "Empty";

	[SerializeField] protected Button m_button;

	[SerializeField] protected TooltipControl m_toolTipControl;

	[SerializeField] private Animator[] m_animatingIcons;

	[SerializeField] private Image[] m_bankIcons;

	private Animator m_activeAnimator;

	private void Start()
	{
		GlobalStats.PremiumPotOfGoldLevel.Stat.OnStatValueChangedEvent += PotOfGoldLevelStatValueChangedHandler;
		GlobalStats.PotOfGoldUncollected.Stat.OnStatValueChangedEvent += PotOfGoldUncollectedStatValueChangedHandler;
		MonoSingleton<GameClient>.Instance.ClientEventManager.RegisterForEvent(ClickerEvents.EVENT_ON_SHOW_NEW_GAME_REWARDS, OnShowNewGameRewards);
		// Applies the current level once, since the stat handlers fire only on later changes.
		UpdateLevelDisplay(GlobalStats.PremiumPotOfGoldLevel.Value);
	}

	private void OnDestroy()
	{
		GlobalStats.PremiumPotOfGoldLevel.Stat.OnStatValueChangedEvent -= PotOfGoldLevelStatValueChangedHandler;
		GlobalStats.PotOfGoldUncollected.Stat.OnStatValueChangedEvent -= PotOfGoldUncollectedStatValueChangedHandler;
		// The GameClient and its event manager are checked first, so teardown skips unregistering
		// when either no longer exists.
		if (MonoSingleton<GameClient>.HasInstance && MonoSingleton<GameClient>.Instance.ClientEventManager != null)
		{
			MonoSingleton<GameClient>.Instance.ClientEventManager.UnregisterEvent(ClickerEvents.EVENT_ON_SHOW_NEW_GAME_REWARDS, OnShowNewGameRewards);
		}
	}

	private void PotOfGoldLevelStatValueChangedHandler(long a_previousValue, long a_newValue)
	{
		UpdateLevelDisplay(a_newValue);
	}

	private void PotOfGoldUncollectedStatValueChangedHandler(BigInteger a_previousValue, BigInteger a_newValue)
	{
		UpdateGoldDisplay(a_newValue);
	}

	/// <summary>
	/// A null level entry means no pot at this level: the button is hidden, the current icon plays
	/// Exit and no animator stays active. Otherwise levels index m_animatingIcons and m_bankIcons
	/// from 1, so level 3 uses index 2.
	/// </summary>
	private void UpdateLevelDisplay(long a_level)
	{
		PremiumUpgradesSettings.PotOfGoldLevel potOfGoldLevel = Singleton<PremiumUpgrades>.Instance().GetPotOfGoldLevel(a_level);
		if (potOfGoldLevel == null)
		{
			UIUtils.SetActive(m_button, false);
			if (m_activeAnimator != null)
			{
				ResetTriggers();
				m_activeAnimator.SetTrigger(EXIT);
			}
			m_activeAnimator = null;
		}
		else
		{
			UIUtils.SetActive(m_button, true);
			UIUtils.SetActive(base.gameObject, true);
			// Icons are swapped only when the level maps to a different animator. The old one
			// plays Exit and is deactivated before the new one is enabled and the button image is
			// replaced.
			if (m_animatingIcons[a_level - 1] != m_activeAnimator)
			{
				if (m_activeAnimator != null)
				{
					ResetTriggers();
					m_activeAnimator.SetTrigger(EXIT);
					UIUtils.SetActive(m_activeAnimator, false);
				}
				m_activeAnimator = m_animatingIcons[a_level - 1];
				UIUtils.SetActive(m_activeAnimator, true);
				ResetTriggers();
				m_button.image = m_bankIcons[a_level - 1];
			}
			if (m_toolTipControl != null)
			{
				// BonusPercent is treated as a fraction, so 0.25 becomes the tooltip AMOUNT of 25.
				double bonusPercent = potOfGoldLevel.BonusPercent * 100.0;
				m_toolTipControl.ToolTipInfo.Madlibs.AddArg("AMOUNT", bonusPercent.ToString());
			}
			// Refreshes the gold trigger so a newly activated icon reflects the current amount at
			// once.
			UpdateGoldDisplay(GlobalStats.PotOfGoldUncollected.Value);
		}
	}

	/// <summary>
	/// Clears every trigger this view uses, so a queued but unconsumed trigger cannot fire after a
	/// newer one is set.
	/// </summary>
	private void ResetTriggers()
	{
		m_activeAnimator.ResetTrigger(EXIT);
		m_activeAnimator.ResetTrigger(EMPTY);
		m_activeAnimator.ResetTrigger(HAS_GOLD);
		m_activeAnimator.ResetTrigger(LOTS_OF_GOLD);
	}

	private void UpdateGoldDisplay(BigInteger a_uncollectedGold)
	{
		if (m_activeAnimator != null)
		{
			bool isEmpty = a_uncollectedGold.IsZero();
			// Zero gold is checked before the threshold. Any other amount at or above
			// PotOfGoldVisualHasLotsOfGold shows LotsOfGold, and anything smaller shows HasGold.
			bool hasLotsOfGold = !isEmpty && a_uncollectedGold >= GlobalStats.PotOfGoldVisualHasLotsOfGold;
			ResetTriggers();
			if (isEmpty)
			{
				m_activeAnimator.SetTrigger(EMPTY);
			}
			else if (hasLotsOfGold)
			{
				m_activeAnimator.SetTrigger(LOTS_OF_GOLD);
			}
			else
			{
				m_activeAnimator.SetTrigger(HAS_GOLD);
			}
		}
	}

	public void ButtonClicked()
	{
		AttemptEmptyPot();
	}

	/// <summary>
	/// Ending the time gate goes through UpdateLevelDisplay, which reactivates this object only
	/// when the current level has an entry.
	/// </summary>
	public void HandleTimeGate(bool a_timeGateActive)
	{
		if (a_timeGateActive)
		{
			UIUtils.SetActive(base.gameObject, false);
		}
		else
		{
			UpdateLevelDisplay(GlobalStats.PremiumPotOfGoldLevel.Value);
		}
	}

	private void OnShowNewGameRewards(EventParticipant a_participant, ClickerEvents a_event)
	{
		UIUtils.SetActive(base.gameObject, false);
	}

	private void AttemptEmptyPot()
	{
		if (!Singleton<PotOfGoldManager>.Instance().CollectionInProgress)
		{
			Singleton<PotOfGoldManager>.Instance().EmptyPot();
			// Empty is triggered right away only if EmptyPot actually started a collection; a
			// click while one is already running does nothing.
			if (Singleton<PotOfGoldManager>.Instance().CollectionInProgress && m_activeAnimator != null)
			{
				ResetTriggers();
				m_activeAnimator.SetTrigger(EMPTY);
			}
		}
	}
}
