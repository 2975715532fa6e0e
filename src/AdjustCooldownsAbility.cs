using UnityEngine;

/// <summary>
/// An ability customizer attached to abilities that trigger cool down recalculations. This allows known abilities and
/// perks to influence the cooldown durations.
/// </summary>
public class AdjustCooldownsAbility : AbilityCustomizer
{
    //
    // Private hard-coded variables. Don't expose these on the UI.
    //
    private const string CHEF_DEBUG_NAME = "Chef";
    private const string CONDUCTOR_DEBUG_NAME = "Conductor";

    //
    // Serialized variables
    //
    [SerializeField]
    private float m_adjustCooldownsBy = 1f;

    //
    // MonoBehaviour
    //
    private void Start()
    {
        m_abilityTemplate.OnAbilityTriggeredEvent += AbilityTriggeredHandler;
    }

    private void OnDestroy()
    {
        // Unsubscribing stops the template's event from holding a handler of a destroyed
        // component.
        m_abilityTemplate.OnAbilityTriggeredEvent -= AbilityTriggeredHandler;
    }

    //
    // Protected methods
    //
    protected void AbilityTriggeredHandler(HeroAbilityTemplate a_abilityTemplate)
    {
        float modifier = m_adjustCooldownsBy;
        float heroCooldownModifier = Game.instance.QueryEffectModifiers(true);
        heroCooldownModifier *= AppliedAugmentation;
        // For example m_adjustCooldownsBy 1, an effect modifier of 1.2 and an augmentation of 2
        // give 2.4.
        modifier *= heroCooldownModifier;
        // Chef is skipped only when effects and augmentation together push the modifier above
        // 1.15; the serialized adjustment is not part of this test.
        bool preventChefCross = heroCooldownModifier > 1.15f; // Only prevent Chef cross cooldown if modifier is over 1.15
        foreach (var keyValue in Platform.Utility.MonoSingleton<GameClient>.Instance.HeroDataInstances)
        {
            // Heroes with no ability are skipped, and so is the one that triggered this, so it
            // never shortens its own cooldown.
            if (keyValue.Value.HeroAbility == null || keyValue.Value.HeroAbility == m_abilityTemplate)
            {
                continue;
            }
            if (preventChefCross && keyValue.Value.DebugName.CompareTo(CHEF_DEBUG_NAME) == 0)
            {
                continue;
            }
            // Disable Conductor's cross cooldown
            if (keyValue.Value.DebugName.CompareTo(CONDUCTOR_DEBUG_NAME) == 0)
            {
                continue;
            }
            // Only abilities that are not currently running have their cooldown reduced.
            if (keyValue.Value.HeroAbility.ActiveTimeRemaining == 0)
            {
                keyValue.Value.HeroAbility.ReduceCoolDown(modifier);
            }
        }
    }
}
