using UnityEngine;
using Platform;

/// <summary>
/// requires the LineRenderer because we're limiting the 
/// modification of widths to one component
/// </summary>
[RequireComponent(typeof(LineRenderer))]
public class LineRendererWrapper : MonoBehaviour {

    /// <summary>
    /// LineRenderer component (for convenience)
    /// </summary>
    public LineRenderer LineRenderer { get;set; }

    //UI Properties
    /// <summary>
    /// the start width of the line
    /// </summary>
    public float m_startWidth = 0;

    /// <summary>
    /// the end width of the line
    /// </summary>
    public float m_endWidth = 0;

    /// <summary>
    /// Widths last applied through SetWidth. They stay 0 until LineRenderer is found.
    /// </summary>
    public float CurrentStartWidth { get; set; }
    public float CurrentEndWidth { get; set; }

    void Start()
    {
        LineRenderer = gameObject.GetComponent<LineRenderer>();
        // Applies the inspector widths once the component has been found.
        Reset();
    }

    /// <summary>
    /// Sets the width of the line renderer
    /// </summary>
    public void SetWidth(float a_startWidth, float a_endWidth)
    {
        // Does nothing before Start assigns LineRenderer, and the Current values are then left
        // unchanged.
        if(LineRenderer)
        {
            LineRenderer.SetWidth(a_startWidth, a_endWidth);
            CurrentStartWidth = a_startWidth;
            CurrentEndWidth = a_endWidth;
        }
    }

    /// <summary>
    /// Resets the width of the LineRenderer to the the specified width from the editor.
    /// </summary>
    public void Reset()
    {
        SetWidth(m_startWidth, m_endWidth);
    }
}
