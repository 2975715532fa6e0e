using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The cover over the game's canvas while the game or a scene loads. There is one at a time: it
/// closes on Kill, or when the event it was opened for is raised. Opened for a zone, it loads that
/// scene behind itself and lets the scene in once it is up. It stays the canvas's top child, under
/// only the objects marked with DrawOverLoadingScreen (and over them too once shutting down).
/// </summary>
public class LoadingScreen : MonoBehaviour
{
    private const string NAME = "LoadingScreen";

    private EventManager m_eventManager;
    private ClickerEvents m_closeEvent;
    private bool m_loadingZone;
    private bool m_shown;

    public static LoadingScreen Instance { get; private set; }

    public static bool HasInstance { get { return Instance != null; } }

    /// <summary>
    /// True once the screen has been up for a frame, so what it covers is hidden.
    /// </summary>
    public static bool IsInitialized { get { return HasInstance && Instance.m_shown; } }

    public static bool OverrideOrderForShutdown { get; set; }

    /// <summary>
    /// The name of the screen's object on the canvas.
    /// </summary>
    public static string GetName()
    {
        return NAME;
    }

    /// <summary>
    /// Shows the screen if it is not up. With an event manager, the screen closes when it raises
    /// a_closeEvent; with a zone, that scene starts loading.
    /// </summary>
    public static void CreateLoadingScreen(string a_zone = null, ClickerEvents a_closeEvent = default(ClickerEvents), EventManager a_eventManager = null)
    {
        if (!HasInstance)
        {
            GameObject screen = new GameObject(NAME, typeof(RectTransform));
            RectTransform rect = (RectTransform)screen.transform;
            Canvas canvas = FindObjectOfType<Canvas>();
            if (canvas != null)
            {
                rect.SetParent(canvas.transform, false);
            }
            rect.anchorMin = Vector2.zero;
            rect.anchorMax = Vector2.one;
            rect.offsetMin = Vector2.zero;
            rect.offsetMax = Vector2.zero;
            screen.AddComponent<Image>().color = Color.black;
            Instance = screen.AddComponent<LoadingScreen>();
        }

        if (a_eventManager != null)
        {
            Instance.ListenForClose(a_eventManager, a_closeEvent);
        }

        if (!string.IsNullOrEmpty(a_zone))
        {
            Instance.m_loadingZone = true;
            SceneLoader.Instance.LoadScene(a_zone);
        }

        CheckOrder();
    }

    public static void Kill()
    {
        if (HasInstance)
        {
            Instance.Close();
        }
    }

    /// <summary>
    /// Puts the screen over the other children of its parent, then the DrawOverLoadingScreen ones
    /// over it unless the game is shutting down.
    /// </summary>
    public static void CheckOrder()
    {
        if (!HasInstance)
        {
            return;
        }

        Transform screen = Instance.transform;
        screen.SetAsLastSibling();
        Transform parent = screen.parent;
        if (OverrideOrderForShutdown || parent == null)
        {
            return;
        }

        List<Transform> drawOver = new List<Transform>();
        for (int i = 0; i < parent.childCount; ++i)
        {
            Transform child = parent.GetChild(i);
            if (child.GetComponent<DrawOverLoadingScreen>() != null)
            {
                drawOver.Add(child);
            }
        }
        foreach (Transform child in drawOver)
        {
            child.SetAsLastSibling();
        }
    }

    private void ListenForClose(EventManager a_eventManager, ClickerEvents a_closeEvent)
    {
        StopListening();
        m_eventManager = a_eventManager;
        m_closeEvent = a_closeEvent;
        m_eventManager.RegisterForEvent(m_closeEvent, OnCloseEvent);
    }

    private void StopListening()
    {
        if (m_eventManager != null)
        {
            m_eventManager.UnregisterEvent(m_closeEvent, OnCloseEvent);
            m_eventManager = null;
        }
    }

    private void OnCloseEvent(EventParticipant a_participant, ClickerEvents a_event)
    {
        Close();
    }

    private void Close()
    {
        StopListening();
        if (Instance == this)
        {
            Instance = null;
        }
        Destroy(gameObject);
    }

    private void Update()
    {
        // The first frame draws the cover; the scene behind it may come in from the next one.
        if (m_shown && m_loadingZone)
        {
            m_loadingZone = false;
            SceneLoader.Instance.AllowSceneActivation();
        }
        m_shown = true;
    }

    private void OnDestroy()
    {
        StopListening();
        if (Instance == this)
        {
            Instance = null;
        }
    }
}
