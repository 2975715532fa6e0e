/*
 * Draws one participant's marker on the time gate tracker. It holds the participant data, shows a
 * score label and an arrow, and slides vertically to the y position the tracker gives it.
 * ChangePosition stores the target and starts at most one coroutine, which reads the target every
 * frame. A new call during motion therefore retargets the running move instead of starting
 * another.
 */
using System.Collections;
using UnityEngine;
using Platform.Utility;
using ZenvaTor;
using Platform.Login.AuthV1;
using UnityEngine.UI;

public class TimeGateTrackerEntry : PlayerAvatarItem
{
    [SerializeField] private GameObject m_visualParent;
    [SerializeField] private GameObject m_arrowRight;
    [SerializeField] private GameObject m_arrowLeft;
    [SerializeField] private Text m_scoreText;
    [SerializeField] private float m_moveTime = 1.0f;

    /// <summary>
    /// Filled on first access by RectTrans and reused after that.
    /// </summary>
    private RectTransform m_rect;
    private TimeGateParticipantData m_participant;

    private float m_endYPosition;
    private Coroutine m_changePositionRoutine;

    //Getters

    public TimeGateParticipantData Participant
    {
        get { return m_participant; }
    }

    public RectTransform RectTrans
    {
        get
        {
            if (m_rect == null)
            {
                m_rect = GetComponent<RectTransform>();
            }

            return m_rect;
        }
    }

    /// <summary>
    /// Both score getters return 0 when there is no participant, so such a marker ranks at the
    /// bottom.
    /// </summary>
    public int BestStreak
    {
        get
        {
            if (Participant == null)
            {
                return 0;
            }

            return Participant.BestKillStreak;
        }
    }

    public int TotalScore
    {
        get
        {
            if (Participant == null)
            {
                return 0;
            }

            return Participant.TotalKills;
        }
    }

    //===============================================================================

    //Public

    public void ChangePosition(float a_newYPosition, bool a_animate)
    {
        m_endYPosition = a_newYPosition;

        // A routine with nothing to move ends inside StartCoroutine and would leave its handle set.
        if (m_changePositionRoutine == null && !Mathf.Approximately(RectTrans.anchoredPosition.y, m_endYPosition))
        {
            // Called by the tracker on every position update, often with the same value. When
            // already at the target, no routine starts.
            m_changePositionRoutine = StartCoroutine(ChangePositionRoutine(a_animate));
        }
    }

    protected override void OnDisable()
    {
        // Unity stops coroutines when the object is deactivated, so the handle is cleared here.
        m_changePositionRoutine = null;
        base.OnDisable();
    }

    IEnumerator ChangePositionRoutine(bool a_animate)
    {
        float startTime = Time.time;

        while (!Mathf.Approximately(RectTrans.anchoredPosition.y, m_endYPosition))
        {
            if (a_animate)
            {
                //Lerp amount based on time values
                float per = Mathf.Clamp01((Time.time - startTime)/ m_moveTime);
                Vector2 anchorYPos = RectTrans.anchoredPosition;

                // The same ease-out as the fill meter: with m_moveTime 1, at 0.5 s the marker
                // covers half of the remaining gap, and it reaches the target by 1 s.
                float moveYPos = Mathf.Lerp(anchorYPos.y, m_endYPosition, per);

                RectTrans.anchoredPosition = new Vector2(RectTrans.anchoredPosition.x, moveYPos);
            }
            else
            {
                RectTrans.anchoredPosition = new Vector2(RectTrans.anchoredPosition.x, m_endYPosition);
            }

            yield return null;
        }

        // Clearing the handle lets the next ChangePosition start a new move.
        m_changePositionRoutine = null;
    }

    public void SetArrowDirection(bool a_right)
    {
        if (m_arrowRight != null)
        {
            m_arrowRight.SetActive(a_right);
        }

        if (m_arrowLeft != null)
        {
            m_arrowLeft.SetActive(!a_right);
        }
    }

    public void UpdateScore(int a_score)
    {
        if (m_scoreText != null)
        {
            m_scoreText.text = a_score.ToString();
        }
    }

    /// <summary>
    /// Toggles only m_visualParent, which the tracker uses to hide the top player's marker while
    /// its avatar sits in the badge.
    /// </summary>
    public void SetEntryEnabled(bool a_enabled, bool a_animate)
    {
        if (m_visualParent != null)
        {
            m_visualParent.SetActive(a_enabled);
        }
    }

    public void SetParticipant(TimeGateParticipantData a_participant)
    {
        m_participant = a_participant;

        // Passes the handle ID to the base avatar item, which supplies the avatar the tracker
        // copies into the top-player badge.
        InitializeAvatarItem(a_participant.m_userHandleID);
    }
}
