/*
 * Disables the Button on this GameObject while a planet transition runs. It re-enables the button
 * when the transition completes or a game transition event fires. Handlers are attached in Start
 * and detached in OnDestroy, and detaching is skipped when the GameClient is missing or shutting
 * down.
 */
using Platform.Utility;
using UnityEngine;
using UnityEngine.UI;

public class PlanetTransitionListener : MonoBehaviour
{
    private Button m_myButton;

    private void Start()
    {
        m_myButton = gameObject.GetComponent<Button>();
        MonoSingleton<GameClient>.Instance.PlanetController.OnTransitionStarted += OnTransitionStarted;
        MonoSingleton<GameClient>.Instance.PlanetController.OnTransitionComplete += OnTransitionComplete;
        MonoSingleton<GameClient>.Instance.ClientEventManager.RegisterForEvent(ClickerEvents.EVENT_ON_GAME_TRANSITION, OnGameTransition);
    }

    private void OnDestroy()
    {
        // These checks keep OnDestroy from going through Instance once the client is gone or
        // shutting down.
        if (MonoSingleton<GameClient>.HasInstance && !MonoSingleton<GameClient>.ShuttingDown)
        {
            MonoSingleton<GameClient>.Instance.PlanetController.OnTransitionStarted -= OnTransitionStarted;
            MonoSingleton<GameClient>.Instance.PlanetController.OnTransitionComplete -= OnTransitionComplete;
            MonoSingleton<GameClient>.Instance.ClientEventManager.UnregisterEvent(ClickerEvents.EVENT_ON_GAME_TRANSITION, OnGameTransition);
        }
    }

    private void OnTransitionStarted()
    {
        EnableButton(false);
    }

    private void OnTransitionComplete()
    {
        EnableButton(true);
    }

    private void EnableButton(bool a_val)
    {
        // With no Button on the object, every handler does nothing.
        if (m_myButton != null)
        {
            m_myButton.interactable = (a_val);
        }
    }

    private void OnGameTransition(EventParticipant a_participant, ClickerEvents a_event)
    {
        EnableButton(true);
    }
}
