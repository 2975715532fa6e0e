// Stand-in for the Unity engine: RectTransform and RectTransformUtility. The rectangle math is real:
// the rect follows from the anchors in the parent's rect, the size delta and the pivot; the anchored
// position is the pivot's place relative to the anchors.
namespace UnityEngine
{
	public partial class RectTransform : Transform
	{
		Vector2 m_anchorMin = new Vector2(0.5f, 0.5f);
		Vector2 m_anchorMax = new Vector2(0.5f, 0.5f);
		Vector2 m_sizeDelta = new Vector2(100f, 100f);
		Vector2 m_pivot = new Vector2(0.5f, 0.5f);

		internal RectTransform() { }

		public Vector2 anchorMin
		{
			get { return m_anchorMin; }
			set { Vector2 p = anchoredPosition; m_anchorMin = value; anchoredPosition = p; DimensionsChanged(); }
		}

		public Vector2 anchorMax
		{
			get { return m_anchorMax; }
			set { Vector2 p = anchoredPosition; m_anchorMax = value; anchoredPosition = p; DimensionsChanged(); }
		}

		public Vector2 sizeDelta
		{
			get { return m_sizeDelta; }
			set { Vector2 p = anchoredPosition; m_sizeDelta = value; anchoredPosition = p; DimensionsChanged(); }
		}

		public Vector2 pivot
		{
			get { return m_pivot; }
			set { Vector2 p = anchoredPosition; m_pivot = value; anchoredPosition = p; }
		}

		Rect ParentRect
		{
			get
			{
				RectTransform p = parent as RectTransform;
				return p != null ? p.rect : new Rect(0f, 0f, 0f, 0f);
			}
		}

		/// <summary>The rectangle in local space around the pivot.</summary>
		public Rect rect
		{
			get
			{
				Rect pr = ParentRect;
				Vector2 size = m_sizeDelta + Scale(m_anchorMax - m_anchorMin, pr.size);
				return new Rect(-m_pivot.x * size.x, -m_pivot.y * size.y, size.x, size.y);
			}
		}

		Vector2 AnchorReference
		{
			get
			{
				Rect pr = ParentRect;
				Vector2 anchor = new Vector2(Mathf.Lerp(m_anchorMin.x, m_anchorMax.x, m_pivot.x), Mathf.Lerp(m_anchorMin.y, m_anchorMax.y, m_pivot.y));
				return pr.min + Scale(anchor, pr.size);
			}
		}

		public Vector2 anchoredPosition
		{
			get { Vector3 l = localPosition; return new Vector2(l.x, l.y) - AnchorReference; }
			set { Vector2 p = AnchorReference + value; localPosition = new Vector3(p.x, p.y, localPosition.z); }
		}

		public Vector3 anchoredPosition3D
		{
			get { Vector2 a = anchoredPosition; return new Vector3(a.x, a.y, localPosition.z); }
			set { anchoredPosition = new Vector2(value.x, value.y); localPosition = new Vector3(localPosition.x, localPosition.y, value.z); }
		}

		public Vector2 offsetMin
		{
			get { return anchoredPosition - Scale(m_sizeDelta, m_pivot); }
			set
			{
				Vector2 offset = value - offsetMin;
				Vector2 p = anchoredPosition;
				m_sizeDelta -= offset;
				anchoredPosition = p + Scale(offset, Vector2.one - m_pivot);
				DimensionsChanged();
			}
		}

		public Vector2 offsetMax
		{
			get { return anchoredPosition + Scale(m_sizeDelta, Vector2.one - m_pivot); }
			set
			{
				Vector2 offset = value - offsetMax;
				Vector2 p = anchoredPosition;
				m_sizeDelta += offset;
				anchoredPosition = p + Scale(offset, m_pivot);
				DimensionsChanged();
			}
		}

		/// <summary>Bottom-left, top-left, top-right, bottom-right corners in world space.</summary>
		public void GetWorldCorners(Vector3[] fourCornersArray)
		{
			Rect r = rect;
			fourCornersArray[0] = TransformPoint(new Vector3(r.xMin, r.yMin, 0f));
			fourCornersArray[1] = TransformPoint(new Vector3(r.xMin, r.yMax, 0f));
			fourCornersArray[2] = TransformPoint(new Vector3(r.xMax, r.yMax, 0f));
			fourCornersArray[3] = TransformPoint(new Vector3(r.xMax, r.yMin, 0f));
		}

		static Vector2 Scale(Vector2 a, Vector2 b) { return new Vector2(a.x * b.x, a.y * b.y); }

		/// <summary>Sends OnRectTransformDimensionsChange to the behaviours of this object and of the children that stretch with it.</summary>
		void DimensionsChanged()
		{
			if (gameObject == null)
				return;
			foreach (MonoBehaviour mb in gameObject.GetComponents<MonoBehaviour>())
				if (mb.m_awoken)
					EngineLoop.Send(mb, "OnRectTransformDimensionsChange");
			foreach (Transform child in m_children.ToArray())
				if (child is RectTransform rt && rt.m_anchorMin != rt.m_anchorMax)
					rt.DimensionsChanged();
		}
	}

	public static partial class RectTransformUtility
	{
		/// <summary>
		/// The point of the rectangle's plane under the screen point, in its local space; the camera is
		/// null for an overlay canvas, whose world space is the screen's. False when the plane is missed.
		/// </summary>
		public static bool ScreenPointToLocalPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector2 localPoint)
		{
			localPoint = Vector2.zero;
			Ray ray = cam != null ? cam.ScreenPointToRay(screenPoint) : new Ray(new Vector3(screenPoint.x, screenPoint.y, -100f), Vector3.forward);
			Plane plane = new Plane(rect.rotation * -Vector3.forward, rect.position);
			float distance;
			if (!plane.Raycast(ray, out distance))
				return false;
			Vector3 local = rect.worldToLocalMatrix.MultiplyPoint3x4(ray.GetPoint(distance));
			localPoint = new Vector2(local.x, local.y);
			return true;
		}
	}
}
