/*
 * Drives one tab's visuals from a Unity Toggle: the icon animator's Active flag follows the toggle
 * state, an optional fill image shows progress, and a tutorial animator can play an unlock trigger
 * once.
 */
using DarkTonic.MasterAudio;
using System;
using UnityEngine;
using UnityEngine.UI;

using Random = UnityEngine.Random;

public class GameScreenTab : MonoBehaviour
{
    [SerializeField]
    protected Toggle m_toggle;
    [SerializeField]
    private Image m_activeImage;
    [SerializeField]
    private Image m_inactiveImage;
    [SerializeField]
    private Animator m_iconAnimator;
    [SerializeField]
    private EventSounds m_eventSounds;
    [SerializeField]
    private GameObject m_fillImageAnchor;
    [SerializeField]
    private Image m_fillImage;
    [SerializeField]
    protected Animator m_tutorialAnimator;

    private bool m_triggered;

    public bool isOn
    {
        get { return m_toggle.isOn; }
        set
        {
            // If in on, do not trigger anything
            if (m_toggle.isOn == value) 
                return;
            // Otherwise, toggle the game screen
            m_toggle.isOn = value;
        }
    }

    void OnEnable()
    {
        // The tutorial object is hidden when the toggle is already interactable;
        // OnTutorialStateChange fires the unlock trigger only while that object is active in the
        // hierarchy.
        if (m_toggle.interactable && m_tutorialAnimator != null) m_tutorialAnimator.gameObject.SetActive(false);

        ToggleValueChangedHandler(isOn);
    }

    public void ToggleValueChangedHandler(bool a_val)
    {
        m_iconAnimator.SetBool("Active", a_val);
    }

    public void DisableEventSounds(bool a_val)
    {
        m_eventSounds.disableSounds = a_val;
    }

    public void EnableFillArea(bool a_val)
    {
        if (m_fillImageAnchor != null)
        {
            m_fillImageAnchor.SetActive(a_val);
        }
    }

    public void SetFillPercentage(float a_perc)
    {
        if (m_fillImage != null)
        {
            // fillAmount is a 0 to 1 fraction, so 0.25 shows a quarter-filled image.
            m_fillImage.fillAmount = a_perc;
        }
    }

    public void OnTutorialStateChange()
    {
        if (!m_triggered && m_toggle.interactable && m_tutorialAnimator.gameObject.activeInHierarchy)
        {
            m_tutorialAnimator.SetTrigger("unlock");
            // m_triggered limits the unlock trigger to one firing per component instance.
            m_triggered = true;
        }
    }
}
