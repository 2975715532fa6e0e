// Stand-in for the Unity engine: AnimationCurve and Keyframe. Evaluate interpolates between the keys
// with cubic Hermite splines from their tangents, and holds the end values outside the keys.
using System;

namespace UnityEngine
{
	[Serializable]
	public struct Keyframe
	{
		public float time;
		public float value;
		public float inTangent;
		public float outTangent;

		public Keyframe(float time, float value) : this(time, value, 0f, 0f) { }

		public Keyframe(float time, float value, float inTangent, float outTangent)
		{
			this.time = time;
			this.value = value;
			this.inTangent = inTangent;
			this.outTangent = outTangent;
		}
	}

	[Serializable]
	public partial class AnimationCurve
	{
		Keyframe[] m_keys;

		public AnimationCurve(params Keyframe[] keys)
		{
			m_keys = keys != null ? (Keyframe[])keys.Clone() : new Keyframe[0];
			Array.Sort(m_keys, (a, b) => a.time.CompareTo(b.time));
		}

		public int length { get { return m_keys.Length; } }

		public float Evaluate(float time)
		{
			if (m_keys.Length == 0)
				return 0f;
			if (time <= m_keys[0].time)
				return m_keys[0].value;
			Keyframe last = m_keys[m_keys.Length - 1];
			if (time >= last.time)
				return last.value;

			int i = 1;
			while (m_keys[i].time < time)
				i++;
			Keyframe k0 = m_keys[i - 1], k1 = m_keys[i];
			float dt = k1.time - k0.time;
			// An infinite tangent makes the segment a step that holds the earlier key.
			if (dt <= 0f || float.IsInfinity(k0.outTangent) || float.IsInfinity(k1.inTangent))
				return k0.value;
			float s = (time - k0.time) / dt, s2 = s * s, s3 = s2 * s;
			return (2f * s3 - 3f * s2 + 1f) * k0.value
				+ (s3 - 2f * s2 + s) * dt * k0.outTangent
				+ (-2f * s3 + 3f * s2) * k1.value
				+ (s3 - s2) * dt * k1.inTangent;
		}
	}
}
