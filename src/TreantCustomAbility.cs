/*
 * Drops enemy gold while a hero ability is active. When the ability starts, it works out a gold
 * percent from m_goldDropPercent, talent and pet bonuses, effect modifiers and augmentation, and
 * subscribes to the game's attack-modifier event. Each attack is counted, and once more than
 * m_dropDelay seconds have passed since the last drop, gold worth count × percent is spawned. A
 * final drop happens when the ability stops or completes. The ability template handlers are added
 * in Start and removed in OnDestroy.
 */
using Platform.Utility;
using UnityEngine;

public class TreantCustomAbility : AbilityCustomizer
{
	[SerializeField, Tooltip("Percentage of Enemy Gold Value to drop on each attach")]
	protected float m_goldDropPercent;
	[SerializeField, Tooltip("Delay between each coin drop")]
	protected float m_normalGoldDropDelay = 0.05f;
	[SerializeField, Tooltip("Delay between each coin drop when low power mode is active")]
	protected float m_lowPowerGoldDropDelay = 1f;
	private float m_activeGoldPercent;
	private float m_lastDropTime;
	private int m_attacksSinceLastDrop;
	private float m_dropDelay;
	
	private void Start()
	{
		m_abilityTemplate.OnAbilityStartedEvent += AbilityStartedHandler;
		m_abilityTemplate.OnAbilityStopEvent    += AbilityStoppedHandler;
		m_abilityTemplate.OnAbilityCompleteEvent += AbilityCompleteHandler;
	}
	
	private void OnDestroy()
	{
		if (Game.instance != null)
		{
			Game.instance.TriggerAttackModifiersEvent -= TriggerAttackModifiersHandler;
		}
		
		m_abilityTemplate.OnAbilityStartedEvent -= AbilityStartedHandler;
		m_abilityTemplate.OnAbilityStopEvent    -= AbilityStoppedHandler;
		m_abilityTemplate.OnAbilityCompleteEvent -= AbilityCompleteHandler;
	}
	
	public override void PopulateMadlibBlock(L10N.MadlibBlock a_madlibs)
	{
		double baseGoldBuff = GlobalStats.GoldAbilitiesPercentBuffFromTalent.Value / 100.0;
		// This is the value shown in the text. For example, m_goldDropPercent 0.5 with a talent
		// buff of 50 gives (0.5 + 0.25) × 100 = 75. The pet bonus, effect modifiers and
		// augmentation are not included here.
		a_madlibs.AddArg("GOLD_PERCENT", Mathf.FloorToInt((m_goldDropPercent + (float)(m_goldDropPercent * baseGoldBuff)) * 100.0f));
	}
	
	protected void AbilityStartedHandler(HeroAbilityTemplate a_abilityTemplate)
	{
		m_activeGoldPercent = CalculatePercent();
		m_activeGoldPercent *= Game.instance.QueryEffectModifiers(true);
		m_activeGoldPercent *= AppliedAugmentation;
		
		m_abilityTemplate.ActiveTimeRemaining = m_abilityTemplate.AbilityEffectTime + (float)GlobalStats.AllAbilityDurationModifier.Value;
		Game.instance.TriggerAttackModifiersEvent += TriggerAttackModifiersHandler;
		m_lastDropTime = Time.time;
		m_attacksSinceLastDrop = 0;
		// On low memory devices, drops are spaced by m_lowPowerGoldDropDelay, 1 second by default,
		// instead of the normal 0.05 seconds.
		m_dropDelay = SystemProfile.LowMemory ? m_lowPowerGoldDropDelay : m_normalGoldDropDelay;
	}
	
	protected void AbilityStoppedHandler(HeroAbilityTemplate a_abilityTemplate)
	{
		SpawnGold();
		Game.instance.TriggerAttackModifiersEvent -= TriggerAttackModifiersHandler;
	}
	
	protected void AbilityCompleteHandler(HeroAbilityTemplate a_abilityTemplate)
	{
		SpawnGold();
		// Only completion clears the percent; after a stop it keeps its value, but the attack
		// handler is unsubscribed.
		m_activeGoldPercent = 0;
		Game.instance.TriggerAttackModifiersEvent -= TriggerAttackModifiersHandler;
	}
	
	protected void TriggerAttackModifiersHandler()
	{
		// A zero percent skips counting, so no attacks build up while there is nothing to drop.
		if (m_activeGoldPercent == 0f)
		{
			return;
		}
		
		m_attacksSinceLastDrop++; 
		// Example: with a 0.05 second delay and attacks 0.02 seconds apart, attacks are counted
		// until more than 0.05 seconds have passed, then all of them are paid out in one
		// SpawnGold.
		if ((Time.time - m_lastDropTime) > m_dropDelay)
		{
			SpawnGold();
		}
	}

	private float CalculatePercent()
	{
		//Calculate the base amount
		double baseGoldBuff = GlobalStats.GoldAbilitiesPercentBuffFromTalent.Value/100.0;
		// The pet bonus is added as it is, while the talent value is divided by 100 first.
		var PetGoldBuffT = GlobalStats.GetStat<double>("GoldBoostFromPet");
		if(null != PetGoldBuffT)
		{
			baseGoldBuff += PetGoldBuffT.Value;	
		}	
		
		return m_goldDropPercent + ((m_goldDropPercent * (float)baseGoldBuff));
	}
	
	private void SpawnGold()
	{
		// The amount is attacks × percent; for example, 3 attacks at 0.15 spawn 0.45. The counter
		// and the timer are reset afterwards.
		Game.instance.SpawnEnemyGold(m_attacksSinceLastDrop * m_activeGoldPercent, 1);
		m_lastDropTime = Time.time;
		m_attacksSinceLastDrop = 0;
	}
}
