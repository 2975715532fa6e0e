using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Null-safe helpers the screens use to show, fill, animate and scroll their pieces; the layout
/// and formatting helpers are EverUIUtils'.
/// </summary>
public class UIUtils : EverUIUtils
{
	/// <summary>
	/// Does nothing for a null object or one already in that state.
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

	/// <summary>
	/// Shows the given string of the string table in the field.
	/// </summary>
	public static void SetText(LocalizedText a_field, LocalizationText a_text)
	{
		if (a_field != null)
		{
			a_field.m_text = a_text;
			a_field.RefreshText();
		}
	}

	/// <summary>
	/// Sets one madlib argument of the field, and shows the result unless a_refresh is false.
	/// </summary>
	public static void SetMadlibArgs<T>(LocalizedText a_field, string a_token, T a_value, bool a_refresh = true)
	{
		if (a_field == null)
		{
			return;
		}
		a_field.m_madLibs.AddArg(a_token, a_value);
		if (a_refresh)
		{
			a_field.RefreshText();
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

	public static void SetFloat(Animator a_animator, string a_name, float a_value)
	{
		if (a_animator != null)
		{
			a_animator.SetFloat(a_name, a_value);
		}
	}

	public static void SetInteger(Animator a_animator, string a_name, int a_value)
	{
		if (a_animator != null)
		{
			a_animator.SetInteger(a_name, a_value);
		}
	}

	/// <summary>
	/// Scrolls so the item's centre is in the middle of the view, as far as the content allows.
	/// </summary>
	public static void CenterScrollRectToItem(ScrollRect a_scrollRect, RectTransform a_item)
	{
		ScrollToItem(a_scrollRect, a_item, true);
	}

	/// <summary>
	/// Scrolls the least needed to bring the whole item into view.
	/// </summary>
	public static void MoveScrollRectToItem(ScrollRect a_scrollRect, RectTransform a_item)
	{
		ScrollToItem(a_scrollRect, a_item, false);
	}

	private static void ScrollToItem(ScrollRect a_scrollRect, RectTransform a_item, bool a_center)
	{
		if (a_scrollRect == null || a_scrollRect.content == null || a_item == null)
		{
			return;
		}
		Vector3[] content = new Vector3[4];
		Vector3[] view = new Vector3[4];
		Vector3[] item = new Vector3[4];
		a_scrollRect.content.GetWorldCorners(content);
		((RectTransform)a_scrollRect.transform).GetWorldCorners(view);
		a_item.GetWorldCorners(item);

		// Corners run bottom-left, top-left, top-right, bottom-right; vertical positions count
		// down from the top, so y is negated to measure from there.
		if (a_scrollRect.horizontal)
		{
			a_scrollRect.horizontalNormalizedPosition = ScrollPosition(content[0].x, content[2].x, view[0].x, view[2].x, item[0].x, item[2].x, a_center);
		}
		if (a_scrollRect.vertical)
		{
			a_scrollRect.verticalNormalizedPosition = 1.0f - ScrollPosition(-content[2].y, -content[0].y, -view[2].y, -view[0].y, -item[2].y, -item[0].y, a_center);
		}
	}

	/// <summary>
	/// The share (0..1) of the scrollable length the view must start at along one axis.
	/// </summary>
	private static float ScrollPosition(float a_contentMin, float a_contentMax, float a_viewMin, float a_viewMax, float a_itemMin, float a_itemMax, bool a_center)
	{
		float viewSize = a_viewMax - a_viewMin;
		float scrollable = (a_contentMax - a_contentMin) - viewSize;
		if (scrollable <= 0.0f)
		{
			return 0.0f;
		}
		float offset = a_viewMin - a_contentMin;
		if (a_center)
		{
			offset = (a_itemMin + a_itemMax) * 0.5f - a_contentMin - viewSize * 0.5f;
		}
		else if (a_itemMin - a_contentMin < offset)
		{
			offset = a_itemMin - a_contentMin;
		}
		else if (a_itemMax - a_contentMin > offset + viewSize)
		{
			offset = a_itemMax - a_contentMin - viewSize;
		}
		return Mathf.Clamp01(offset / scrollable);
	}
}
