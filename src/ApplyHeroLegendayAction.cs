using System;

using UnityEngine;
using Platform;
using Platform.Logging;
using Platform.Utility;

/// <summary>
/// Apply Hero Legeday Action.
/// 
/// Applies the legendary look to the hero.
/// </summary>
public class ApplyHeroLegendayAction : KeyFrameAction
{
    public ApplyHeroLegendayAction()
    {
    }

    public override bool RunCommand(GameActionContext a_context)
    {
        // The legendary look is applied only while the hero visual is active; otherwise this does
        // nothing but still succeeds.
        if ((Game.instance != null) && 
            (Game.instance.CurrentHero != null) &&
            (Game.instance.CurrentHero.HeroVisualActive))
        {
            Game.instance.CurrentHero.VisualInstance.UpdateHeroVisual(HeroVisual.HeroVisualState.LegendaryFull);
        }

        return true;
    }
}
