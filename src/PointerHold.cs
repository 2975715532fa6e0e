/*
 * Fires a hold event once a pointer has stayed down for HoldThreshold seconds and forwards every
 * pointer up with its event data. OnPointerDown resets the timer, Update accumulates unscaled time
 * and fires once per press by clearing m_pointerDown, and OnPointerUp stops the timer.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;

public class PointerHold : MonoBehaviour, IPointerDownHandler, IPointerUpHandler
{
    [System.Serializable]
    public class PointerUpEvent : UnityEvent<PointerEventData> { }

    #region Private Properties
    private bool m_pointerDown = false;
    private float m_holdDuration = 0f;
    #endregion

    #region Public Properties
    [SerializeField]
    protected float m_holdThreshold = 0.5f;
    [SerializeField]
    private UnityEvent m_onHold = new UnityEvent();
    [SerializeField]
    private PointerUpEvent m_onPointerUp = new PointerUpEvent();

    public float HoldThreshold
    {
        get { return m_holdThreshold; }
        set { m_holdThreshold = value; }
    }
    public UnityEvent OnHoldEvent
    {
        get { return m_onHold; }
    }
    public PointerUpEvent OnPointerUpEvent 
    { 
        get { return m_onPointerUp; } 
    }
    #endregion

    private void Update()
    {
        if (OnHoldEvent == null)
        {
            return;
        }

        if (!m_pointerDown)
        {
            return;
        }

        // Unscaled time keeps the threshold in real seconds even when Time.timeScale changes; at
        // 0.5 s and 60 fps the event fires around the 30th frame.
        m_holdDuration += Time.unscaledDeltaTime;
        if (m_holdDuration >= m_holdThreshold)
        {
            m_pointerDown = false;
            OnHoldEvent.Invoke();
        }
    }

    public void OnPointerDown(PointerEventData a_eventData)
    {
        m_pointerDown = true;
        m_holdDuration = 0f;
    }

    /// <summary>
    /// Forwarded whether or not the hold has already fired.
    /// </summary>
    public void OnPointerUp(PointerEventData a_eventData)
    {
        m_pointerDown = false;
        OnPointerUpEvent.Invoke(a_eventData);
    }
}
