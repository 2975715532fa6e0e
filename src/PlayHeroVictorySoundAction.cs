using System;
using UnityEngine;

/// <summary>
/// Play Hero Victory Sound Action.
/// 
/// This sends an event notification the hero victory sound.
/// </summary>
public class PlayHeroVictorySoundAction : KeyFrameAction
{
    /// <summary>
    /// Constructor
    /// </summary>
    public PlayHeroVictorySoundAction()
    {
    }

    public override bool RunCommand(GameActionContext a_context)
    {
        if (a_context == null)
        {
            return true;
        }

        GameObject pOwner = a_context.SourceGameObject;
        if (!pOwner)
        {
            return true;
        }

        // Sends the victory event for the source object; the sound itself comes from whatever
        // handles the event.
        EventManager.NotifyEvent(a_context.SourceGameObject, ClickerEvents.EVENT_ON_VICTORY);
        return true;
    }
};
