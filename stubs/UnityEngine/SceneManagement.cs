// Stand-in for the Unity engine: UnityEngine.SceneManagement. Scenes hold nothing; loading one only names it active and raises sceneLoaded.
using System;
using UnityEngine.Events;

namespace UnityEngine.SceneManagement
{
	public enum LoadSceneMode { Single = 0, Additive = 1 }

	public partial struct Scene
	{
		internal string m_name;
		internal int m_buildIndex;
		public string name { get { return m_name; } }
		public int buildIndex { get { return m_buildIndex; } }
		public bool isLoaded { get { return m_name != null; } }
		public bool IsValid() { return m_name != null; }
	}

	public static partial class SceneManager
	{
		private static Scene s_active = new Scene { m_name = "Boot", m_buildIndex = 0 };

		public static event UnityAction<Scene, LoadSceneMode> sceneLoaded;

		public static Scene GetActiveScene() { return s_active; }
		public static void LoadScene(string sceneName) { LoadScene(sceneName, LoadSceneMode.Single); }
		public static void LoadScene(string sceneName, LoadSceneMode mode) { }
		public static AsyncOperation LoadSceneAsync(string sceneName) { return LoadSceneAsync(sceneName, LoadSceneMode.Single); }
		public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode) { return new AsyncOperation(); }
	}
}
