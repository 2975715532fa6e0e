/*
 * Fades a CanvasGroup by the scroll position of a ScrollRect. OnValueChanged takes one axis of the
 * normalized position, optionally inverted, multiplies it by the chosen factor and clamps the
 * product to 0..1 as the alpha. Start subscribes to the ScrollRect's value change and OnDestroy
 * unsubscribes. OnEnable and UpdateValue recompute the alpha from the current position.
 */
using Platform.Logging;
using UnityEngine;
using UnityEngine.UI;

using Logger = Platform.Logging.Logger;

public class GradientListBehavior : MonoBehaviour
{
    public const string SUBSYSTEM = "GradientListBehavior";

    public enum ScrollDirection
    {
        Vertical,
        Horizontal
    }

    public enum AlphaMultiplier
    {
        None,
        Scalar,
        ChildCount
    }

    [SerializeField]
    [Tooltip("ScrollRect to watch for the value change and base the alpha on")]
    private ScrollRect m_scrollRect;
    [Tooltip("CanvasGroup to change the alpha of based on the ScrollRect")]
    [SerializeField]
    private CanvasGroup m_canvasGroup;

    [Header("Scroll Direction")]
    [SerializeField]
    [Tooltip("Direction to listen to on the ScrollRect")]
    private ScrollDirection m_scrollDirection;
    [SerializeField]
    [Tooltip("Inverts the scroll value, allowing you to place gradients at top/bottom/left/right")]
    private bool m_invertValue;
    [Tooltip("Minimum number of entries needed to show the gradient")]
    [SerializeField]
    private int m_minEntriesNeededToShow = 3;

    [Header("Multiplier")]
    [SerializeField]
    [Tooltip("Determines how we multiple the ScrollRect percentage value")]
    private AlphaMultiplier m_alphaMultiplier = AlphaMultiplier.ChildCount;
    [Tooltip("AlphaMultiplier.Scalar uses this value as it's multiplier")]
    [SerializeField]
    private float m_alphaScalar = 1f;

    void Start()
    {
        if (m_scrollRect == null)
        {
            Logger.LogError(SUBSYSTEM, "ScrollRect is not set. Cannot add listener - " + this);
        }

        if (m_canvasGroup == null)
        {
            Logger.LogError(SUBSYSTEM, "CanvasGroup is not set. No gradient to update - " + this);
        }

        if (m_scrollRect != null)
        {
            m_scrollRect.onValueChanged.AddListener(OnValueChanged);

            // Only logs the mismatch; the listener stays attached even when the chosen axis cannot
            // scroll.
            if ((m_scrollDirection == ScrollDirection.Vertical && !m_scrollRect.vertical)
                || (m_scrollDirection == ScrollDirection.Horizontal && !m_scrollRect.horizontal))
            {
                Logger.LogError(SUBSYSTEM, string.Format("Gradient is based on Direction[{0}] but ScrollRect[{1}] does not change in that direction", m_scrollDirection, m_scrollRect));
            }
        }
    }

    private void OnEnable()
    {
        // On the first enable this runs before Start, so it sets the initial alpha before the
        // listener is added.
        UpdateValue();
    }

    void OnDestroy()
    {
        if (m_scrollRect != null)
        {
            m_scrollRect.onValueChanged.RemoveListener(OnValueChanged);
        }
    }

    public void UpdateValue()
    {
        if (m_scrollRect != null)
        {
            OnValueChanged(m_scrollRect.normalizedPosition);
        }
    }

    public void OnValueChanged(Vector2 a_value)
    {
        if (m_canvasGroup == null || m_scrollRect == null)
        {
            return;
        }

        float scrollValue;
        // With no content, or fewer children than m_minEntriesNeededToShow, the alpha is forced to
        // 0 whatever the position.
        if (m_scrollRect.content == null || 
            m_scrollRect.content.childCount < m_minEntriesNeededToShow)
        {
            scrollValue = 0f;
        }
        else
        {
            switch (m_scrollDirection)
            {
                case ScrollDirection.Vertical:
                    // Unity's vertical normalized position is 1 at the top and 0 at the bottom;
                    // inverting turns 0.2 into 0.8.
                    scrollValue = m_invertValue ? 1f - a_value.y : a_value.y;
                    break;

                case ScrollDirection.Horizontal:
                    scrollValue = m_invertValue ? 1f - a_value.x : a_value.x;
                    break;

                default:
                    scrollValue = 0f;
                    break;
            }
        }
        

        float multiplier = 1f;
        switch (m_alphaMultiplier)
        {
            case AlphaMultiplier.ChildCount:
                if (m_scrollRect != null && m_scrollRect.content != null)
                {
                    // Multiplying by childCount - 1 makes the fade finish early in the scroll:
                    // with 5 children, a position of 0.1 gives alpha 0.4, and any position from
                    // 0.25 up gives 1.
                    multiplier = m_scrollRect.content.childCount - 1;
                }
                break;

            case AlphaMultiplier.Scalar:
                multiplier = m_alphaScalar;
                break;

            case AlphaMultiplier.None:
            default:
                multiplier = 1f;
                break;
        }

        // A negative product, such as from a negative scalar, clamps to an alpha of 0.
        m_canvasGroup.alpha = Mathf.Clamp01(scrollValue * multiplier);
    }
}
