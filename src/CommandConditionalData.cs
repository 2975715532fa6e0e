/// <summary>
/// The pass or fail outcome a KeyFrameActionConditional last evaluated, kept per command.
/// </summary>
[System.Serializable]
public class CommandConditionalData : CommandActionData
{
    private bool m_passed;

    public void SetPassed(bool a_passed)
    {
        m_passed = a_passed;
    }

    public bool IsPassed()
    {
        return m_passed;
    }
}
