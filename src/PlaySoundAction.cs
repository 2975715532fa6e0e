/*
 * Plays a saved sound group at the source object when run and stops that group on the same object
 * when stopped. The sound is preloaded during initialization.
 */
using UnityEngine;

using Platform.Utility;

/// <summary>
/// Play sound action.
/// </summary>
public class PlaySoundAction : KeyFrameAction
{
    [PropertyFlags(PropertyFlags.PF_SAVE)]
    public SpecificSoundGroup m_soundInfo = new SpecificSoundGroup();

    [PropertyFlags(PropertyFlags.PF_SAVE)]
    public bool m_spawningEnemySound = false;

	public PlaySoundAction()
	{
	}

	public override void InitializeAction(GameObject a_owner, KeyFrame a_parent)
	{
		base.InitializeAction(a_owner, a_parent);
		// The preload is tagged with this action's name.
		GameUtils.PreloadSound(m_soundInfo, "PlaySoundAction");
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

        if (m_spawningEnemySound)
        {
            // Enemy-spawn sounds play only while a game instance exists and the combat helpers
            // report that the current level is not the highest.
            if (Game.instance && !CombatHelpers.IsCurrentLevelHighest())
            {
                Game.PlaySoundAt(a_context.SourceGameObject, m_soundInfo.GroupName, m_soundInfo.BankID);
            }
        }
        else
        {
            Game.PlaySoundAt(a_context.SourceGameObject, m_soundInfo.GroupName, m_soundInfo.BankID);
        }

        return true;
    }

    public override void Stop(GameActionContext a_context)
    {
        if (a_context == null)
        {
            return;
        }

        GameObject pOwner = a_context.SourceGameObject;
        if (!pOwner)
        {
            return;
        }

        // Stop finds the sound by group name alone; the bank id is not passed.
        AudioManager.Instance.Stop(a_context.SourceGameObject, m_soundInfo.GroupName);
    }
};
