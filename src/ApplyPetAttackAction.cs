/*
 * When played, optionally plays the named audio group, then makes the current pet's visual perform
 * its attack; the participant is not used.
 */
using UnityEngine;
using Platform.Utility;

public class ApplyPetAttackAction : AnimationAction
{
    [PropertyFlags(PropertyFlags.PF_SAVE)]
    public bool m_playAudio = true;

    public string m_audioGroup = "GetHit_Generic_Basic";

    public override void Play(EventParticipant a_participant)
    {
        if( m_playAudio )
        {
            Game.PlaySoundByName(m_audioGroup);
        }

        Game.instance.CurrentPet.VisualInstance.DoAttack();
    }
}
