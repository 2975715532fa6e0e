/*
 * On trigger, spawns a loot count of floor(amount × effect modifiers × augmentation). Loot spawns
 * at a named child of the hero visual when found, otherwise at the hero position, and the node is
 * cached once found.
 */
using UnityEngine;

public class SpawnLootAbility : AbilityCustomizer
{
    // properties

    #region inspector properties

    [SerializeField]
    protected int m_amount = 1;

    [SerializeField]
    protected string m_spawnNodeName;

    #endregion

    private Transform m_spawnNode;

    // unity messages

    private void Start()
    {
        this.m_abilityTemplate.OnAbilityTriggeredEvent += this.AbilityTriggeredHandler;
    }

    private void OnDestroy()
    {
        this.m_abilityTemplate.OnAbilityTriggeredEvent -= this.AbilityTriggeredHandler;
    }

    // public overrides

    public override void PopulateMadlibBlock(L10N.MadlibBlock a_madlibs)
    {
        a_madlibs.AddArg<int>("LOOT_AMOUNT", this.m_amount);
    }

    // protected functions

    protected void AbilityTriggeredHandler(HeroAbilityTemplate a_abilityTemplate)
    {
        this.SpawnLoot();
    }

    // private funtions

    private void SpawnLoot()
    {
        if (this.m_spawnNode == null && this.m_abilityTemplate.Hero.HeroVisualActive)
        {
            // The search runs depth-first under the visual root and is retried on each spawn until
            // the node is found.
            this.m_spawnNode = this.m_abilityTemplate.Hero.VisualInstance.RootTrans.FindChildDepthFirst(this.m_spawnNodeName);
        }
        Vector3 position = this.m_spawnNode != null ? this.m_spawnNode.position : Game.instance.m_heroPosition;
        float modifier = this.m_amount *Game.instance.QueryEffectModifiers();
        modifier *= this.AppliedAugmentation;
        // Flooring drops fractions: an amount of 3 with a modifier of 1.5 gives 4.5, which spawns
        // 4 items.
        Game.instance.SpawnLoot(Mathf.FloorToInt(modifier), position);
    }
}
