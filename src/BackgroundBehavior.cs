using UnityEngine;

/// <summary>
/// The game's background; it carries the banner shown while a popup pauses play over it (the
/// leaderboards opened from the friends list or the settings).
/// </summary>
public class BackgroundBehavior : MonoBehaviour
{
    private static BackgroundBehavior sm_current;

    [SerializeField]
    [Tooltip("The banner shown while play is paused behind a popup.")]
    private GameObject m_pauseBanner = null;

    public static void ShowPauseBanner(bool a_show)
    {
        if (sm_current != null && sm_current.m_pauseBanner != null)
        {
            sm_current.m_pauseBanner.SetActive(a_show);
        }
    }

    private void OnEnable()
    {
        sm_current = this;
    }

    private void OnDisable()
    {
        if (sm_current == this)
        {
            sm_current = null;
        }
    }
}
