// Stand-in for the Unity engine: Animator, AnimatorStateInfo, Animation and RuntimeAnimatorController.
// No clips are sampled and no state machine runs: the animator keeps its parameters and triggers by
// name and the state each layer was last told to Play.
using System.Collections.Generic;
using System.Text;

namespace UnityEngine
{
	public partial class RuntimeAnimatorController : Object
	{
	}

	public struct AnimatorStateInfo
	{
		readonly int m_fullPathHash;
		readonly int m_shortNameHash;

		internal AnimatorStateInfo(string layerName, string stateName)
		{
			m_shortNameHash = Animator.StringToHash(stateName);
			m_fullPathHash = Animator.StringToHash(layerName + "." + stateName);
		}

		public int fullPathHash { get { return m_fullPathHash; } }

		/// <summary>No clip is sampled, so a state lasts 0 seconds.</summary>
		public float length { get { return 0f; } }

		/// <summary>True for the state's name or its full path ("Base Layer.Name").</summary>
		public bool IsName(string name)
		{
			int hash = Animator.StringToHash(name);
			return hash == m_shortNameHash || hash == m_fullPathHash;
		}

		/// <summary>States carry no tags here.</summary>
		public bool IsTag(string tag) { return false; }
	}

	public partial class Animator : Behaviour
	{
		const string BaseLayer = "Base Layer";

		readonly Dictionary<string, object> m_parameters = new Dictionary<string, object>();
		readonly Dictionary<int, string> m_states = new Dictionary<int, string>();

		public float speed { get; set; } = 1f;
		public RuntimeAnimatorController runtimeAnimatorController { get; set; }

		/// <summary>An animator is set up once its object is active.</summary>
		public bool isInitialized { get { return isActiveAndEnabled; } }

		/// <summary>A controller has its base layer; without one there are no layers.</summary>
		public int layerCount { get { return runtimeAnimatorController != null ? 1 : 0; } }

		public string GetLayerName(int layerIndex) { return layerIndex == 0 ? BaseLayer : null; }

		/// <summary>The CRC-32 of the name, the id of a state.</summary>
		public static int StringToHash(string name)
		{
			uint crc = 0xFFFFFFFF;
			foreach (byte b in Encoding.UTF8.GetBytes(name ?? string.Empty))
				crc = ImageHeader.Crc(crc, b);
			return (int)~crc;
		}

		/// <summary>A trigger stays set until ResetTrigger (no transition consumes it here).</summary>
		public void SetTrigger(string name) { m_parameters[name] = true; }
		public void ResetTrigger(string name) { m_parameters[name] = false; }

		public void SetBool(string name, bool value) { m_parameters[name] = value; }
		public bool GetBool(string name) { return Get(name, false); }
		public void SetFloat(string name, float value) { m_parameters[name] = value; }
		public float GetFloat(string name) { return Get(name, 0f); }
		public void SetInteger(string name, int value) { m_parameters[name] = value; }
		public int GetInteger(string name) { return Get(name, 0); }

		T Get<T>(string name, T fallback)
		{
			object v;
			return m_parameters.TryGetValue(name, out v) && v is T ? (T)v : fallback;
		}

		public void Play(string stateName) { Play(stateName, -1, float.NegativeInfinity); }

		/// <summary>Makes the state the current one of the layer (-1: the base layer).</summary>
		public void Play(string stateName, int layer, float normalizedTime)
		{
			m_states[layer < 0 ? 0 : layer] = stateName;
		}

		/// <summary>Leaves playback (recording) mode, which the stand-in never enters.</summary>
		public void StopPlayback() { }

		public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
		{
			string state;
			m_states.TryGetValue(layerIndex, out state);
			return new AnimatorStateInfo(GetLayerName(layerIndex) ?? BaseLayer, state ?? string.Empty);
		}
	}

	/// <summary>The legacy animation component; only its presence is asked for.</summary>
	public partial class Animation : Behaviour
	{
	}
}
