/*
 * Shows a language picker whose toggles each carry a LanguageSetting with a language code. Start
 * turns on the toggle whose code matches the current locale preference and turns the others off.
 * ToggleLanguage writes the chosen code back as the new preference. Create and the static Destroy
 * share one static instance, so a second Create shows and reparents the existing popup instead of
 * building another. OnDestroy clears that instance, and both the exit button and the back-button
 * event destroy the popup.
 */
using Platform;
using Platform.Utility;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

internal class LanguageSelectionPopupControl : MonoBehaviour
{
    [SerializeField] private Button m_exitButton;
    [SerializeField] private List<Toggle> m_toggles;

    /// <summary>
    /// Shared by the static Create and Destroy so at most one popup is built through Create.
    /// OnDestroy sets it back to null, so the next Create instantiates a fresh prefab.
    /// </summary>
    protected static LanguageSelectionPopupControl m_instance;

    private void Start()
    {
        // The back-button handler is registered only when a GameClient exists. OnDestroy makes the
        // matching unregister call under the same check.
        if (MonoSingleton<GameClient>.HasInstance)
        {
            MonoSingleton<GameClient>.Instance.ClientEventManager.RegisterForEvent(ClickerEvents.EVENT_ON_BACK_BUTTON_CLOSE_POPUP, OnBackButton);
        }
        
        if (m_exitButton != null)
        {
            m_exitButton.onClick.AddListener(ClickExit);
        }

        // Each toggle is compared against the DotNetIsoCode of the current locale preference, so a
        // toggle is on only when its code equals that string exactly. A toggle without a
        // LanguageSetting is always forced off.
        var currentLanguage = AssetFactory.GetLocalePreference().DotNetIsoCode;
        foreach (var toggle in m_toggles)
        {
            var settings = toggle.gameObject.GetComponent<LanguageSetting>();
            if (!settings)
            {
                toggle.isOn = false;
                continue;
            }

            toggle.isOn = settings.LanguageCode == currentLanguage;
        }
    }

    private void OnDestroy()
    {
        if (MonoSingleton<GameClient>.HasInstance)
        {
            MonoSingleton<GameClient>.Instance.ClientEventManager.UnregisterEvent(ClickerEvents.EVENT_ON_BACK_BUTTON_CLOSE_POPUP, OnBackButton);
        }
        // Clearing the static reference here also covers destruction through ClickExit or the back
        // button, not only the static Destroy.
        m_instance = null;
    }

    /// <summary>
    /// Close the screen
    /// </summary>
    protected void ClickExit()
    {
        Destroy(gameObject);
    }

    public void ToggleLanguage(bool a_isOn)
    {
        // A call with false returns at once, so switching a toggle off changes nothing.
        if (!a_isOn)
        {
            return;
        }

        // Only the first toggle that is on and has a LanguageSetting is applied; the break stops
        // any later toggles that are also on from overriding it.
        foreach (var toggle in m_toggles)
        {
            if (!toggle.isOn)
            {
                continue;
            }

            var langSettings = toggle.gameObject.GetComponent<LanguageSetting>();
            if (!langSettings)
            {
                continue;
            }

            langSettings.SetLanguage();
            break;
        }
    }

    /// <summary>
    /// Hide
    /// </summary>
    public void Hide()
    {
        gameObject.SetActive(false);
    }

    private void OnBackButton(EventParticipant a_participant, ClickerEvents a_event)
    {
        // When the event carries back-button data, it is marked Complete before the popup closes.
        if(a_participant.GetDataByType<BackButtonEventData>() != null)
        {
            a_participant.GetDataByType<BackButtonEventData>().Complete = true;
        }
        ClickExit();
    }

    /// <summary>
    /// Show
    /// </summary>
    public void Show()
    {
        gameObject.SetActive(true);
    }

    /// <summary>
    /// Create at the specified parent using the prefab loaded by the supplied TID.
    /// Make sure to call Destroy() when you are done with it!
    /// </summary>
    /// <param name="a_parent"></param>
    /// <param name="a_tid"></param>
    public static void Create(Transform a_parent, int a_tid)
    {
        // An existing instance is only shown again; a new one is instantiated from the prefab with
        // the given TID only when none exists.
        if (m_instance == null)
        {
            m_instance = AssetFactory.Instance().InstantiateComponent<LanguageSelectionPopupControl>(a_tid);
        }
        else
        {
            m_instance.Show();
        }

        // Reparenting runs on every call, so a reused instance moves under the newly supplied
        // parent.
        RectTransform rectTransform = m_instance.GetComponent<RectTransform>();
        EverUIUtils.SetParent(rectTransform, a_parent);
    }

    public static void Destroy()
    {
        // Nothing happens when no popup exists. Otherwise OnDestroy then clears m_instance.
        if (m_instance != null)
        {
            Destroy(m_instance.gameObject);
        }
    }
}
