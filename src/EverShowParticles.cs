/*
 * Hides the listed particle effects while a modal popup is open and shows them again when it
 * closes. It does this through two client events registered in Start and removed in OnDestroy.
 * Each handler passes every listed object's transform to GameUtils.ShowParticleFX.
 */
using UnityEngine;
using System.Collections.Generic;

public class EverShowParticles : MonoBehaviour
{
    #region Vars
    [SerializeField]
    private List<GameObject> m_particleFX;
    #endregion

    #region Monobehaviors
    private void Start()
    {
        // Uses GameClient.Instance directly, so the client must exist by Start; OnDestroy checks
        // for it first.
        GameClient.Instance.ClientEventManager.RegisterForEvent(ClickerEvents.EVENT_ON_OPEN_MODAL_POPUP, DisableFX);
        GameClient.Instance.ClientEventManager.RegisterForEvent(ClickerEvents.EVENT_ON_EXIT_MODAL_POPUP, EnableFX);
    }

    private void OnDestroy()
    {
        if (GameClient.HasInstance)
        {
            if (GameClient.Instance.ClientEventManager != null)
            {
                GameClient.Instance.ClientEventManager.UnregisterEvent(ClickerEvents.EVENT_ON_OPEN_MODAL_POPUP, DisableFX);
                GameClient.Instance.ClientEventManager.UnregisterEvent(ClickerEvents.EVENT_ON_EXIT_MODAL_POPUP, EnableFX);
            }
        }
    }
    #endregion

    #region Functions
    private void DisableFX(EventParticipant a_participant, ClickerEvents a_event)
    {
        for (int i = 0; i < m_particleFX.Count; ++i)
        {
            // Every entry in m_particleFX is dereferenced, so a null list slot throws here.
            GameUtils.ShowParticleFX(false, m_particleFX[i].transform);
        }
    }

    private void EnableFX(EventParticipant a_participant, ClickerEvents a_event)
    {
        for (int i = 0; i < m_particleFX.Count; ++i)
        {
            GameUtils.ShowParticleFX(true, m_particleFX[i].transform);
        }
    }
    #endregion
}
