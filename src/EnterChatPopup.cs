/*
 * Shows a popup that collects one line of chat text. The caller passes a callback through Init;
 * submitting calls it with the field's text and then destroys the popup. The back button also
 * destroys the popup without calling the callback. The back-button registration made in Start is
 * removed in OnDestroy.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using Core.Client;

public class EnterChatPopup : MonoBehaviour
{
    [SerializeField]
    protected Button m_submitTextButton;

    [SerializeField]
    protected InputField m_input;

    public Action<string> m_onSubmitMessage;

    void Start ()
	{
        if (GameClient.HasInstance)
        {
            GameClient.Instance.ClientEventManager.RegisterForEvent (ClickerEvents.EVENT_ON_BACK_BUTTON_CLOSE_POPUP, OnBackButton);
        }

        if (m_input != null)
        {
            m_input.ActivateInputField();
        }
        // Stays disabled until OnTextChanged sees a non-empty field.
        m_submitTextButton.interactable = false;
    }

    void OnDestroy ()
    {
        if (GameClient.HasInstance)
        {
            GameClient.Instance.ClientEventManager.UnregisterEvent (ClickerEvents.EVENT_ON_BACK_BUTTON_CLOSE_POPUP, OnBackButton);
        }
    }

    public void Init (Action<string> a_onSubmit)
    {
        m_onSubmitMessage = a_onSubmit;
    }

    /// <summary>
    /// The callback is optional; without one, submitting just closes the popup.
    /// </summary>
    public void OnSubmittedMessage()
    {
        if (null != m_onSubmitMessage)
        {
            m_onSubmitMessage(m_input.text);
        }

        Hide();
    }

    public void OnTextChanged(string a_text)
    {
        if (m_submitTextButton != null)
        {
            // Checks m_input.text rather than a_text, so the current field content decides.
            m_submitTextButton.interactable = !string.IsNullOrEmpty(m_input.text);
        }
    }

    public void Hide()
    {
        Destroy(gameObject);
    }

    private void OnBackButton(EventParticipant a_participant, ClickerEvents a_event)
    {
        if(a_participant.GetDataByType<BackButtonEventData>() != null)
        {
            a_participant.GetDataByType<BackButtonEventData>().Complete = true;
        }
        Hide();
    }
}
