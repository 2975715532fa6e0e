/*
 * Levels up the hero carried in the event participant's hero data by the configured count.
 */
using UnityEngine;
using Platform;

class ApplyHeroLevelsResult : ClickerEffects.ClickerResult
{
    [PropertyFlags(PropertyFlags.PF_SAVE)]
    public int m_levelsToAdd;

    public ApplyHeroLevelsResult() : base()
    {
        //empty
    }

    public override Result Clone()
    {
        ApplyHeroLevelsResult res = new ApplyHeroLevelsResult();
        res.m_levelsToAdd = m_levelsToAdd;
        return res;
    }

    public override bool RunResult(EventParticipant a_participant)
    {
        HeroEventData heroEventData = a_participant.GetDataByType<HeroEventData>();
        // A zero or negative count, or a participant without hero data, leaves the hero unchanged,
        // and the result still reports success.
        if (m_levelsToAdd > 0 &&
            heroEventData != null &&
            heroEventData.HeroData != null)
        {
            heroEventData.HeroData.LevelUp(m_levelsToAdd);
        }

        return true;
    }
}
