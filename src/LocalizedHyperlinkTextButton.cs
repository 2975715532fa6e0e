using UnityEngine;
using System;
using System.Collections.Generic;
using UnityEngine.UI;

/// <summary>
/// Button covering a hyperlink inside a LocalizedHyperlinkText; only taps on the hyperlink's regions are accepted.
/// </summary>
[RequireComponent(typeof(RectTransform))]
[RequireComponent(typeof(CanvasRenderer))]
[RequireComponent(typeof(Image))]
[Serializable]
public class LocalizedHyperlinkTextButton : Button, ICanvasRaycastFilter
{
    #region Public Properties

    /// <summary>
    /// Gets or sets the URL string.
    /// </summary>
    /// <value>The URL string.</value>
    public string UrlString { get; set; }

    /// <summary>
    /// TargetText is the referenced text object that the hyperlink links to.  Needed to easily reference the text object instead of having to use
    /// GetComponentInParent() which is slow.
    /// </summary>
    public LocalizedHyperlinkText TargetText { get; set; }

    #endregion


    #region Unity Lifecycle Methods

    protected override void Start()
    {
        base.Start();
        // Overwrites any value assigned before Start, so the property is always the nearest
        // LocalizedHyperlinkText above this object, or null if none exists.
        TargetText = GetComponentInParent<LocalizedHyperlinkText>();
    }

    #endregion


    #region Public Interface Methods

    // This function locates the parent LocalizedHyperlinkText object and determines if the tapped point is valid for the hyperlink.
    public bool IsRaycastLocationValid(Vector2 a_screenPoint, Camera eventCamera)
    {
        // No text field? Can't detect anything.
        if (TargetText == null)
        {
            return false;
        }

        // This hyperlink does not refer to a visual object in the text, so it's not a valid tap location.
        if(!TargetText.AreaForClass.ContainsKey(this.name))
        {
            // Deactivating stops further raycasts from reaching this button until something
            // re-enables it.
            gameObject.SetActive(false);
            return false;
        }

        // Convert to a pixel space based local point inside the bounds of the hyperlink text object.
        RectTransform rectTransform = TargetText.rectTransform;
        Vector2 localpoint;
        // The return value is ignored; localpoint is tested against the regions even when the
        // point could not be projected onto the text's plane.
        RectTransformUtility.ScreenPointToLocalPointInRectangle(rectTransform, a_screenPoint, eventCamera, out localpoint);

        // Check all of the regions belonging to the hyperlink
        
        foreach (HashSet<Rect> setOfRectsForThisToken in TargetText.AreaForClass[this.name])
        {
            // Regions are in the text's local space, so a tap inside any rectangle of any set for
            // this name counts as a hit.
            foreach(Rect rect in setOfRectsForThisToken)
            {
                if(rect.Contains(localpoint))
                {
                    return true;
                }
            }
        }

        // Taps inside the button's own rect but outside every link region fall through to whatever
        // lies behind.
        return false;
    }

    #endregion
}
