/*
 * Pulses a UI element's scale to draw attention during a tutorial. Init records the starting scale
 * and finds the scroll view holding m_ObjectToCenter. It then starts playback and fires the begin
 * event. While playing, each LateUpdate advances a looping timer and scales the element between
 * the minimum and maximum along the curve. Stop restores the recorded scale and fires the end
 * event.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

public class TutorialHighlightAnimation : MonoBehaviour 
{
  [System.Serializable]
  // Using a subclass here with inheritance in order to mark this UnityEvent as serializable,
  //  so that it can be shown in the unity editor and be configurable.
  public class TutorialHighlightEvent : UnityEvent
  {}

  [SerializeField]
  protected int m_Offset = 130;

  [SerializeField]
  protected AnimationCurve m_ScaleCurve;

  /// <summary>
  /// Length in seconds of one pass along the curve; the timer wraps after it.
  /// </summary>
  [SerializeField]
  protected float m_CurveDuration;

  [SerializeField]
  protected float m_MinScale;

  [SerializeField]
  protected float m_MaxScale;

  [SerializeField]
  protected GameObject m_ObjectToCenter;

  [SerializeField]
  protected TutorialHighlightEvent m_onHighlightBeginEvent = null;

  [SerializeField]
  protected TutorialHighlightEvent m_onHighlightEndEvent = null;

  protected bool  m_Playing;
  protected float m_CurrentIntervalTime;
  protected Vector3 m_InitialScale;
  protected float m_ScaleFactor;
  protected GameObject m_gameObject;

  protected ScrollRect m_parentScrollRect;
  protected RectTransform m_ObjectToCenterContainerTransform;
  protected RectTransform m_ObjectToCenterTransform;
  protected RectTransform m_objectTransform;

  public void Init()
  {
    m_objectTransform = gameObject.GetComponent<RectTransform>();

    // The scale factor starts at 1, so the element keeps its recorded scale until the first
    // animation step.
    m_ScaleFactor = 1f;
    m_InitialScale = new Vector3(m_objectTransform.localScale.x,
                                 m_objectTransform.localScale.y,
                                 m_objectTransform.localScale.z);
    if( m_ObjectToCenter != null )
    {
      // Only the nearest ScrollRect above the object to center is kept; Play scrolls it.
      m_parentScrollRect = m_ObjectToCenter.GetComponentInParent<ScrollRect>();
    }

    Play();
    OnTutorialHighlightStart();
  }

  void LateUpdate()
  {
    if (!m_Playing)
      return;

    AnimationStep();
  }

  public void Play()
  {
    // Calling Play while already playing does nothing, so a running cycle is not reset.
    if ( !m_Playing )
    {
      if( m_parentScrollRect != null )
      {
        // Normalized (0, 1) scrolls the view to its top-left each time playback starts from
        // stopped.
        m_parentScrollRect.normalizedPosition = new Vector2( 0f, 1f );
      }

      m_CurrentIntervalTime = 0f;
      m_Playing = true;
      
    }

  }

  public void Stop()
  {
    m_Playing = false;
    // Stop called before Init skips the rescale, because the transform is not fetched yet.
    if ( m_objectTransform != null )
      m_objectTransform.localScale = new Vector3(m_InitialScale.x,
                                                 m_InitialScale.y,
                                                 m_InitialScale.z);

    OnTutorialHighlightEnd();
  }

  void AnimationStep()
  {
    // Update the timer
    m_CurrentIntervalTime += Time.deltaTime;
    // Subtracting instead of zeroing keeps the overshoot: with a 1-second duration and a time of
    // 1.1, the next sample is at 0.1.
    if( m_CurrentIntervalTime > m_CurveDuration )
      m_CurrentIntervalTime -= m_CurveDuration;

    // Samples the curve at the 0 to 1 fraction of the cycle and lerps between the minimum and
    // maximum scale. Mathf.Lerp clamps, so curve values outside 0 to 1 hold at the ends.
    m_ScaleFactor = Mathf.Lerp(m_MinScale, m_MaxScale, 
      m_ScaleCurve.Evaluate(m_CurrentIntervalTime / m_CurveDuration));

    // Scales every axis by the same factor from the recorded scale, so the element's proportions
    // are kept.
    if ( m_objectTransform != null )
      m_objectTransform.localScale = new Vector3(m_InitialScale.x * m_ScaleFactor,
                                                 m_InitialScale.y * m_ScaleFactor,
                                                 m_InitialScale.z * m_ScaleFactor);
  }

  private void OnTutorialHighlightStart()
  {
    if ( m_onHighlightBeginEvent != null )
    {
      m_onHighlightBeginEvent.Invoke();
    }
  }

  private void OnTutorialHighlightEnd()
  {
    if ( m_onHighlightEndEvent != null )
    {
      m_onHighlightEndEvent.Invoke();
    }
  }
}
