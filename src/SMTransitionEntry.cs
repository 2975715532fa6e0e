/// <summary>
/// Pairs a transition's target key with an optional action to run on it; ToString shows the key, or
/// a fixed marker when the key is unset.
/// </summary>
public class SMTransitionEntry
{
    public SMKey m_ID;
    public System.Action OnTrigger;

    public SMTransitionEntry() { }

    public SMTransitionEntry(SMKey a_id, System.Action a_onTrigger)
    {
        m_ID = a_id;
        OnTrigger = a_onTrigger;
    }

    public override string ToString()
    {
        if (m_ID == null)
        {
            return "Invalid SMTransitionEntry";
        }

        return m_ID.ToString();
    }
}
