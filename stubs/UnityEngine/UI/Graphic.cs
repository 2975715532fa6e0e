// Stand-in for the Unity engine: the UI graphics (Graphic, Image, RawImage, Text) and the canvas
// components. Nothing is drawn and no mesh is built; each keeps what the game sets.
using System.Collections;
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace UnityEngine
{
	public partial class Canvas : Behaviour
	{
		/// <summary>True when no canvas is above this one.</summary>
		public bool isRootCanvas
		{
			get
			{
				for (Transform t = transform.parent; t != null; t = t.parent)
					if (t.GetComponent<Canvas>() != null)
						return false;
				return true;
			}
		}

		/// <summary>Layouts are not computed by the stand-in, so there is nothing to bring up to date.</summary>
		public static void ForceUpdateCanvases() { }
	}

	public partial class CanvasRenderer : Component
	{
		float m_alpha = 1f;

		public void SetAlpha(float alpha) { m_alpha = alpha; }
		public float GetAlpha() { return m_alpha; }
	}

	public partial class CanvasGroup : Component
	{
		public float alpha { get; set; } = 1f;
	}

	public interface ICanvasRaycastFilter
	{
		bool IsRaycastLocationValid(Vector2 sp, Camera eventCamera);
	}
}

namespace UnityEngine.UI
{
	public abstract partial class Graphic : UIBehaviour
	{
		[SerializeField] Material m_Material;
		[SerializeField] Color m_Color = Color.white;
		Coroutine m_fade;

		public virtual Color color { get { return m_Color; } set { if (m_Color != value) { m_Color = value; SetVerticesDirty(); } } }
		public virtual Material material { get { return m_Material; } set { m_Material = value; } }
		public RectTransform rectTransform { get { return transform as RectTransform; } }

		public CanvasRenderer canvasRenderer
		{
			get { return GetComponent<CanvasRenderer>() ?? gameObject.AddComponent<CanvasRenderer>(); }
		}

		/// <summary>Nothing is drawn, so a change needs no rebuild.</summary>
		public virtual void SetAllDirty() { }
		public virtual void SetVerticesDirty() { }

		/// <summary>The stand-in builds no meshes: the helper is left empty.</summary>
		protected virtual void OnPopulateMesh(VertexHelper vh)
		{
			vh.Clear();
		}

		/// <summary>Fades the canvas renderer's alpha to the target over the duration (game or real time).</summary>
		public virtual void CrossFadeAlpha(float alpha, float duration, bool ignoreTimeScale)
		{
			if (m_fade != null)
				StopCoroutine(m_fade);
			m_fade = null;
			if (duration <= 0f || !isActiveAndEnabled)
				canvasRenderer.SetAlpha(alpha);
			else
				m_fade = StartCoroutine(Fade(canvasRenderer.GetAlpha(), alpha, duration, ignoreTimeScale));
		}

		IEnumerator Fade(float from, float to, float duration, bool ignoreTimeScale)
		{
			for (float t = 0f; t < duration; t += ignoreTimeScale ? Time.unscaledDeltaTime : Time.deltaTime)
			{
				canvasRenderer.SetAlpha(Mathf.Lerp(from, to, t / duration));
				yield return null;
			}
			canvasRenderer.SetAlpha(to);
			m_fade = null;
		}
	}

	public partial class Image : Graphic
	{
		public enum Type { Simple = 0 }

		[SerializeField] Sprite m_Sprite;
		[SerializeField] float m_FillAmount = 1f;

		public Sprite sprite { get { return m_Sprite; } set { if (m_Sprite != value) { m_Sprite = value; SetAllDirty(); } } }
		public Type type { get; set; }
		public bool preserveAspect { get; set; }
		public float fillAmount { get { return m_FillAmount; } set { m_FillAmount = Mathf.Clamp01(value); SetVerticesDirty(); } }
	}

	public partial class RawImage : Graphic
	{
		[SerializeField] Texture m_Texture;

		public Texture texture { get { return m_Texture; } set { if (m_Texture != value) { m_Texture = value; SetAllDirty(); } } }
	}

	public partial class Text : Graphic
	{
		[SerializeField] string m_Text = string.Empty;
		TextGenerator m_generator;
		TextGenerator m_layoutGenerator;

		public virtual string text
		{
			get { return m_Text; }
			set
			{
				value = value ?? string.Empty;
				if (m_Text != value)
				{
					m_Text = value;
					SetVerticesDirty();
				}
			}
		}

		public TextGenerator cachedTextGenerator { get { return m_generator ?? (m_generator = new TextGenerator()); } }
		public TextGenerator cachedTextGeneratorForLayout { get { return m_layoutGenerator ?? (m_layoutGenerator = new TextGenerator()); } }
	}
}

namespace UnityEngine
{
	public struct UILineInfo
	{
		public int startCharIdx;
		public float height;
	}

	/// <summary>The glyph layout of a text; the stand-in lays out nothing, so it holds no lines or vertices.</summary>
	public partial class TextGenerator
	{
		readonly List<UILineInfo> m_lines = new List<UILineInfo>();

		public IList<UILineInfo> lines { get { return m_lines; } }
		public int lineCount { get { return m_lines.Count; } }
		public int vertexCount { get { return 0; } }
		public int fontSizeUsedForBestFit { get { return 0; } }
	}
}
