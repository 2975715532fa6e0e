/*
 * Places a loading screen under the first Canvas found in the scene, stretches it vertically to
 * the canvas, and drives two Image fill bars from progress values. Initialize must run first so
 * the screen is parented and both bars start empty.
 */
using UnityEngine;
using UnityEngine.UI;

public class PatchingScreen : MonoBehaviour
{
    [SerializeField]
    private Image m_loadingBar1 = null;

    [SerializeField]
    private Image m_loadingBar2 = null;

    public void Initialize()
    {
        Canvas canvas = FindObjectOfType<Canvas>();
        if(!canvas)
        {
            return;
        }

        //Stretch to fit
        Transform myTransform = transform;
        myTransform.SetParent(canvas.transform);
        myTransform.localPosition = new Vector3(0.0f, 0.0f, -5.0f);
        RectTransform rt = myTransform as RectTransform;
        if (!rt)
        {
            // Layout is broken, no point in running the rest of this code
            return;
        }
        // Zeroing the vertical offsets pins the top and bottom edges to the canvas while keeping
        // the horizontal offsets as they were.
        rt.offsetMin = new Vector2(rt.offsetMin.x, 0.0f);
        rt.offsetMax = new Vector2(rt.offsetMax.x, 0.0f);

        SetProgress(0.0f);
        SetProgress(0.0f, true);
    }

    public void SetProgress(float a_progress, bool a_secondBar = false)
    {
        if(!a_secondBar)
        {
            m_loadingBar1.fillAmount = a_progress;
        }
        else
        {
            m_loadingBar2.fillAmount = a_progress;
        }
    }
}
