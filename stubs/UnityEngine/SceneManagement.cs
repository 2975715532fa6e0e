// Stand-in for the Unity engine: UnityEngine.SceneManagement. Scenes hold nothing: loading one destroys the objects not kept by DontDestroyOnLoad (Single mode), makes it the active scene and raises sceneLoaded.
using System;
using UnityEngine.Events;

namespace UnityEngine.SceneManagement
{
	public enum LoadSceneMode { Single = 0, Additive = 1 }

	public partial struct Scene
	{
		internal string m_name;
		public string name { get { return m_name; } }
		public bool IsValid() { return m_name != null; }
	}

	public static partial class SceneManager
	{
		private static Scene s_active;
		private static string s_pendingName;
		private static LoadSceneMode s_pendingMode;
		private static AsyncOperation s_pendingOp;

		public static event UnityAction<Scene, LoadSceneMode> sceneLoaded;

		/// <summary>The active scene; not valid until the host has loaded the first one.</summary>
		public static Scene GetActiveScene() { return s_active; }

		/// <summary>The scene loads at the start of the next frame.</summary>
		public static void LoadScene(string sceneName) { LoadScene(sceneName, LoadSceneMode.Single); }
		public static void LoadScene(string sceneName, LoadSceneMode mode) { LoadSceneAsync(sceneName, mode); }
		public static AsyncOperation LoadSceneAsync(string sceneName) { return LoadSceneAsync(sceneName, LoadSceneMode.Single); }
		/// <summary>The operation is done at the start of the first frame that finds allowSceneActivation true.</summary>
		public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode)
		{
			s_pendingName = sceneName;
			s_pendingMode = mode;
			s_pendingOp = new AsyncOperation();
			return s_pendingOp;
		}

		internal static void ProcessPendingLoad()
		{
			if (s_pendingOp == null) return;
			if (!s_pendingOp.allowSceneActivation) { s_pendingOp.m_progress = 0.9f; return; }
			AsyncOperation op = s_pendingOp;
			s_pendingOp = null;
			if (s_pendingMode == LoadSceneMode.Single) EngineLoop.DestroySceneObjects();
			Scene scene = new Scene { m_name = s_pendingName };
			if (s_pendingMode == LoadSceneMode.Single)
			{
				s_active = scene;
				Time.levelLoadTime = Time.time;
			}
			if (sceneLoaded != null) sceneLoaded(scene, s_pendingMode);
			op.isDone = true;
		}
	}
}
