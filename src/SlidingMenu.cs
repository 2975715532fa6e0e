/*
 * Slides a RectTransform between a closed and an open local position, driven by a small state
 * machine stepped in Update. SlideOpen and SlideClosed play a sound and start a timed,
 * curve-shaped move; when it finishes, IsOpen flips and OnMenuOpen or OnMenuClose fires. A menu
 * set to start open waits out an auto-close delay and then closes itself.
 */
using UnityEngine;

public class SlidingMenu : MonoBehaviour
{
    // Callback Registration
    public delegate void MenuCallBack();
    public MenuCallBack OnMenuOpen;
    public MenuCallBack OnMenuClose;
    
    //Attributes
    [SerializeField]
    private Vector2 m_OpenPostion;
    [SerializeField]
    private Vector2 m_ClosedPostion;

    [SerializeField]
    private AnimationCurve m_SlideCurve;
    [SerializeField]
    private float m_DefaultSlideDuration;

    [SerializeField]
    private bool m_StartOpen;

    [SerializeField]
    private SpecificSoundGroup m_ExpandSndFX;
    [SerializeField]
    private SpecificSoundGroup m_CollapseSndFX;

    
    /// <summary>
    /// Fetched from this object in Start; every later state step writes its localPosition while
    /// keeping z.
    /// </summary>
    private RectTransform m_MyRectTransform;
    private SlideState m_currState;
    /// <summary>
    /// Seconds spent in the current state, reset to 0 on each state change.
    /// </summary>
    private float m_stateTime;

    [SerializeField]
    private float m_autoclosedelay=3f;

    //Public Properties
    public bool IsOpen { private set; get; }
    public bool IsClosed
    {
        get
        {
            return !IsOpen;
        }
    }


    // Use this for initialization
    private void Start()
    {
        m_MyRectTransform = gameObject.GetComponent<RectTransform>();
        // Starting open snaps to the open position and arms the auto-close countdown; starting
        // closed stays idle.
        if (m_StartOpen)
        {
            m_MyRectTransform.localPosition = new Vector3(m_OpenPostion.x, m_OpenPostion.y, m_MyRectTransform.localPosition.z);
            IsOpen = true;

            m_currState = SlideState.AutoClose;

        }
        else
        {
            m_currState = SlideState.None;
            IsOpen = false;
        }
        m_stateTime = 0f;

        //Preload Sound FX
        m_ExpandSndFX.Preload();
        m_CollapseSndFX.Preload();
    }

    // Update is called once per frame
    void Update()
    {
        switch (m_currState)
        {

            case SlideState.None:
                return;
            case SlideState.Opening:
                this.DoOpeningState();
                break;

            case SlideState.Closing:
                this.DoClosingState();
                break;
            case SlideState.AutoClose:
                this.DoAutoCloseState();
                break;

        }
    }

    private void DoOpeningState()
    {
        m_stateTime += Time.deltaTime;

        // Progress clamped to 0..1; example: a 0.5 second duration after 0.25 seconds gives 0.5,
        // which the curve maps before interpolating. A zero duration reaches 1 on the first frame
        // with a positive deltaTime.
        float value = Mathf.Clamp01(m_stateTime / m_DefaultSlideDuration);

        Vector3 newPos = Vector2.Lerp(m_ClosedPostion, m_OpenPostion, m_SlideCurve.Evaluate(value));

        m_MyRectTransform.localPosition = new Vector3(newPos.x, newPos.y, m_MyRectTransform.localPosition.z);

        if (value >= 1f)
        {
            // IsOpen changes only when the slide ends, so during opening the menu still counts as
            // closed.
            IsOpen = true;
            m_stateTime = 0f;

            m_currState = SlideState.None;

            //Notify anyone interested that the menu is now open
            if (OnMenuOpen != null)
                OnMenuOpen();
        }
    }

    private void DoClosingState()
    {
        m_stateTime += Time.deltaTime;

        float value = Mathf.Clamp01(m_stateTime / m_DefaultSlideDuration);

        Vector3 newPos = Vector2.Lerp(m_OpenPostion, m_ClosedPostion, m_SlideCurve.Evaluate(value));

        m_MyRectTransform.localPosition = new Vector3(newPos.x, newPos.y, m_MyRectTransform.localPosition.z);

        if (value >= 1f)
        {
            IsOpen = false;
            m_stateTime = 0f;

            m_currState = SlideState.None;

            //Notify anyone interested that the menu is now closed
            if (OnMenuClose != null)
                OnMenuClose();
        }
    }

    private void DoAutoCloseState()
    {
        m_stateTime += Time.deltaTime;
        // The menu stays at the open position until the delay passes, then begins closing with its
        // sound.
        if (m_stateTime >= m_autoclosedelay)
        {
            m_stateTime = 0f;
            this.SlideClosed();
        }
    }
    public void SlideClosed()
    {
        SlideClosed(true);
    }
    private void SlideClosed(bool a_playSound)
    {
        // While opening, IsOpen is still false, so this call is ignored; while closing, it
        // restarts the closing slide from the open position.
        if (IsOpen)
        {
            if (a_playSound)
            {
                m_CollapseSndFX.Play();
            }

            m_stateTime = 0f;
            m_currState = SlideState.Closing;
        }
    }

    public void SlideOpen()
    {
        // While closing or waiting to auto-close, IsOpen is still true, so this is ignored; during
        // an opening it restarts from the closed position.
        if (IsClosed)
        {
            m_ExpandSndFX.Play();

            m_stateTime = 0f;
            m_currState = SlideState.Opening;
        }
    }

    private void Toggle()
    {
        // Ignored while any state runs, including the auto-close wait.
        if (m_currState != SlideState.None)
            return;

        if (IsOpen)
        {
            SlideClosed(true);
        }
        else
        {
            SlideOpen();
        }
    }

    private enum SlideState
    {
        None,
        Opening,
        Closing,
        AutoClose
    }
}
