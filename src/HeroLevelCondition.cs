/*
 * Passes when a hero reaches a level threshold, in one of two modes picked by two flags. In one
 * mode any hero at or above m_level is enough; in the other, only the hero named in m_heroName
 * counts. CanConditionStart uses the same test.
 */
using System;
using UnityEngine;
using Platform.Logging;
using Platform.Utility;
using Newtonsoft.Json;
using Newtonsoft.Json.Utilities;
using UnityEngine.UI;

[Serializable]
[PropertyFlags( PropertyFlags.PF_SAVE )]
public class HeroLevelCondition : Instruction.ButtonPressedCondition
{
    public enum HeroLevel
    {
        Level,
        HeroLevel,
    }

    public bool m_levelType;
    public bool m_heroLevelType;
    public string m_heroName;
    public long m_level;

    public override bool CanConditionStart()
    {
        return IsSatisfied();
    }

    public HeroLevel GetRequirementType()
    {
        // Reports HeroLevel whenever m_levelType is false, even if m_heroLevelType is also false;
        // SetRequirementType below sets exactly one flag.
        if( m_levelType )
        {
            return HeroLevel.Level;
        }

        return HeroLevel.HeroLevel;
    }

    public void SetRequirementType( HeroLevel a_type )
    {
        m_levelType = ( a_type == HeroLevel.Level );
        m_heroLevelType = ( a_type == HeroLevel.HeroLevel );
    }

    public override bool IsSatisfied()
    {
        if( m_levelType )
        {
            // Example: with m_level 10 and heroes at levels 4 and 12, the second hero makes this
            // true. If neither flag is set, the method falls through to false.
            foreach( var hero in Platform.Utility.MonoSingleton<GameClient>.Instance.HeroDataInstances.Values )
            {
                if( hero.HeroLevel >= m_level )
                {
                    return true;
                }
            }
        }
        else if( m_heroLevelType )
        {
            HeroInstance hero = Platform.Utility.MonoSingleton<GameClient>.Instance.GetHeroInstanceByName( m_heroName );

            // A name with no matching hero gives null and therefore false.
            if( hero != null && hero.HeroLevel >= m_level )
            {
                return true;
            }
        }

        return false;
    }
}
