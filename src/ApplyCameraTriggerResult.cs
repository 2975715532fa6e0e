/// <summary>
/// Sets a named trigger on the game's current camera when the result runs. It has no undo.
/// </summary>
public class ApplyCameraTriggerResult : ClickerEffects.ClickerResult
{
    [PropertyFlags(PropertyFlags.PF_SAVE)]
    public string m_cameraTriggerName;

    public ApplyCameraTriggerResult() : base ()
    { }

    public override Result Clone()
    {
        ApplyCameraTriggerResult res = new ApplyCameraTriggerResult();
        res.m_cameraTriggerName = this.m_cameraTriggerName;
        return res;
    }

    public override bool RunResult(EventParticipant a_participant)
    {
        // A missing game or an empty trigger name skips the call, and the result still reports
        // success.
        if (Game.instance != null &&
            !string.IsNullOrEmpty(m_cameraTriggerName))
        {
            Game.instance.SetTriggerOnCurrentCamera(m_cameraTriggerName);
        }
        return true;
    }
}
