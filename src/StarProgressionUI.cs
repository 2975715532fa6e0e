/*
 * Shows how many levels remain before the Time Devourer spawns and hides a tear particle effect
 * while a modal popup is open. Start subscribes DisableFX and EnableFX to the popup open and exit
 * events, and OnDestroy removes those same handlers. OnEnable fills in the count unless the game
 * is already in the modal popup state.
 */
using UnityEngine;
using Platform.Utility;

/// <summary>
/// StarProgressionUI.
/// Control for the Time Devourer progress UI
/// </summary>
public class StarProgressionUI : MonoBehaviour
{
    [SerializeField]
    protected LocalizedText m_progressText;

    [SerializeField]
    private GameObject m_tearFX;

    private void Start()
    {
		MonoSingleton<GameClient>.Instance.ClientEventManager.RegisterForEvent(ClickerEvents.EVENT_ON_OPEN_MODAL_POPUP, DisableFX);
        MonoSingleton<GameClient>.Instance.ClientEventManager.RegisterForEvent(ClickerEvents.EVENT_ON_EXIT_MODAL_POPUP, EnableFX);
    }

    void OnDestroy()
    {
        // Checking HasInstance first lets teardown skip unregistering once the client singleton is
        // gone.
        if(MonoSingleton<GameClient>.HasInstance && MonoSingleton<GameClient>.Instance.ClientEventManager != null)
        {
			MonoSingleton<GameClient>.Instance.ClientEventManager.UnregisterEvent(ClickerEvents.EVENT_ON_OPEN_MODAL_POPUP, DisableFX);
            MonoSingleton<GameClient>.Instance.ClientEventManager.UnregisterEvent(ClickerEvents.EVENT_ON_EXIT_MODAL_POPUP, EnableFX);
        }
    }

    void OnEnable()
    {
        if(m_progressText != null && !Game.instance.StateMachine.IsInState(Game.Keys.MODAL_POPUP))
        {
            // The current level counts as one still to play: with spawn level 50 and current level
            // 48, this gives 50 - 47 = 3.
            long amount = GlobalStats.TimeDevourerSpawnLevel - (GlobalStats.CurrentLevel - 1);
            var block = new L10N.MadlibBlock();
            block.AddArg("Amount", amount);
            m_progressText.m_madLibs = block;
            m_progressText.RefreshText();
        }
        else
        {
            // Null and EVENT_NONE are enough here because DisableFX ignores both arguments.
            DisableFX(null, ClickerEvents.EVENT_NONE);
        }
    }
	
    private void DisableFX(EventParticipant a_participant, ClickerEvents a_event)
    {
        GameUtils.ShowParticleFX(false, m_tearFX.transform);
    }

    private void EnableFX(EventParticipant a_participant, ClickerEvents a_event)
    {
        GameUtils.ShowParticleFX(true, m_tearFX.transform);
    }
}
