/*
 * Shows a short kill-count results popup after a time gate session, then tears itself down on
 * timers. Init records the gate, enters the modal popup state and schedules CleanUp five seconds
 * later. CleanUp waits while the animator's object still has an Animation component. It then
 * either closes the popup or, for a finished gate, swaps in a completion banner that
 * SessionCompleteCleanUp removes three seconds later.
 */
using UnityEngine;
using UnityEngine.UI;
using Platform.Utility;

public class TimeGateSessionResults : MonoBehaviour 
{
    private const int TIME_GATE_COMPLETED_TID = 1223789347;
    private const int ENEMIES_DEFEATED_TID = 1857102206;
    public const string SUBSYSTEM = "TimeGateSessionResults";
    
    [SerializeField] private UnityEngine.UI.Text m_sessionKillText;
    [SerializeField] private Animator m_resultsAnimator;
    [SerializeField] GenericSoundGroup m_openSound;
    
    private TimeGateInstance m_timeGate;
    private GameObject m_sessionCompleteBanner;
    private static TimeGateSessionResults m_instance = null;
    private bool m_resumeGameWhenFinished = false;

    public static TimeGateSessionResults Create(Transform a_parent)
    {
        // Reuses the existing instance when one exists and only reparents it.
        if (m_instance == null)
        {
            m_instance = AssetFactory.Instance().InstantiateComponent<TimeGateSessionResults>(ENEMIES_DEFEATED_TID);
        }
        EverUIUtils.SetParent(m_instance.GetComponent<RectTransform>(), a_parent);
        return m_instance;
    }
    
    public void Init(TimeGateInstance a_timeGate)
    {
        m_timeGate = a_timeGate;
        m_sessionKillText.text = m_timeGate.KillsInLastSession.ToString();
        if (m_openSound != null)
        {
            m_openSound.Play();
        }
        
        GameUtils.AddTimer(CleanUp, "TGSR:CleanUp", 5.0f);

        // The unfinished path closes the modal state again only when no modal popup was already
        // open here.
        if (!Game.instance.ModalPopupOpen)
            m_resumeGameWhenFinished = true;
        
        Game.instance.StateMachine.Post(Game.Events.MODAL_POPUP);
    }    

    private void CleanUp()
    {
        if (m_resultsAnimator.GetComponent<Animation>() != null)
        {
            // Retries once a second until that component is gone.
            GameUtils.AddTimer(CleanUp, "TGSR:CleanUp", 1.0f);
            return;
        }

        if (!m_timeGate.IsFinished)
        {
            if (m_resumeGameWhenFinished)
            {
                Game.instance.ModalPopupClosed();
                m_resumeGameWhenFinished = false;
            }
            
            Destroy(m_instance.gameObject);
            return;
        }

        m_sessionCompleteBanner = AssetFactory.Instance().InstantiateAsset(TIME_GATE_COMPLETED_TID);
        // The banner gets the popup's parent and is destroyed separately in
        // SessionCompleteCleanUp.
        EverUIUtils.SetParent(m_sessionCompleteBanner.GetComponent<RectTransform>(), m_instance.transform.parent);
        m_sessionCompleteBanner.GetComponentInChildren<Animator>().SetBool("Play", true);
        Game.PlaySoundByName("Level_Complete", Game.GenericSoundBankID, null);
        GameUtils.AddTimer(SessionCompleteCleanUp, "TGSR:SessionCompleteCleanUp", 3.0f);
    }

    private void SessionCompleteCleanUp()
    {
        // Closes the modal state whether or not this popup opened it.
        Game.instance.ModalPopupClosed();
        Destroy(m_instance.gameObject);
        Destroy(m_sessionCompleteBanner);
    }
}
