/*
 * A result holding a saved string value, 5 by default, which it returns from GetValue and adds as
 * the VALUE entry of its display info.
 */
using UnityEngine;
using ClickerEffects;
using Platform;
using Platform.Utility;
using System.Collections.Generic;

public class TalentResult : ClickerResult
{
    protected HeroInstance m_hero = null;

    [PropertyFlags(PropertyFlags.PF_SAVE)]
    public string m_value = "5";


    public TalentResult()
        : base()
    {
    }

    public void SetHero(HeroInstance a_h)
    {
        m_hero = a_h;
    }

    public override System.String GetValue()
    {
        return m_value;
    }


    public override void GetDisplayInfo(EventParticipant a_participant, ref List<DisplayInfo> a_inOutList)
    {
        // Appends to the caller's list instead of replacing it.
        a_inOutList.Add(new MadlibDisplayInfo("VALUE", m_value));
    }
}
