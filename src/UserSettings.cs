/*
 * Keeps per-user settings that persist through a singleton: a flag for the Facebook reminder, an
 * ordered list of hero values with -1 marking empty slots, and two lists of crown-code trigger IDs
 * that move from pending to received. Under opt-in serialization only fields marked JsonProperty
 * are written. The Mark methods save the singleton instance right after each change, while the
 * grid methods and RemoveCrownCodeFromReceived change memory only and rely on a later save.
 */
using UnityEngine;
using System.Collections.Generic;
using Newtonsoft.Json;

/// <summary>
/// Stores toggles for 'don't show this again' settings.
/// </summary>

[Newtonsoft.Json.JsonObject(Newtonsoft.Json.MemberSerialization.OptIn)]
[System.Serializable]
public class UserSettings : PersistedSingleton<UserSettings>
{
    [JsonProperty]
    [PropertyFlagsAttribute(PropertyFlags.PF_SAVE)]
    private bool m_seenFacebookReminder = false;
    [JsonProperty]
    [PropertyFlagsAttribute(PropertyFlags.PF_SAVE)]
    private List<long> m_abilityGridOrder = new List<long>();

    [PropertyFlagsAttribute(PropertyFlags.PF_SAVE)]
    [JsonProperty]
    private List<int> m_pendingCodes = new List<int>();

    [JsonProperty]
    [PropertyFlagsAttribute(PropertyFlags.PF_SAVE)]
    private List<int> m_receivedCodes = new List<int>();

    private const int c_invalidEntry = -1;

    public bool SeenFacebookReminder { get { return m_seenFacebookReminder; } }

    public int GetFreeHeroAbilityIndex()
    {
        // A -1 slot left by padding counts as free before the end: [-1,5] returns 0, and [5,6]
        // returns 2.
        int insertIndex = m_abilityGridOrder.IndexOf(c_invalidEntry);
        return (insertIndex >= 0 ? insertIndex: m_abilityGridOrder.Count);
    }

    public void SetHeroAbilityIndex(int a_abilityIndex, long a_heroIndex)
    {
        // Pads with -1 up to the index: SetHeroAbilityIndex(3, 42) on an empty list gives
        // [-1,-1,-1,42].
        while (m_abilityGridOrder.Count <= a_abilityIndex)
        {
            m_abilityGridOrder.Add(c_invalidEntry);
        }
        m_abilityGridOrder[a_abilityIndex] = a_heroIndex;
    }
    public void InsertHeroAbilityIndex(int a_abilityIndex, long a_heroIndex)
    {
        // Grows by one and shifts entries from a_abilityIndex rightward; inserting 7 at 1 in [5,6]
        // gives [5,6,6] and then [5,7,6]. a_abilityIndex must lie from 0 to the old count.
        m_abilityGridOrder.Add(c_invalidEntry);
        for(int i = m_abilityGridOrder.Count - 1; i > a_abilityIndex; i--)
        {
            m_abilityGridOrder[i] = m_abilityGridOrder[i - 1];
        }
        m_abilityGridOrder[a_abilityIndex] = a_heroIndex;
    }
    public int GetHeroAbilityIndex(long a_heroIndex)
    {
        return m_abilityGridOrder.IndexOf(a_heroIndex);
    }
    public void ClearIndices()
    {
        m_abilityGridOrder.Clear();
    }
    
    public bool CrownCodePending(ClientConstants.CrownCodeTriggerBase a_trigger)
    {
        return m_pendingCodes.Contains(a_trigger.ID);
    }

    public bool CrownCodeReceived(ClientConstants.CrownCodeTriggerBase a_trigger)
    {
        return m_receivedCodes.Contains(a_trigger.ID);
    }

    public void MarkCrownCodePending(ClientConstants.CrownCodeTriggerBase a_trigger)
    {
        m_pendingCodes.Add(a_trigger.ID);
        PersistenceManager.Instance().SaveObject(Instance(), null);
    }

    public void MarkCrownCodeReceived(ClientConstants.CrownCodeTriggerBase a_trigger)
    {
        m_pendingCodes.Remove(a_trigger.ID);
        m_receivedCodes.Add(a_trigger.ID);
        PersistenceManager.Instance().SaveObject(Instance(), null);
    }

    public void RemoveCrownCodeFromReceived(ClientConstants.CrownCodeTriggerBase a_trigger)
    {
        if (m_receivedCodes.Contains(a_trigger.ID))
        {
            m_receivedCodes.Remove(a_trigger.ID);
        }
    }

    public void MarkFacebookReminderSeen()
    {
        m_seenFacebookReminder = true;
        PersistenceManager.Instance().SaveObject(Instance(), null);
    }

    /// <summary>
    /// Returns itself without resetting any field.
    /// </summary>
    public override PersistDataHooks Clear() 
    { 
        return this; 
    }
}
