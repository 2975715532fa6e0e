/*
 * Unlocks the UI objects the tutorial manager has registered under one tutorial ID, optionally
 * with a sound and a pooled effect per object. Each object is enabled through its
 * TutorialUIObjectBehavior when it has one, otherwise activated directly.
 */
using UnityEngine;
using System.Collections.Generic;
using ClickerEffects;
using Platform.Utility;

/// <summary>
/// Unlocks a UI object that is currently locked and hidden.
/// </summary>
public class ResTutorialUnlockUIObject : ClickerResult
{
    /// <summary>
    /// Key into LockedUIObjectsMap; an ID with no entry leaves RunResult returning false.
    /// </summary>
    [PropertyFlags(PropertyFlags.PF_SAVE)]
    public int m_tutorialID = 0;

    [PropertyFlags(PropertyFlags.PF_SAVE)]
    public bool m_triggerEffect = false;

    [PropertyFlags(PropertyFlags.PF_SAVE)]
    public GameObject m_effectPrefab = null;

    [PropertyFlags(PropertyFlags.PF_SAVE)]
    public float m_lifeTime = 0;

    [PropertyFlags(PropertyFlags.PF_SAVE)]
    public string m_unlockSfx = string.Empty;

    public ResTutorialUnlockUIObject()
        : base()
    {
    }

	public override Result Clone()
	{
		ResTutorialUnlockUIObject result = new ResTutorialUnlockUIObject();
		result.m_tutorialID = m_tutorialID;
		result.m_triggerEffect = m_triggerEffect;
		result.m_effectPrefab = m_effectPrefab;
		result.m_lifeTime = m_lifeTime;
		result.m_unlockSfx = m_unlockSfx;
		return result;
	}

    /// <summary>
    /// For every locked object found for the tutorial ID, unlock it.
    /// </summary>
    public override bool RunResult(EventParticipant a_participant)
    {
        bool result = false;
        // Without a game instance nothing is unlocked and false is returned.
        if (!Game.instance)
        {
            return result;
        }

        List<GameObject> tutorialObjs = null;
        if (EverClickerTutorialManager.Instance.LockedUIObjectsMap.TryGetValue(m_tutorialID, out tutorialObjs))
        {
            foreach (GameObject go in tutorialObjs)
            {
                if (go == null)
                {
                    continue;
                }
                // Set for any non-null object, even one already active, so true means at least one
                // live object was found, not that anything changed.
                result = true;
                TutorialUIObjectBehavior tutSwitch = go.GetComponent<TutorialUIObjectBehavior>();
                if (tutSwitch)
                {
                    tutSwitch.Enable(true);
                }
                else if (!go.activeSelf)
                {
                    go.SetActive(true);
                }
                // The sound plays once per object, so several objects under one ID play it several
                // times.
                if (m_unlockSfx != string.Empty)
                {
                    Game.PlaySoundByName(m_unlockSfx);
                }
                if (m_triggerEffect)
                {
                    PlayUnlockUIFX(go.transform.position, go.transform);
                }
            }
        }
        return result;
    }

    /// <summary>
    /// Plays if m_effectPrefab is not null.
    /// </summary>    
    public void PlayUnlockUIFX(Vector3 a_ObjectPos, Transform a_transform)
    {
        if (m_effectPrefab)
        {
            // The pooled effect is requested with the object's transform and its x,y position at z
            // 0, and TimedReturnObject is given the lifetime.
            new TimedReturnObject(GameClient.Instance.PoolManager.RequestObject(m_effectPrefab, a_transform, new Vector3(a_ObjectPos.x, a_ObjectPos.y, 0)), m_lifeTime);
        }
    }
}
