/*
 * Extension methods for UI RectTransforms. They convert offsets into anchors, resize around the
 * pivot, place a chosen corner at a local point, read edge midpoints in world space and set the
 * pivot from a named position. Each result is derived from the current rect, pivot and offsets, so
 * every call works from the transform's present layout.
 */
using System;
using UnityEngine;

public static class RectTransform_Extension
{
	/// <summary>
	/// Named pivots numbered 1 to 9 in reading order, top row first; SetPivot maps each one to a
	/// normalized pivot where (0,0) is the bottom-left.
	/// </summary>
	[Serializable]
	public enum Pivot
	{
		TopLeft = 1,
		TopCenter = 2,
		TopRight = 3,
		
		MiddleLeft = 4,
		MiddleCenter = 5,
		MiddleRight = 6,
		
		BottomLeft = 7,
		BottomCenter = 8,
		BottomRight = 9
	}
	
	/// <summary>
	/// Corners 0 to 3 run bottom-left, top-left, top-right, bottom-right, the order GetWorldCorners
	/// uses to fill its array; Default follows as 4.
	/// </summary>
	[Serializable]
	public enum Corner
	{
		BottomLeft = 0,
		TopLeft = 1,
		TopRight = 2,
		BottomRight = 3,
		Default = 4
	}
	
	/// <summary>
	/// Moves the offsets into the anchors as fractions of the parent's rect, so the rect stays in
	/// place but now scales with its parent. With parent width 200, anchorMin.x 0 and offsetMin.x
	/// 50, anchorMin.x becomes 0.25 and the offset becomes 0. Without a parent it does nothing.
	/// </summary>
	public static void SetAnchorToCorners(this RectTransform a_rt)
	{
		if (a_rt == null)
		{
			throw new System.ArgumentNullException("a_rt");
		}
		
		if (a_rt.parent == null)
		{
			return;
		}
		
		RectTransform parentRectTransform = a_rt.parent.GetComponent<RectTransform>();
		
		Vector2 newAnchorsMin = new Vector2(a_rt.anchorMin.x + a_rt.offsetMin.x / parentRectTransform.rect.width,
		                               a_rt.anchorMin.y + a_rt.offsetMin.y / parentRectTransform.rect.height);
		Vector2 newAnchorsMax = new Vector2(a_rt.anchorMax.x + a_rt.offsetMax.x / parentRectTransform.rect.width,
		                               a_rt.anchorMax.y + a_rt.offsetMax.y / parentRectTransform.rect.height);
		
		a_rt.anchorMin = newAnchorsMin;
		a_rt.anchorMax = newAnchorsMax;
		
		a_rt.offsetMin = a_rt.offsetMax = new Vector2(0, 0);
	}
	
	/// <summary>
	/// With the pivot and both anchors on the same normalized point, the anchored position measures
	/// from that point of the parent to that point of this rect.
	/// </summary>
	public static void SetPivotAndAnchors(this RectTransform a_rt, Vector2 a_vector2)
	{
		a_rt.pivot = a_vector2;
		a_rt.anchorMin = a_vector2;
		a_rt.anchorMax = a_vector2;
	}
	
	public static Vector2 GetSize(this RectTransform a_rt)
	{
		return a_rt.rect.size;
	}
	
	public static float GetWidth(this RectTransform a_rt)
	{
		return a_rt.rect.width;
	}
	
	public static float GetHeight(this RectTransform a_rt)
	{
		return a_rt.rect.height;
	}
	
	/// <summary>
	/// Splits the size change around the pivot so the pivot point stays fixed. Growing a width from
	/// 100 to 140 with pivot.x 0.5 moves offsetMin.x out by 20 and offsetMax.x out by 20, while
	/// pivot.x 0 puts all 40 on the right.
	/// </summary>
	public static void SetSize(this RectTransform a_rt, Vector2 a_newSize)
	{
		Vector2 oldSize = a_rt.rect.size;
		Vector2 deltaSize = a_newSize - oldSize;
		a_rt.offsetMin = a_rt.offsetMin - new Vector2(deltaSize.x * a_rt.pivot.x, deltaSize.y * a_rt.pivot.y);
		a_rt.offsetMax = a_rt.offsetMax + new Vector2(deltaSize.x * (1f - a_rt.pivot.x), deltaSize.y * (1f - a_rt.pivot.y));
	}
	
	public static void SetWidth(this RectTransform a_rt, float a_newSize)
	{
		a_rt.SetSize(new Vector2(a_newSize, a_rt.rect.size.y));
	}
	
	public static void SetHeight(this RectTransform a_rt, float a_newSize)
	{
		a_rt.SetSize(new Vector2(a_rt.rect.size.x, a_newSize));
	}
	
	/// <summary>
	/// localPosition sits at the pivot, so the corner is reached by adding pivot times size: width
	/// 100, pivot.x 0.5 and a bottom-left x of 10 give localPosition.x 60. The other corner setters
	/// use 1 − pivot for the right and top edges, and all of them keep z.
	/// </summary>
	public static void SetPositionBottomLeft(this RectTransform a_rt, Vector2 a_newPos)
	{
		a_rt.localPosition = new Vector3(a_newPos.x + a_rt.pivot.x * a_rt.rect.width, a_newPos.y + a_rt.pivot.y * a_rt.rect.height, a_rt.localPosition.z);
	}
	
	public static void SetPositionTopLeft(this RectTransform a_rt, Vector2 a_newPos)
	{
		a_rt.localPosition = new Vector3(a_newPos.x + a_rt.pivot.x * a_rt.rect.width, a_newPos.y - (1f - a_rt.pivot.y) * a_rt.rect.height, a_rt.localPosition.z);
	}
	
	public static void SetPositionBottomRight(this RectTransform a_rt, Vector2 a_newPos)
	{
		a_rt.localPosition = new Vector3(a_newPos.x - (1f - a_rt.pivot.x) * a_rt.rect.width, a_newPos.y + a_rt.pivot.y * a_rt.rect.height, a_rt.localPosition.z);
	}
	
	public static void SetPositionTopRight(this RectTransform a_rt, Vector2 a_newPos)
	{
		a_rt.localPosition = new Vector3(a_newPos.x - (1f - a_rt.pivot.x) * a_rt.rect.width, a_newPos.y - (1f - a_rt.pivot.y) * a_rt.rect.height, a_rt.localPosition.z);
	}
	
	public static Vector3 GetMiddleLeftPosition(this RectTransform a_rt)
	{
		// Averaging world corners 0 and 1 gives the midpoint of the left edge; the next three
		// getters pair corners 1–2, 2–3 and 3–0 in the same way.
		Vector3[] worldCorners = new Vector3[4];
		a_rt.GetWorldCorners(worldCorners);
		return (worldCorners[0] + worldCorners[1]) * 0.5f;
	}
	
	public static Vector3 GetMiddleTopPosition(this RectTransform a_rt)
	{
		Vector3[] worldCorners = new Vector3[4];
		a_rt.GetWorldCorners(worldCorners);
		return (worldCorners[1] + worldCorners[2]) * 0.5f;
	}
	
	public static Vector3 GetMiddleRightPosition(this RectTransform a_rt)
	{
		Vector3[] worldCorners = new Vector3[4];
		a_rt.GetWorldCorners(worldCorners);
		return (worldCorners[2] + worldCorners[3]) * 0.5f;
	}
	
	public static Vector3 GetMiddleBottomPosition(this RectTransform a_rt)
	{
		Vector3[] worldCorners = new Vector3[4];
		a_rt.GetWorldCorners(worldCorners);
		return (worldCorners[3] + worldCorners[0]) * 0.5f;
	}
	
	public static void SetPivot(this RectTransform a_rt, Pivot a_pivotPosition)
	{
		// A value outside the nine cases leaves the pivot unchanged.
		switch (a_pivotPosition)
		{
			case Pivot.TopLeft:
				a_rt.pivot = new Vector2(0f,1f);
				break;
			case Pivot.TopCenter:
				a_rt.pivot = new Vector2(0.5f,1f);
				break;
			case Pivot.TopRight:
				a_rt.pivot = new Vector2(1f,1f);
				break;
			case Pivot.MiddleLeft:
				a_rt.pivot = new Vector2(0f,0.5f);
				break;
			case Pivot.MiddleCenter:
				a_rt.pivot = new Vector2(0.5f,0.5f);
				break;
			case Pivot.MiddleRight:
				a_rt.pivot = new Vector2(1f,0.5f);
				break;
			case Pivot.BottomLeft:
				a_rt.pivot = new Vector2(0f,0f);
				break;
			case Pivot.BottomCenter:
				a_rt.pivot = new Vector2(0.5f,0f);
				break;
			case Pivot.BottomRight:
				a_rt.pivot = new Vector2(1f,0f);
				break;
		}
	}
}
