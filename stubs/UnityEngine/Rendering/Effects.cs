// Stand-in for the Unity engine: ParticleSystem (no particles are simulated; the settings the game
// sets are kept), RenderSettings, Gradient, LayerMask and Gizmos.
using System;

namespace UnityEngine
{
	/// <summary>
	/// This stub gives FogMode no members, unlike Unity, which defines Linear, Exponential and
	/// ExponentialSquared.
	/// </summary>
	public enum FogMode { }

	public partial class ParticleSystem : Component
	{
		bool m_playing;
		bool m_emissionEnabled = true;
		MinMaxCurve m_rate = new MinMaxCurve { constant = 10f };

		public bool loop { get; set; } = true;
		public float startSize { get; set; } = 1f;
		public float startDelay { get; set; }
		public float duration { get; set; } = 5f;
		public EmissionModule emission { get { return new EmissionModule(this); } }

		public void Play() { Play(true); }

		public void Play(bool withChildren)
		{
			foreach (ParticleSystem p in Family(withChildren))
				p.m_playing = true;
		}

		public void Stop() { Stop(true); }

		public void Stop(bool withChildren)
		{
			foreach (ParticleSystem p in Family(withChildren))
				p.m_playing = false;
		}

		/// <summary>Fast-forwards the system by t seconds and pauses it; with nothing simulated, it is paused.</summary>
		public void Simulate(float t, bool withChildren, bool restart)
		{
			foreach (ParticleSystem p in Family(withChildren))
				p.m_playing = false;
		}

		/// <summary>True while playing: no particle outlives the system here.</summary>
		public bool IsAlive()
		{
			foreach (ParticleSystem p in Family(true))
				if (p.m_playing)
					return true;
			return false;
		}

		ParticleSystem[] Family(bool withChildren)
		{
			return withChildren ? GetComponentsInChildren<ParticleSystem>(true) : new[] { this };
		}

		public struct EmissionModule
		{
			readonly ParticleSystem m_system;

			internal EmissionModule(ParticleSystem system) { m_system = system; }

			public bool enabled
			{
				get { return m_system.m_emissionEnabled; }
				set { m_system.m_emissionEnabled = value; }
			}

			public MinMaxCurve rate
			{
				get { return m_system.m_rate; }
				set { m_system.m_rate = value; }
			}
		}

		public struct MinMaxCurve
		{
			public float constant { get; set; }
		}
	}

	public static partial class RenderSettings
	{
		public static Material skybox { get; set; }
		public static Color ambientLight { get; set; }
		public static bool fog { get; set; }
		public static Color fogColor { get; set; }
		public static FogMode fogMode { get; set; }
		public static float fogDensity { get; set; }
		public static float fogStartDistance { get; set; }
		public static float fogEndDistance { get; set; } = 300f;
		public static float flareFadeSpeed { get; set; } = 3f;
		public static float flareStrength { get; set; } = 1f;
		public static float haloStrength { get; set; } = 0.5f;
	}

	[Serializable]
	public struct GradientColorKey
	{
		public Color color;
		public float time;
	}

	[Serializable]
	public struct GradientAlphaKey
	{
		public float alpha;
		public float time;
	}

	/// <summary>Colour and alpha keys, blended linearly between them (white, opaque, with no keys).</summary>
	[Serializable]
	public partial class Gradient
	{
		GradientColorKey[] m_colorKeys = { new GradientColorKey { color = Color.white, time = 0f }, new GradientColorKey { color = Color.white, time = 1f } };
		GradientAlphaKey[] m_alphaKeys = { new GradientAlphaKey { alpha = 1f, time = 0f }, new GradientAlphaKey { alpha = 1f, time = 1f } };

		public GradientColorKey[] colorKeys
		{
			get { return (GradientColorKey[])m_colorKeys.Clone(); }
			set { m_colorKeys = Sorted(value, k => k.time); }
		}

		public GradientAlphaKey[] alphaKeys
		{
			get { return (GradientAlphaKey[])m_alphaKeys.Clone(); }
			set { m_alphaKeys = Sorted(value, k => k.time); }
		}

		public void SetKeys(GradientColorKey[] colorKeys, GradientAlphaKey[] alphaKeys)
		{
			this.colorKeys = colorKeys;
			this.alphaKeys = alphaKeys;
		}

		public Color Evaluate(float time)
		{
			Color c = Blend(m_colorKeys, time, k => k.time, k => k.color, Color.white, Color.Lerp);
			c.a = Blend(m_alphaKeys, time, k => k.time, k => k.alpha, 1f, (a, b, t) => a + (b - a) * t);
			return c;
		}

		static T[] Sorted<T>(T[] keys, Func<T, float> time)
		{
			T[] copy = keys != null ? (T[])keys.Clone() : new T[0];
			Array.Sort(copy, (a, b) => time(a).CompareTo(time(b)));
			return copy;
		}

		static V Blend<K, V>(K[] keys, float t, Func<K, float> time, Func<K, V> value, V none, Func<V, V, float, V> lerp)
		{
			if (keys.Length == 0)
				return none;
			if (t <= time(keys[0]))
				return value(keys[0]);
			for (int i = 1; i < keys.Length; i++)
			{
				if (t <= time(keys[i]))
				{
					float span = time(keys[i]) - time(keys[i - 1]);
					return lerp(value(keys[i - 1]), value(keys[i]), span > 0f ? (t - time(keys[i - 1])) / span : 1f);
				}
			}
			return value(keys[keys.Length - 1]);
		}
	}

	public partial struct LayerMask
	{
		static readonly string[] s_builtinLayers = { "Default", "TransparentFX", "Ignore Raycast", null, "Water", "UI" };

		/// <summary>The index of a layer; only the engine's built-in layers exist here, others give -1.</summary>
		public static int NameToLayer(string layerName)
		{
			return layerName == null ? -1 : Array.IndexOf(s_builtinLayers, layerName);
		}
	}

	/// <summary>Editor drawing aids: nothing is drawn, the colour is kept.</summary>
	public static partial class Gizmos
	{
		public static Color color { get; set; } = Color.white;

		public static void DrawSphere(Vector3 center, float radius)
		{
		}

		public static void DrawLine(Vector3 from, Vector3 to)
		{
		}
	}
}
