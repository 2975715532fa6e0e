/*
 * Runs one asynchronous scene load at a time. LoadScene starts the load and records the scene name
 * as a busy marker, and the sceneLoaded callback, registered while the component is enabled,
 * clears that marker and the operation. Passing false for activation holds the finished scene
 * until AllowSceneActivation is called, while LoadLevelProgress reports progress, or null when
 * idle.
 */
using Platform.Logging;
using Platform.Utility;
using UnityEngine;
using UnityEngine.SceneManagement;
using Logger = Platform.Logging.Logger;

public class SceneLoader : MonoSingleton<SceneLoader>
{
	private const string SUB_SYSTEM = "SceneLoader";
	private string m_loadingScene = null;
	private bool m_allowActivation;

	private AsyncOperation m_loadLevelOperation = null;

	public SceneLoader()
	{
	}

	protected override bool DestroyGameObjectOnQuit { get { return true; } }

	public float? LoadLevelProgress
	{
		get
		{
			if (m_loadLevelOperation != null)
			{
				return m_loadLevelOperation.progress;
			}
			return null;
		}
	}

	public void AllowSceneActivation()
	{
		if (m_loadLevelOperation != null)
		{
			m_loadLevelOperation.allowSceneActivation = true;
		}
	}

	protected void Init()
	{
		UnityObject_Extension.DontDestroyOnLoad(gameObject);
	}

	private void OnEnable()
	{
		SceneManager.sceneLoaded += OnLevelFinishedLoading;
	}

	private void OnDisable()
	{
		SceneManager.sceneLoaded -= OnLevelFinishedLoading;
	}

	/// <summary>
	/// Fires for every scene load, not only those started here, and clears the pending state either
	/// way.
	/// </summary>
	private void OnLevelFinishedLoading(Scene a_scene, LoadSceneMode a_mode)
	{
		Logger.LogStatus(SUB_SYSTEM, string.Format( "Loaded scene: \"{0}\" {1}", m_loadingScene, new string('-', 50)));
		m_loadingScene = null;
		m_loadLevelOperation = null;
	}

	public void LoadScene(string a_sceneName, bool a_allowActivation = false)
	{
		// A second request while m_loadingScene is set is logged and dropped, not queued.
		if (!string.IsNullOrEmpty(m_loadingScene))
		{
			Logger.LogError(SUB_SYSTEM, "LoadScene called while loading a new scene");
			return;
		}

		if (string.IsNullOrEmpty(a_sceneName))
		{
			Logger.LogError(SUB_SYSTEM, "Scene name is null or empty");
			return;
		}

		Logger.LogStatus(SUB_SYSTEM, string.Format( "Load scene: \"{0}\" {1}", a_sceneName, new string('=', 100)));

		MemoryDisplay.Free();

		this.m_allowActivation = a_allowActivation;
		m_loadingScene = a_sceneName;

		Logger.LogStatus(SUB_SYSTEM, string.Format( "Calling load level for scene: \"{0}\"", m_loadingScene));
		m_loadLevelOperation = UnityEngine.SceneManagement.SceneManager.LoadSceneAsync(m_loadingScene);
		// Clearing the name on failure keeps later LoadScene calls from being rejected as
		// overlapping.
		if (m_loadLevelOperation == null)
		{
			Logger.LogError(SUB_SYSTEM, string.Format( "Scene could not be loaded: \"{0}\"", m_loadingScene));
			m_loadingScene = null;
			return;
		}
		m_loadLevelOperation.allowSceneActivation = m_allowActivation;
	}
}
