using System.Collections.Generic;
using UnityEngine;
using Logger = Platform.Logging.Logger;

/// <summary>
/// The screen that covers the canvas while a zone or the game loads. There is at most one; it
/// stays on top of the canvas's other children (below those marked DrawOverLoadingScreen, unless
/// the game is shutting down) and goes away on Kill or when its kill event is raised.
/// </summary>
public class LoadingScreen : MonoBehaviour
{
	private const string NAME = "LoadingScreen";
	private const string SUBSYSTEM = "LoadingScreen";

	private EventManager m_eventManager;
	private ClickerEvents? m_killEvent;

	public static LoadingScreen Instance { get; private set; }

	public static bool HasInstance
	{
		get { return Instance != null; }
	}

	/// <summary>
	/// While set, the loading screen covers even the objects marked to draw over it.
	/// </summary>
	public static bool OverrideOrderForShutdown { get; set; }

	/// <summary>
	/// The zone being loaded, or null.
	/// </summary>
	public string Zone { get; private set; }

	public static string GetName()
	{
		return NAME;
	}

	/// <summary>
	/// Shows the loading screen (or keeps the one shown) for the zone; with an event and a manager
	/// it closes itself when that event is raised.
	/// </summary>
	public static LoadingScreen CreateLoadingScreen(string a_zone, ClickerEvents? a_killEvent = null, EventManager a_eventManager = null)
	{
		if (Instance == null)
		{
			Canvas canvas = FindObjectOfType<Canvas>();
			GameObject screen = new GameObject(NAME, typeof(RectTransform));
			if (canvas != null)
			{
				UIUtils.SetParent(screen.GetComponent<RectTransform>(), canvas.transform, -1, false);
			}
			Instance = screen.AddComponent<LoadingScreen>();
		}

		Logger.LogStatus(SUBSYSTEM, "Loading " + (a_zone ?? "the game"));
		Instance.Zone = a_zone;
		Instance.Unregister();
		if (a_killEvent.HasValue && a_eventManager != null)
		{
			Instance.m_killEvent = a_killEvent;
			Instance.m_eventManager = a_eventManager;
			a_eventManager.RegisterForEvent(a_killEvent.Value, Instance.OnKillEvent);
		}
		CheckOrder();
		return Instance;
	}

	public static void Kill()
	{
		if (Instance != null)
		{
			Instance.Unregister();
			Destroy(Instance.gameObject);
			Instance = null;
		}
	}

	/// <summary>
	/// Puts the loading screen back on top of its siblings.
	/// </summary>
	public static void CheckOrder()
	{
		if (Instance == null || Instance.transform.parent == null)
		{
			return;
		}
		Transform parent = Instance.transform.parent;
		Instance.transform.SetAsLastSibling();
		if (OverrideOrderForShutdown)
		{
			return;
		}
		List<Transform> drawOver = new List<Transform>();
		for (int i = 0; i < parent.childCount; ++i)
		{
			if (parent.GetChild(i).GetComponent<DrawOverLoadingScreen>() != null)
			{
				drawOver.Add(parent.GetChild(i));
			}
		}
		drawOver.ForEach(a_child => a_child.SetAsLastSibling());
	}

	private void OnKillEvent(EventParticipant a_participant, ClickerEvents a_event)
	{
		Kill();
	}

	private void Unregister()
	{
		if (m_eventManager != null && m_killEvent.HasValue)
		{
			m_eventManager.UnregisterEvent(m_killEvent.Value, OnKillEvent);
		}
		m_eventManager = null;
		m_killEvent = null;
	}

	protected void OnDestroy()
	{
		if (Instance == this)
		{
			Unregister();
			Instance = null;
		}
	}
}
