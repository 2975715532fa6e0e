/*
 * Applies a wrapped stat result to whichever hero is current, and applies it again each time the
 * game raises OnAvatarSet, so the bonus follows the active hero. RunResult applies it once
 * straight away if a hero exists and then subscribes to OnAvatarSet. UndoResult removes the stat
 * and unsubscribes.
 */
using System.Xml.Serialization;

[System.Serializable]
public class ApplyActiveHeroStatResult : ClickerEffects.ClickerResult
{
    [PropertyFlagsAttribute(PropertyFlags.PF_SAVE)]
    public ApplyStatResult      m_statResult = new ApplyStatResult();


    public ApplyActiveHeroStatResult() : base()
    {
    }

    public override Result Clone()
    {
        ApplyActiveHeroStatResult newStatResult = new ApplyActiveHeroStatResult();
        // Only the inner stat result is copied, and the new instance is not subscribed to
        // OnAvatarSet, so the clone starts unapplied.
        newStatResult.m_statResult = m_statResult.Clone() as ApplyStatResult;
              
        return newStatResult;
    }

    public override bool RunResult(EventParticipant a_participant)
    {
        if (Game.instance.CurrentHero != null)
        {
            ApplyStatResult(Game.instance.CurrentHero);
        }

        // The subscription lasts until UndoResult removes it, and the game's event holds a
        // reference to this result until then.
        Game.instance.OnAvatarSet += ApplyStatResult;

        return true;
    }

    public override bool UndoResult()
    {
        RemoveStatResult();

        Game.instance.OnAvatarSet -= ApplyStatResult;

        return true;
    }

    private void ApplyStatResult(HeroInstance a_hero)
    {
        // Undoing first keeps a single application in force when the hero changes, so the stat
        // does not stack on top of the previous hero's.
        RemoveStatResult();

        EventParticipant participant = new EventParticipant();

        HeroEventData heroData = new HeroEventData();
        heroData.HeroData = a_hero;
        // The wrapped result sees a one-hero participant built only for this call, not the
        // participant passed to RunResult.
        heroData.EventCount = 1;

        participant.AddData(heroData);

        m_statResult.RunResult(participant);
    }

    private void RemoveStatResult()
    {
        m_statResult.UndoResult();
    }
}
