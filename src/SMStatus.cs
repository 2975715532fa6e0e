/// <summary>
/// Run state of a StateMachine. DONE is the default, so a machine that never started reads as done.
/// </summary>
public enum SMStatus
{
    DONE = 0,
    RUNNING,
    PAUSED
}
