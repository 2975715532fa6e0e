/*
 * Centres one item of a list on a centring point by easing a scrolling panel, and steps the
 * selected index with horizontal swipes. Init stores the items and index and schedules
 * UpdatePositions on a named timer. OnDragBegin and OnDragEnd take pointer events and may step
 * m_currentIndex through OnSwipeLeft or OnSwipeRight. They then call UpdatePositions, which
 * records start and target panel positions and sets m_moving. Update then advances m_dt each
 * frame, and LerpToTarget eases the panel along the set axis until LERPTIME has passed.
 */
#region

using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

#endregion

public class IndexedScroller : MonoBehaviour
{
    private enum Orientation
    {
        VERTICAL,
        HORIZONTAL
    }

    public delegate void ChangeEvent(int a_itemindex);

    /// <summary>
    /// Tolerance in degrees around the positive or negative X direction within which a fast swipe
    /// counts as right or left.
    /// </summary>
    private const float m_AngleRange = 30;
    private readonly Vector2 m_XAxis = new Vector2(1, 0);
    /// <summary>
    /// Start of the current ease as an anchoredPosition value on the active axis; UpdatePositions
    /// sets it and m_targetAxisPosition together.
    /// </summary>
    private float m_currentAxisPosition;
    private int m_currentIndex;
    /// <summary>
    /// Seconds elapsed in the current ease; Update resets it to 0 on any frame spent dragging or
    /// idle, so each new ease starts at the beginning of the curve.
    /// </summary>
    private float m_dt;
    private bool m_dragging;
    private List<Transform> m_ListObjects;
    private bool m_moving;
    private float m_SwipeStartTime;
    private float m_targetAxisPosition;
    private Vector2 m_StartPosition;
    [SerializeField] private Orientation m_Orientation;
    [SerializeField] private RectTransform m_CenteringPoint;
    [SerializeField] private int m_visabilityrange;
    [SerializeField] private RectTransform m_scrollingPanel;
    [SerializeField] private ScrollRect m_scrollingRect;
    [SerializeField] private float LERPTIME = 0.3f;
    [SerializeField] protected float m_MinSwipeDist = 50;
    [SerializeField] protected float m_MinVelocity = 70;
    [SerializeField] private AnimationCurve m_LerpCurve;
    [SerializeField] public ChangeEvent m_OnChangeEvent;

    private void Start()
    {
        m_dragging = false;
        m_moving = false;
        m_CenteringPoint.gameObject.SetActive(false);
    }

    public void OnDisable()
    {
        Runnable.Cancel("IS:UpdatePositions");
    }

    public void Init(List<Transform> a_ItemList, int a_currentIndex)
    {
        m_currentIndex = a_currentIndex;
        m_ListObjects = a_ItemList;
        // Cancelling the same-named timer first means repeated Init calls leave a single pending
        // UpdatePositions.
        Runnable.Cancel("IS:UpdatePositions");
        GameUtils.AddTimer(UpdatePositions, "IS:UpdatePositions", Time.fixedDeltaTime, false);
    }

    /// <summary>
    /// Signed distance the panel must move on the active axis to put item a_index on the centring
    /// point. Example: centre x 0, item x 300, panel x -100 gives 0 - (300 - 100) = -200.
    /// </summary>
    private float DistanceFromTargetToItemAtIndex(int a_index)
    {
        var ItemPos = m_ListObjects[a_index] as RectTransform;
        float distanceFromTarget;
        if (m_Orientation == Orientation.HORIZONTAL)
        {
            distanceFromTarget = m_CenteringPoint.localPosition.x -
                                 (ItemPos.localPosition.x + m_scrollingPanel.localPosition.x);
        }
        else
        {
            distanceFromTarget = m_CenteringPoint.localPosition.y -
                                 (ItemPos.localPosition.y + m_scrollingPanel.localPosition.y);
        }

        return distanceFromTarget;
    }

    private void Update()
    {
        if (!m_dragging && m_moving)
        {
            m_dt += Time.deltaTime;
            LerpToTarget();
        }
        else
        {
            m_dt = 0f;
        }
    }

    public void LerpToTarget()
    {
        if (!m_moving)
        {
            return;
        }

        // Clamping makes m_dt equal LERPTIME exactly once time runs out, which lets the equality
        // test below end the ease.
        m_dt = m_dt > LERPTIME ? LERPTIME : m_dt;
        // With LERPTIME 0.3 and m_dt 0.15, the curve is sampled at 0.5; Mathf.Lerp clamps the
        // resulting blend to 0..1.
        var result = Mathf.Lerp(m_currentAxisPosition, m_targetAxisPosition, m_LerpCurve.Evaluate(m_dt / LERPTIME));
        if (m_Orientation == Orientation.HORIZONTAL)
        {
            m_scrollingPanel.anchoredPosition = new Vector2(result, m_scrollingPanel.anchoredPosition.y);
        }
        else
        {
            m_scrollingPanel.anchoredPosition = new Vector2(m_scrollingPanel.anchoredPosition.x, result);
        }

        if (m_dt == LERPTIME)
        {
            m_moving = false;
        }
    }

    public void OnDragBegin(BaseEventData a_data)
    {
        var l_eventData = a_data as PointerEventData;
        if (l_eventData == null)
        {
            return;
        }

        m_StartPosition = l_eventData.position;
        m_SwipeStartTime = Time.time;
        m_dragging = true;
    }

    public void OnDragEnd(BaseEventData a_data)
    {
        var l_eventData = a_data as PointerEventData;
        if (l_eventData == null)
        {
            return;
        }

        var swipeDuration = Time.time - m_SwipeStartTime;
        var endPos = l_eventData.position;
        var swipeDelta = endPos - m_StartPosition;
        // Both the speed and the distance must exceed their minimums. Example: a (100, 20) swipe
        // over 0.2 s is about 102 units at about 510 per second, passing the defaults of 50 and
        // 70.
        var velocity = swipeDelta.magnitude / swipeDuration;
        if (velocity > m_MinVelocity && swipeDelta.magnitude > m_MinSwipeDist)
        {
            swipeDelta.Normalize();
            // The acos of the dot product with the unit X axis gives an angle from +X of 0 to 180
            // degrees; the (100, 20) swipe gives about 11. Only the X axis is tested, whatever
            // m_Orientation is.
            var angle = Vector2.Dot(swipeDelta, m_XAxis);
            angle = Mathf.Acos(angle) * Mathf.Rad2Deg;
            // A rightward motion steps back one index and a leftward one steps forward; angles
            // between the two cones change nothing.
            if (angle < m_AngleRange)
            {
                OnSwipeRight();
            }
            else if (180 - angle < m_AngleRange)
            {
                OnSwipeLeft();
            }
        }

        // Runs at the end of every pointer drag, so a slow or short drag still eases the panel
        // back onto the current item.
        UpdatePositions();
    }

    /// <summary>
    /// Sets the target so the panel ends up centring m_currentIndex, measured from its current
    /// position. StopMovement cancels ScrollRect inertia so it does not fight the ease.
    /// </summary>
    private void UpdatePositions()
    {
        var distanceFromTarget = DistanceFromTargetToItemAtIndex(m_currentIndex);
        m_currentAxisPosition = m_Orientation == Orientation.HORIZONTAL
            ? m_scrollingPanel.anchoredPosition.x
            : m_scrollingPanel.anchoredPosition.y;
        m_targetAxisPosition = m_currentAxisPosition + distanceFromTarget;
        m_scrollingRect.StopMovement();
        m_dragging = false;
        m_moving = true;
    }

    private void OnSwipeLeft()
    {
        if (m_currentIndex >= m_ListObjects.CountOrZero() - 1)
        {
            return;
        }


        var whatsnext = m_ListObjects[m_currentIndex + 1];
        // Swiping forward stops before a null or inactive next item.
        if (whatsnext == null || !whatsnext.gameObject.activeSelf)
        {
            return;
        }

        m_currentIndex++;

        if (m_OnChangeEvent != null)
        {
            m_OnChangeEvent.Invoke(m_currentIndex);
        }
    }

    private void OnSwipeRight()
    {
        if (m_currentIndex <= 0)
        {
            return;
        }

        m_currentIndex--;
        if (m_OnChangeEvent != null)
        {
            m_OnChangeEvent.Invoke(m_currentIndex);
        }
    }
}
