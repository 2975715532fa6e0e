using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Null-safe helpers the screens call on their serialized UI pieces, which may be left unset.
/// </summary>
public static partial class UIUtils
{
    /// <summary>
    /// Changes the object's active state only when it differs, so a screen refreshing every frame
    /// does not raise OnEnable/OnDisable again.
    /// </summary>
    public static void SetActive(GameObject a_object, bool a_active)
    {
        if (a_object != null && a_object.activeSelf != a_active)
        {
            a_object.SetActive(a_active);
        }
    }

    public static void SetActive(Component a_component, bool a_active)
    {
        if (a_component != null)
        {
            SetActive(a_component.gameObject, a_active);
        }
    }

    public static void SetTrigger(Animator a_animator, string a_name)
    {
        if (a_animator != null)
        {
            a_animator.SetTrigger(a_name);
        }
    }

    public static void SetBool(Animator a_animator, string a_name, bool a_value)
    {
        if (a_animator != null)
        {
            a_animator.SetBool(a_name, a_value);
        }
    }

    public static void SetInteger(Animator a_animator, string a_name, int a_value)
    {
        if (a_animator != null)
        {
            a_animator.SetInteger(a_name, a_value);
        }
    }

    public static void SetFloat(Animator a_animator, string a_name, float a_value)
    {
        if (a_animator != null)
        {
            a_animator.SetFloat(a_name, a_value);
        }
    }

    /// <summary>
    /// Scrolls so that the item's centre sits at the centre of the scroll view, as far as the
    /// content reaches.
    /// </summary>
    public static void CenterScrollRectToItem(ScrollRect a_scrollRect, RectTransform a_item)
    {
        Rect view, content, item;
        if (!GetRects(a_scrollRect, a_item, out view, out content, out item))
        {
            return;
        }

        ScrollContentBy(a_scrollRect, view, content, view.center - item.center);
    }

    /// <summary>
    /// Scrolls the least needed to bring the whole item into view; an item already in view stays.
    /// </summary>
    public static void MoveScrollRectToItem(ScrollRect a_scrollRect, RectTransform a_item)
    {
        Rect view, content, item;
        if (!GetRects(a_scrollRect, a_item, out view, out content, out item))
        {
            return;
        }

        Vector2 shift = Vector2.zero;
        if (item.xMin < view.xMin) { shift.x = view.xMin - item.xMin; }
        else if (item.xMax > view.xMax) { shift.x = view.xMax - item.xMax; }
        if (item.yMin < view.yMin) { shift.y = view.yMin - item.yMin; }
        else if (item.yMax > view.yMax) { shift.y = view.yMax - item.yMax; }

        ScrollContentBy(a_scrollRect, view, content, shift);
    }

    // The scroll view, its content and the item, all in the scroll view's own space.
    private static bool GetRects(ScrollRect a_scrollRect, RectTransform a_item, out Rect a_view, out Rect a_content, out Rect a_itemRect)
    {
        a_view = a_content = a_itemRect = new Rect();
        if (a_scrollRect == null || a_scrollRect.content == null || a_item == null)
        {
            return false;
        }

        RectTransform viewTrans = (RectTransform)a_scrollRect.transform;
        a_view = viewTrans.rect;
        a_content = RectInSpaceOf(viewTrans, a_scrollRect.content);
        a_itemRect = RectInSpaceOf(viewTrans, a_item);
        return true;
    }

    private static Rect RectInSpaceOf(Transform a_space, RectTransform a_rect)
    {
        Vector3[] corners = new Vector3[4];
        a_rect.GetWorldCorners(corners);
        Vector2 min = a_space.InverseTransformPoint(corners[0]);
        Vector2 max = min;
        for (int i = 1; i < corners.Length; ++i)
        {
            Vector2 point = a_space.InverseTransformPoint(corners[i]);
            min = Vector2.Min(min, point);
            max = Vector2.Max(max, point);
        }
        return Rect.MinMaxRect(min.x, min.y, max.x, max.y);
    }

    // Moves the content by a_shift through the normalized position, so it stops at its ends.
    private static void ScrollContentBy(ScrollRect a_scrollRect, Rect a_view, Rect a_content, Vector2 a_shift)
    {
        float hiddenX = a_content.width - a_view.width;
        if (a_scrollRect.horizontal && hiddenX > 0f)
        {
            a_scrollRect.horizontalNormalizedPosition = Mathf.Clamp01((a_view.xMin - a_content.xMin - a_shift.x) / hiddenX);
        }

        float hiddenY = a_content.height - a_view.height;
        if (a_scrollRect.vertical && hiddenY > 0f)
        {
            a_scrollRect.verticalNormalizedPosition = Mathf.Clamp01((a_view.yMin - a_content.yMin - a_shift.y) / hiddenY);
        }
    }
}
