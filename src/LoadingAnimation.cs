using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The spinner shown while the game waits on a request. There is one at a time: Display puts it
/// under the given parent (the canvas when none) and fades it in; Close fades it out, or removes it
/// at once.
/// </summary>
public class LoadingAnimation : MonoBehaviour
{
    private const float FADE_SECONDS = 0.5f;
    private const float DEGREES_PER_SECOND = 360f;

    private static LoadingAnimation sm_instance;

    private CanvasGroup m_group;
    private bool m_closing;

    public static void Display(Transform a_parent)
    {
        if (sm_instance == null)
        {
            GameObject spinner = new GameObject("LoadingAnimation", typeof(RectTransform));
            spinner.AddComponent<Image>();
            sm_instance = spinner.AddComponent<LoadingAnimation>();
            sm_instance.m_group = spinner.AddComponent<CanvasGroup>();
            sm_instance.m_group.alpha = 0f;
        }

        if (a_parent == null)
        {
            Canvas canvas = FindObjectOfType<Canvas>();
            a_parent = (canvas != null) ? canvas.transform : null;
        }
        sm_instance.transform.SetParent(a_parent, false);
        sm_instance.transform.SetAsLastSibling();
        sm_instance.m_closing = false;
    }

    public static void Close(bool a_immediate = true)
    {
        if (sm_instance == null)
        {
            return;
        }

        if (a_immediate)
        {
            Destroy(sm_instance.gameObject);
            sm_instance = null;
        }
        else
        {
            sm_instance.m_closing = true;
        }
    }

    private void Update()
    {
        transform.Rotate(new Vector3(0f, 0f, -DEGREES_PER_SECOND * Time.unscaledDeltaTime));

        float step = Time.unscaledDeltaTime / FADE_SECONDS;
        m_group.alpha = Mathf.Clamp01(m_group.alpha + (m_closing ? -step : step));
        if (m_closing && m_group.alpha <= 0f)
        {
            if (sm_instance == this)
            {
                sm_instance = null;
            }
            Destroy(gameObject);
        }
    }

    private void OnDestroy()
    {
        if (sm_instance == this)
        {
            sm_instance = null;
        }
    }
}
