using ServerShared;

/// <summary>
/// Transient data a GameActionContext carries for its commands. Data added with an owner is seen
/// only by that command; data without one is shared by all, and a lookup without an owner sees
/// everything.
/// </summary>
[System.Serializable]
public class CommandActionData : EventData
{
    private KeyFrameAction m_owner;

    public void SetOwner(KeyFrameAction a_owner)
    {
        m_owner = a_owner;
    }

    public bool IsOwner(KeyFrameAction a_owner)
    {
        return a_owner == null || m_owner == null || m_owner == a_owner;
    }
}
