// Stand-in for the Unity engine: the UI layout components. The stand-in does not lay out children; the
// components keep the settings the game reads and writes.
using UnityEngine.EventSystems;

namespace UnityEngine
{
	public partial class RectOffset
	{
		public int top { get; set; }
		public int bottom { get; set; }
	}
}

namespace UnityEngine.UI
{
	public partial class LayoutElement : UIBehaviour
	{
		public bool ignoreLayout { get; set; }
		public float minWidth { get; set; } = -1f;
		public float minHeight { get; set; } = -1f;
		public float preferredWidth { get; set; } = -1f;
		public float preferredHeight { get; set; } = -1f;
		public float flexibleWidth { get; set; } = -1f;
		public float flexibleHeight { get; set; } = -1f;
	}

	public abstract partial class LayoutGroup : UIBehaviour
	{
		public RectOffset padding { get; set; } = new RectOffset();
	}

	public partial class VerticalLayoutGroup : LayoutGroup
	{
	}

	public partial class GridLayoutGroup : LayoutGroup
	{
		public enum Constraint { Flexible = 0, FixedRowCount = 2 }

		public Vector2 cellSize { get; set; } = new Vector2(100f, 100f);
		public Vector2 spacing { get; set; }
		public Constraint constraint { get; set; }
		public int constraintCount { get; set; } = 2;
	}
}
