/// <summary>
/// Plays the configured sound group from its bank, positioned at the game's object, each time the
/// result runs.
/// </summary>
public class ApplyPlaySoundResult : ClickerEffects.ClickerResult
{
    [PropertyFlags(PropertyFlags.PF_SAVE)]
    public SpecificSoundGroup m_soundInfo = new SpecificSoundGroup();

    public override bool RunResult(EventParticipant a_participant)
    {
        Game.PlaySoundAt(Game.instance.gameObject, m_soundInfo.GroupName, m_soundInfo.BankID, null);
        return true;
    }

    public override Result Clone()
    {
        ApplyPlaySoundResult result = new ApplyPlaySoundResult();
        result.m_soundInfo = m_soundInfo;
        return result;
    }
}
