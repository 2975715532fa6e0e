using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;

/// <summary>
/// Turns a finished drag into at most one of four direction events. The drag must travel more than
/// m_MinSwipeDist pixels and faster than m_MinVelocity pixels per second.
/// </summary>
public class SwipeDetector : MonoBehaviour
{
    // This is the angle range where we consider swipes to be correct
    private const float m_AngleRange = 30;

    public UnityEngine.Events.UnityEvent m_OnSwipeRight;

    public UnityEngine.Events.UnityEvent m_OnSwipeLeft;

    public UnityEngine.Events.UnityEvent m_OnSwipeUp;

    public UnityEngine.Events.UnityEvent m_OnSwipeDown;

    public SpecificSoundGroup m_ExpandSndFX;
    public SpecificSoundGroup m_CollapseSndFX;

    // When a drag is detected, the starting position is stored here
    private Vector2 m_StartPosition;

    // And the time the drag began is stored here
    private float m_SwipeStartTime;

    // Minimal swipe distance to register as swipe
    [SerializeField]
    protected float m_MinSwipeDist = 50f;

    // Minimal swipe velocity
    [SerializeField]
    protected float m_MinVelocity = 70f;

    private readonly Vector2 m_XAxis = new Vector2(1, 0);
    private readonly Vector2 m_YAxis = new Vector2(0, 1);

    private void LeftRightCheck(Vector2 a_swipeVector)
    {
        // The vector is normalized before this call, so the dot product is the cosine of the angle
        // to the X axis, in -1..1, which Acos accepts.
        float _cos = Vector2.Dot(a_swipeVector, m_XAxis);

        // To convert cos() to angle, we need to take acos() from it (and convert from radians to degrees as well)
        _cos = Mathf.Acos(_cos) * Mathf.Rad2Deg;

        // We want to see if the swipe was mainly toward right or left, so we also check if angle is less than 30 or more than 180-30 (to separate both directions)
        if (_cos < m_AngleRange)
        {
            // A swipe that points within 30 degrees of +X is a right swipe. With a 30 degree
            // range, a 45 degree diagonal falls outside both axis checks and fires nothing.
            OnSwipeRight();
        }
        else if ((180f - _cos) < m_AngleRange)
        {
            // An angle of 150 to 180 degrees means the swipe points within 30 degrees of -X.
            OnSwipeLeft();
        }
    }

    private void TopBottomCheck(Vector2 a_swipeVector)
    {
        // We actually do the same check as in previous condition, but we compare the swipe vector with Vector2(0,1) and calculate its angle from it 
        float _cos = Vector2.Dot(a_swipeVector, m_YAxis);
        // Screen Y grows upward, so an angle near 0 to +Y is an upward swipe.
        _cos = Mathf.Acos(_cos) * Mathf.Rad2Deg;

        if (_cos < m_AngleRange)
        {
            OnSwipeTop();
        }
        else if ((180f - _cos) < m_AngleRange)
        {
            OnSwipeBottom();
        }
    }

    // Events
    private void OnSwipeLeft()
    {
        m_OnSwipeLeft.Invoke();
    }

    private void OnSwipeRight()
    {
        m_OnSwipeRight.Invoke();
    }

    private void OnSwipeTop()
    {
        m_OnSwipeUp.Invoke();
    }

    private void OnSwipeBottom()
    {
        m_OnSwipeDown.Invoke();
    }


    /// <summary>
    /// Assigned to ~EventTrigger~ Begin Drag
    /// </summary>
    /// <param name="a_data"></param>
    public void OnDragBegin(BaseEventData a_data)
    {
        // Only pointer events carry a screen position. Other event data is ignored, and the stored
        // start is kept.
        PointerEventData _data = a_data as PointerEventData;
        if (_data == null)
        {
            return;
        }

        this.m_StartPosition = _data.position;
        this.m_SwipeStartTime = Time.time;
    }


    /// <summary>
    /// Assigned to ~EventTrigger~ End Drag
    /// </summary>
    /// <param name="a_data"></param>
    public void OnDragEnd(BaseEventData a_data)
    {
        PointerEventData _data = a_data as PointerEventData;
        if (_data == null)
        {
            return;
        }

        // We need to know how much time passed during the drag
        float _deltaTime = Time.time - this.m_SwipeStartTime;

        // We need to known the final position (screen coordinates)
        Vector2 _endPos = _data.position;

        // and the swipe vector (that is final position minus begin position)
        Vector2 _swipeVector = _endPos - this.m_StartPosition;

        // And we are calculating the swipe velocity here
        float _velocity = _swipeVector.magnitude / _deltaTime;

        // Now the actuall check if swipe is valid
        if (_velocity > this.m_MinVelocity && _swipeVector.magnitude > this.m_MinSwipeDist)
        {
            // To calculate it properly we will need to normalize it
            _swipeVector.Normalize();
            // Both checks run on every swipe. Their 30 degree windows cannot overlap, so at most
            // one event fires.
            LeftRightCheck(_swipeVector);
            TopBottomCheck(_swipeVector);

            return;
        }
    }
}
