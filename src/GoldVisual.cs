/*
 * Credits gold from a collectible. When the base collect succeeds, it grows the amount by a click
 * bonus or an automatic bonus, plays a matching sound, shows the amount on a pooled popup and adds
 * the gold to the game client. CollectibleClicked sets m_activelyCollecting before calling the
 * base handler, so a Collect that runs while the flag is set takes the click path. Collect clears
 * the flag at its end, and Init clears it too.
 */
using System;
using UnityEngine;

public class GoldVisual : CollectibleVisual
{
	[SerializeField]
	protected GameObject m_goldNumericDisplay;

	[SerializeField]
	protected bool m_goldTextAnimation;

	[SerializeField]
	protected GameObject m_BonusCollectEffect;

	[NonSerialized]
	public bool m_activelyCollecting = false;

	private bool m_hiddenObjectSound;

	public override void Init(BigInteger a_amount, Vector3? a_target = null, bool a_hiddenObjectSound = false)
	{
		m_hiddenObjectSound = a_hiddenObjectSound;
		m_activelyCollecting = false;
		// The hidden-object flag is kept in m_hiddenObjectSound and false goes to the base, so
		// Collect makes the choice of sound.
		base.Init(a_amount, a_target, false);
	}

	protected override void CollectibleClicked(int a_alreadyCollected, bool a_gameEnding)
	{
		m_activelyCollecting = true;
		base.CollectibleClicked(a_alreadyCollected, a_gameEnding);
	}

	protected override bool Collect(int a_alreadyCollected, bool a_gameEnding = false)
	{
		// A false result from the base stops everything here: no bonus, sound, popup or gold.
		if (!base.Collect(a_alreadyCollected, a_gameEnding))
		{
			return false;
		}
		if (m_activelyCollecting)
		{
			// The amount grows by itself times the buff value, rounded up. For example, 100 with a
			// buff of 0.25 becomes 125.
			CollectAmount += BigInteger.Multiply(CollectAmount, GlobalStats.GoldClickBonusBuff.Value, BigInteger.RoundingModeType.RoundUp);
			// Only when a_alreadyCollected is 0 does a click play the bonus effect and the active
			// sound. Later clicks play the plain earn sound.
			if (a_alreadyCollected == 0)
			{
				PlayActiveCollectFX();
				Game.PlaySoundByName("Gold_ActiveCollect");
			}
			else
			{
				Game.PlaySoundByName("Gold_Earn");
			}
		}
		else if (m_hiddenObjectSound)
		{
			CollectAmount += BigInteger.Multiply(CollectAmount, GlobalStats.GoldAutoBonusBuff.Value, BigInteger.RoundingModeType.RoundUp);
			Game.PlaySoundByName("HiddenObject_Gold");
		}
		else
		{
			CollectAmount += BigInteger.Multiply(CollectAmount, GlobalStats.GoldAutoBonusBuff.Value, BigInteger.RoundingModeType.RoundUp);
			Game.PlaySoundByName("Gold_Earn");
		}
		if ((bool)m_goldNumericDisplay)
		{
			PoolManager poolManager = Platform.Utility.MonoSingleton<GameClient>.Instance.PoolManager;
			GameObject displayObject = poolManager.RequestObject(m_goldNumericDisplay, null, base.gameObject.transform.position);
			if ((bool)displayObject)
			{
				NumericDisplay numericDisplay = displayObject.GetComponent<NumericDisplay>();
				// The popup lasts 1 second when the pooled object has no NumericDisplay. Otherwise
				// it lasts that display's duration.
				float lifeTime = 1f;
				if ((bool)numericDisplay)
				{
					numericDisplay.Init(CollectAmount, m_goldTextAnimation);
					lifeTime = numericDisplay.duration;
				}
				new TimedReturnObject(displayObject, lifeTime);
			}
		}
		// Gold is credited only when a GameClient instance exists.
		if (Platform.Utility.MonoSingleton<GameClient>.HasInstance)
		{
			Platform.Utility.MonoSingleton<GameClient>.Instance.AddGold(CollectAmount, a_gameEnding);
		}
		// Clearing the flag sends the next collect that has no click down an automatic-bonus path.
		m_activelyCollecting = false;
		return true;
	}

	private void PlayActiveCollectFX()
	{
		PoolManager poolManager = Platform.Utility.MonoSingleton<GameClient>.Instance.PoolManager;
		GameObject effect = poolManager.RequestObject(m_BonusCollectEffect, null, base.gameObject.transform.position);
		// The effect's lifetime comes from the ParticleSystem duration on the prefab, not on the
		// pooled copy.
		new TimedReturnObject(effect, m_BonusCollectEffect.GetComponent<ParticleSystem>().duration);
	}
}
