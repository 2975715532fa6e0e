/*
 * Acts as a requirement that passes only when the prize progression allows the configured prize
 * event type and no PopupNoVideo object is present in the scene. ValidateRequirement only checks
 * that Game.instance exists, which TestRequirement then dereferences. Clone copies the single
 * configured field.
 */
using System;
using UnityEngine;
using Platform.Logging;
using Platform.Utility;
using Newtonsoft.Json;
using Newtonsoft.Json.Utilities;
using UnityEngine.UI;

/// <summary>
/// Requirement to not give a prize event if we are awarding something else (Critter)
/// </summary>
[Serializable]
[PropertyFlags( PropertyFlags.PF_SAVE )]
public class EverClickerCanGivePrizeEvent : Requirement
{
    public enum PrizeEventType
    {
        Critter,
        CritterPlus,
        WelcomeBackGold,
        FreeGems,
    }

    public PrizeEventType m_event;

    public override Requirement Clone()
    {
        EverClickerCanGivePrizeEvent result = new EverClickerCanGivePrizeEvent();
        result.m_event = m_event;
        return result;
    }

    public override bool ValidateRequirement( EventParticipant a_participant )
    {
        return Game.instance != null;
    }

    public override bool TestRequirement( EventParticipant a_participant )
    {
        // The enum is mapped to its progression key string first, and FindObjectOfType searches
        // the loaded scene for any active PopupNoVideo.
        return Game.instance.PrizeProgression.CanGiveEvent( EventTypeToString( m_event ) )
            && UnityEngine.Object.FindObjectOfType<PopupNoVideo>() == null;
    }

    private string EventTypeToString( PrizeEventType a_eventType )
    {
        switch( a_eventType )
        {
        case ( PrizeEventType.Critter ):
            return "Critter";
        case ( PrizeEventType.CritterPlus ):
            return "CritterPlus";
        // The key for WelcomeBackGold is "WelcomeBack", not the enum name.
        case ( PrizeEventType.WelcomeBackGold ):
            return "WelcomeBack";
        case ( PrizeEventType.FreeGems ):
            return "FreeGems";
        }

        // Any value not listed above yields null, which is passed on to CanGiveEvent as is.
        return null;
    }
}
