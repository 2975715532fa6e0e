/*
 * Shows a BigInteger stat as zero until the lifetime count of awakened heroes is above zero. When
 * the count is zero at start, it listens for a hero awakening, then unregisters, clears the flag
 * and redraws with the real stat value.
 */
using UnityEngine;
using UnityEngine.UI;
using Platform.Utility;

public class NoHeroConditionalBigIntegerStatDisplayView : BigIntegerStatDisplayView
{
	bool m_noHeroes = false;

	protected override void Start()
	{
		// Set before base.Start, so any UpdateStatText call made from it already shows zero.
		m_noHeroes = GlobalStats.LifetimeAwakenedHeros.Value.IntValue() == 0;
		
		base.Start();

		if (m_noHeroes)
		{
			GameClient.Instance.ClientEventManager.RegisterForEvent(ClickerEvents.EVENT_ON_HERO_AWAKENED, OnHeroAwaken);
		}
	}

	protected override void OnDestroy()
	{
		// If OnHeroAwaken has already run, the flag is false and the listener is not removed a
		// second time.
		if (GameClient.HasInstance && m_noHeroes)
		{
			GameClient.Instance.ClientEventManager.UnregisterEvent(ClickerEvents.EVENT_ON_HERO_AWAKENED, OnHeroAwaken);
		}

		base.OnDestroy();
	}
	
	void OnHeroAwaken(EventParticipant a_participant, ClickerEvents a_event)
	{
		GameClient.Instance.ClientEventManager.UnregisterEvent(ClickerEvents.EVENT_ON_HERO_AWAKENED, OnHeroAwaken);
		m_noHeroes = false;
		Stat<BigInteger> stat = GlobalStats.Table.GetStat<BigInteger>(m_statName);
		if(stat != null)
		{
			UpdateStatText(stat.Value);
		}
	}
	
	protected override void UpdateStatText(BigInteger a_value)
	{
		if (m_noHeroes)
		{
			a_value = BigInteger.CreateWithValueZero;
		}

		base.UpdateStatText(a_value);
	}
}
