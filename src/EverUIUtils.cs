/*
 * Static helpers for Unity UI: reparenting and reordering transforms while keeping their layout,
 * copying rect and layout values between objects, turning seconds into localized text, toggling a
 * named component, unescaping newline sequences and picking a supported render texture format. The
 * helpers share no state, and FormatTime reads its format strings from the game client's
 * constants.
 */
using System;
using Platform.Logging;
using Platform.Utility;
using UnityEngine;
using UnityEngine.UI;

public class EverUIUtils
{
    public static void SetParent(RectTransform a_rect, Transform a_parent, int a_siblingIndex = -1, bool a_keepLocal = true)
    {
        if (a_rect == null)
        {
            return;
        }

        Vector3 orgPos = Vector3.zero;
        Vector3 orgScale = Vector3.one;
        Quaternion orgRot = Quaternion.identity;

        Vector2 orgOffsetMin = Vector2.zero;
        Vector2 orgOffsetMax = Vector2.zero;

        // With a_keepLocal false the defaults above are applied instead, so the rect lands at zero
        // position, unit scale, no rotation and zero offsets under the new parent.
        if (a_keepLocal)
        {
            orgPos = a_rect.localPosition;
            orgScale = a_rect.localScale;
            orgRot = a_rect.localRotation;

            orgOffsetMin = a_rect.offsetMin;
            orgOffsetMax = a_rect.offsetMax;
        }

        a_rect.SetParent(a_parent.transform);
        a_rect.localPosition = orgPos;
        a_rect.localScale = orgScale;
        a_rect.localRotation = orgRot;
        a_rect.offsetMax = orgOffsetMax;
        a_rect.offsetMin = orgOffsetMin;

        // A negative index keeps the slot that SetParent assigned.
        if (a_siblingIndex > -1)
        {
            a_rect.SetSiblingIndex(a_siblingIndex);
        }
    }

    public static void SetSiblingRelative(Transform a_trans, Transform a_sibling, bool a_before = true)
    {
        if (a_trans == null || a_sibling == null)
        {
            return;
        }

        // Only logs; the index taken from the sibling is still applied within this transform's own
        // parent.
        if (a_trans.parent != a_sibling.parent)
        {
            Platform.Logging.Logger.LogWarning(typeof(EverUIUtils).ToString(), string.Format("SetSiblingRelative used with two transforms that don't share the same parent. Trans1[{0}] Trans2[{1}]", a_trans, a_sibling));
        }

        // Once this transform is taken out, every later sibling moves down one, hence the
        // decrement when moving forward. With a_before false, the target is the slot after the sibling.
        int sourceIndex = a_trans.GetSiblingIndex();
        int targetIndex = a_sibling.GetSiblingIndex();

        if (!a_before)
        {
            targetIndex++;
        }

        // Example with children A,B,C,D: moving A before D gives source 0 and target 3, lowered to
        // 2, so the order becomes B,C,A,D; moving D after A gives target 1 with no change, so
        // A,D,B,C.
        if (sourceIndex < targetIndex)
        {
            targetIndex--;
        }

        // The lowest result is 0.
        if (targetIndex < 0)
        {
            targetIndex = 0;
        }

        a_trans.SetSiblingIndex(targetIndex);
    }

    public static void ApplyRectValues(RectTransform a_fromTrans, RectTransform a_toTrans)
    {
        a_toTrans.localPosition = a_fromTrans.localPosition;
        a_toTrans.localScale = a_fromTrans.localScale;
        a_toTrans.localRotation = a_fromTrans.localRotation;
        a_toTrans.anchorMin = a_fromTrans.anchorMin;
        a_toTrans.anchorMax = a_fromTrans.anchorMax;
        a_toTrans.pivot = a_fromTrans.pivot;
        // Offsets are set after anchors and pivot because they are measured from the anchors; set
        // earlier, they would be read against the old anchors.
        a_toTrans.offsetMax = a_fromTrans.offsetMax;
        a_toTrans.offsetMin = a_fromTrans.offsetMin;
    }

    /// <summary>
    /// Formats a given time in seconds to a readable string
    /// </summary>
    /// <param name="time">time in seconds</param>
    /// <returns>Formatted Time String</returns>
    public static string FormatTime(float time)
    {
        // Uses the largest nonzero unit and the one below it: 3725 seconds is 1 h 2 min 5 s, so
        // the hours branch fills HOURS 1 and MINUTES 2 and drops the seconds.
        TimeSpan time_ = TimeSpan.FromSeconds(time);
        L10N.MadlibBlock pluralizer = new L10N.MadlibBlock();
        if (time_.Days > 0)
        {
            pluralizer.AddArg("DAYS", time_.Days);
            pluralizer.AddArg("HOURS", time_.Hours);
            return GameClient.Instance.ClientConstants.TimeDaysHoursText.GetStringWithFormat(pluralizer);
        }
        else if (time_.Hours > 0)
        {
            pluralizer.AddArg("HOURS", time_.Hours);
            pluralizer.AddArg("MINUTES", time_.Minutes);
            return GameClient.Instance.ClientConstants.TimeHoursMinutesText.GetStringWithFormat(pluralizer);
        }
        else if (time_.Minutes > 0)
        {
            pluralizer.AddArg("MINUTES", time_.Minutes);
            pluralizer.AddArg("SECONDS", time_.Seconds);
            return GameClient.Instance.ClientConstants.TimeMinutesSecondsText.GetStringWithFormat(pluralizer);
        }
        else if (time_.Seconds > 0)
        {
            pluralizer.AddArg("SECONDS", time_.Seconds);
            return GameClient.Instance.ClientConstants.TimeSecondsText.GetStringWithFormat(pluralizer);
        }
        else
        {
            // Below one second the value is tenths: 0.45 seconds is 450 ms, passed as 4.
            pluralizer.AddArg("MILLISECONDS", time_.Milliseconds / 100);
            return GameClient.Instance.ClientConstants.TimeMillisecondsText.GetStringWithFormat(pluralizer);
        }
    }

    public static T SetMonoBehaviorEnabled<T>(GameObject a_parent, string a_objectName, bool a_enabled) where T:MonoBehaviour
    {
        // The Unity truth test on comp below is false for a missing or destroyed component; the
        // result is returned either way, so callers must test it too.
        T comp = a_parent.GetComponentWithName<T>(a_objectName);
        if (comp)
        {
            comp.enabled = a_enabled;
        }
        return comp;
    }

    public static string ConvertNewLineCharacters(string a_text)
    {
        // Replaces the two-character sequence of a backslash followed by n with a real line break;
        // null gives an empty string.
        return a_text == null ? string.Empty : a_text.Replace("\\n", "\n");
    }

    public static void CopyLayout(GameObject a_copyFrom, LayoutElement a_copyTo)
    {
        if (a_copyFrom == null || a_copyTo == null)
        {
            return;
        }

        // use the layout element if we can
        LayoutElement layout = a_copyFrom.GetComponent<LayoutElement>();
        // A LayoutElement that ignores layout counts as absent, so the rect size is used instead.
        if (layout != null && !layout.ignoreLayout)
        {
            a_copyTo.flexibleHeight = layout.flexibleHeight;
            a_copyTo.flexibleWidth = layout.flexibleWidth;
            a_copyTo.minHeight = layout.minHeight;
            a_copyTo.minWidth = layout.minWidth;
            a_copyTo.preferredHeight = layout.preferredHeight;
            a_copyTo.preferredWidth = layout.preferredWidth;
        }
        // otherwise use the rect transform size
        else
        {
            RectTransform rectTransform = a_copyFrom.transform as RectTransform;
            if (rectTransform != null)
            {
                // Takes the current rect size as the minimum and zeroes flexible and preferred
                // sizes; with neither a layout element nor a RectTransform, a_copyTo is left
                // unchanged.
                Rect rect = rectTransform.rect;
                a_copyTo.flexibleHeight = 0f;
                a_copyTo.flexibleWidth = 0f;
                a_copyTo.minHeight = rect.height;
                a_copyTo.minWidth = rect.width;
                a_copyTo.preferredHeight = 0f;
                a_copyTo.preferredWidth = 0f;
            }
        }
    }
    public static RenderTextureFormat GetRTFormat()
    {
        // Tries the 16-bit formats in order and falls back to ARGB32 without checking its support.
        if (SystemInfo.SupportsRenderTextureFormat(RenderTextureFormat.RGB565))
        {
            return RenderTextureFormat.RGB565;
        }
        else if (SystemInfo.SupportsRenderTextureFormat(RenderTextureFormat.ARGB1555))
        {
            return RenderTextureFormat.ARGB1555;
        }
        else if (SystemInfo.SupportsRenderTextureFormat(RenderTextureFormat.ARGB4444))
        {
            return RenderTextureFormat.ARGB4444;
        }
        else
        {
            return RenderTextureFormat.ARGB32;
        }
    }
}
