/*
 * Keeps the in-memory list of unlocked premium avatar ids, saves it through PersistenceManager on
 * every change, and reports each lock or unlock to Analytics. LoadFromPersistence replaces the
 * list with the saved copy. Unlock and Lock act only when the id is non-empty and its state
 * actually changes; they then save the whole list and log the event.
 */
using UnityEngine;
using System.Collections.Generic;
using Platform.Utility;
using Platform.Logging;
using Platform.Analytics;
using System.Collections.ObjectModel;

public class PremiumAvatarManager : MonoSingleton<PremiumAvatarManager>
{
    public const string     SUBSYSTEM                   = "PremiumAvatarManager";
    public const string     PREMIUM_AVATAR_MARKER       = "PREMIUM";

    [System.Serializable]
    public class PremiumAvatarPersistData
    {  
        [PropertyFlags(PropertyFlags.PF_SAVE)]
        public List<string>     m_unlockedAvatars        = new List<string>();
    }

    /// <summary>
    /// Treated as a set: UnlockPremiumAvatar checks Contains before Add, so it never adds a
    /// duplicate.
    /// </summary>
    private List<string>    m_unlockedAvatars           = new List<string>();

    protected override bool DestroyGameObjectOnQuit
    {
        get { return true; }
    }

    public ReadOnlyCollection<string> UnlockedAvatars 
    {
        // A read-only wrapper over the live list, so callers see later changes but cannot modify
        // it.
        get { return m_unlockedAvatars.AsReadOnly(); }
    }

    
    private void            ClearData()
    {
        m_unlockedAvatars.Clear();
    }
    public void             LoadFromPersistence()
    {
        // Clearing first makes repeated loads replace the list rather than append to it; with no
        // saved object the list stays empty.
        ClearData();

        PremiumAvatarPersistData persistData = Singleton<PersistenceManager>.Instance().GetObject<PremiumAvatarPersistData>(null, false);
        if(persistData != null)
        {
            m_unlockedAvatars.AddRange(persistData.m_unlockedAvatars);
        }

        Platform.Logging.Logger.LogStatus(SUBSYSTEM, string.Format("LoadFromPersistence - Loaded Unlocked number of Avatars = {0}", m_unlockedAvatars.Count));
    }

    public void             WriteToPersistence()
    {
        PremiumAvatarPersistData persistData    = new PremiumAvatarPersistData();
        persistData.m_unlockedAvatars           = new List<string>();
        // A copy, so removing nulls below leaves the in-memory list untouched.
        persistData.m_unlockedAvatars.AddRange(m_unlockedAvatars);

        if (persistData.m_unlockedAvatars != null)
        {
            // Nulls can only come from a loaded save, because Unlock rejects empty ids.
            persistData.m_unlockedAvatars.RemoveAll((string a_entry) => { return a_entry == null; });
        }

        Platform.Logging.Logger.LogStatus(SUBSYSTEM, string.Format("WriteToPersistence - Saved Unlocked number of Avatars = {0}", persistData.m_unlockedAvatars.Count));

        Singleton<PersistenceManager>.Instance().SaveObject<PremiumAvatarPersistData>(persistData, null);
    }
    
    public void             UnlockPremiumAvatar(string a_id)
    {
        //invalid id
        if (string.IsNullOrEmpty(a_id))
        {
            return;
        }

        //already unlocked
        if (m_unlockedAvatars.Contains(a_id))
        {
            return;
        }

        m_unlockedAvatars.Add(a_id);

        WriteToPersistence();

        PremiumAvatarUnlock(a_id, true);
    }

    public void             LockPremiumAvatar(string a_id)
    {
        //invalid id
        if (string.IsNullOrEmpty(a_id))
        {
            return;
        }

        //already Locked
        if (!m_unlockedAvatars.Contains(a_id))
        {
            return;
        }

        m_unlockedAvatars.Remove(a_id);

        WriteToPersistence();

        PremiumAvatarUnlock(a_id, false);
    }

    public bool             IsPremiumAvatarUnlocked(string a_id)
    {
        //invalid id
        if (string.IsNullOrEmpty(a_id))
        {
            return false;
        }

        return m_unlockedAvatars.Contains(a_id);
    }

    public bool             IsKeyPremiumAvatar(string a_id)
    {
        //invalid id
        if (string.IsNullOrEmpty(a_id))
        {
            return false;
        }

        // Case-sensitive substring test: "AVATAR_PREMIUM_03" matches, but "premium_03" does not.
        return a_id.Contains(PREMIUM_AVATAR_MARKER);
    }

    public void             PremiumAvatarUnlock(string a_avatar, bool a_unlocked)
    {
        //invalid id
        if (string.IsNullOrEmpty(a_avatar))
        {
            return;
        }

        // The event value is 1 for an unlock and 0 for a lock.
        Singleton<Analytics>.Instance().LogEvent("PREMIUM_AVATAR_UNLOCK", a_avatar, (a_unlocked) ? 1 : 0);
    }
}
