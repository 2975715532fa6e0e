using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/* 
 * Generic screen navigation system. Meant to be used in conjunction with
 * prefabs of panels that can be switched to and from
 * 
 * Generally, you want a singleton of UIManager instantiated somewhere that
 * has ScreenInfo's inspector-populated with UI Panel prefab references
 * 
 * Pushing screens generally checks string key into its list/dict and clones
 * UI Screen prefab, placing a copy of it on top. The prefab instance can have
 * various other components attached for instance-in-time management
 * 
 * e.g.
 * <code>
 *      UIManager um;
 *      um.PushScreen("Main Settings");
 *      ... // play with controls
 *      um.PopScreen();
 * </code>
 */

[Serializable]
public class UIManager : MonoBehaviour
{
    /// <summary>
    /// Maps a string id to the template id of a screen prefab.
    /// </summary>
    [Serializable]
    public class ScreenInfo
    {
        [SerializeField]
        public string id;
        
        [SerializeField] [TemplateIDField(typeof(GameObject), "Daily Reward Prefab", "Daily Reward Prefab")]
        public int m_screenTID;

        /// <summary>
        /// The name becomes the id, and the prefab's template id is kept for loading the screen.
        /// </summary>
        public ScreenInfo(GameObject prefab, string screenName)
        { 
            id = screenName; 
            m_screenTID = (int)PoolUtility.GetTemplateID(prefab);
        }
    }

    public List<ScreenInfo> prefabs = new List<ScreenInfo>();
    private UIScreen currentScreen;
    private List<UIScreen> screens = new List<UIScreen>();

    public Canvas Canvas
    {
        get;
        private set;
    }

    /// <summary>
    /// Returns the first entry matching the id; duplicates after it are never reached. Unknown ids
    /// give null.
    /// </summary>
    private GameObject GetPrefab(string id)
    {
        foreach (ScreenInfo s in prefabs)
        { 
            if (s.id == id)
            {
                GameObject panel = Platform.Utility.MonoSingleton<AssetCacher>.Instance.CacheAsset<GameObject>(s.m_screenTID, 1, AssetCacher.FlushMethod.Remove);
                return panel;
            }
        }

        return null;
    }

    public UIScreen PushScreen(string id, bool keepCurrent = true, bool hideCurrent = true)
    {
        return PushScreen<UIScreen>(id, keepCurrent, hideCurrent);
    }

    /// <summary>
    /// The current screen is hidden and kept on the stack by default; with keepCurrent false it
    /// only gets OnScreenDestroy, its object is not destroyed here.
    /// </summary>
    public T PushScreen<T>(string id, bool keepCurrent = true, bool hideCurrent = true) where T : UIScreen
    {
        UIScreen next = CreateScreen<UIScreen>(id);
        if (next == null)
            return null;

        if (currentScreen != null)
        {
            if (hideCurrent)
                currentScreen.SetScreenActive(this, false);

            if (keepCurrent)
                screens.Add(currentScreen);
            else
                currentScreen.OnScreenDestroy(this);
        }

        // Creation is looked up as UIScreen and cast to T afterwards, so a wrong T yields null
        // while the screen stays current.
        return (currentScreen = next.CreateScreen(this)) as T;
    }

    public T CreateScreen<T>(string id) where T : Component
    {
        // The canvas is found lazily from the manager's parent on first use.
        GetCanvas();

        GameObject newScreen = GetPrefab(id);

        if (newScreen != null)
        {
            GameObject inst = Instantiate(newScreen);

            inst.GetComponent<RectTransform>().SetParent(Canvas.transform, false);
            inst.name = id;
            return inst.GetComponent<T>();
        }

        return null;
    }

    /// <summary>
    /// Pops until the named screen is current; if it is never found, the whole stack is emptied.
    /// </summary>
    public void PopTilScreen(string screenName)
    {
        while (currentScreen != null && currentScreen.name != screenName)
        {
            PopScreen();
        }
    }

    public void PopScreen(string screenName)
    {
        if (currentScreen != null && currentScreen.name == screenName)
        {
            PopScreen();
        }
    }

    /// <summary>
    /// Destroys the current screen and reactivates the last kept one, which gets OnScreenShow
    /// again.
    /// </summary>
    public void PopScreen()
    {
        if (currentScreen != null)
        {
            currentScreen = currentScreen.DestroyScreen(this);
        }

        if (screens.Count > 0)
        {
            currentScreen = screens[screens.Count - 1];
            screens.RemoveAt(screens.Count - 1);
            currentScreen.SetScreenActive(this, true);
        }
    }

    public void PopAllScreens()
    {
        if (currentScreen != null)
        {
            currentScreen = currentScreen.DestroyScreen(this);
        }

        while (screens.Count > 0)
        {
            screens[screens.Count - 1].DestroyScreen(this);
            screens.RemoveAt(screens.Count - 1);
        }
    }

    public void AddPrefab(GameObject newObj)
    {
        prefabs.Add(new ScreenInfo(newObj, newObj.name));
    }

    public void RemovePrefab(string id)
    {
        for (int i = 0; i < prefabs.Count; ++i)
        {
            if (prefabs[i].id == id)
            {
                prefabs.RemoveAt(i);
                return;
            }
        }
    }

    /// <summary>
    /// Only searches when the canvas is not yet set; without a parent Canvas stays null.
    /// </summary>
    private void GetCanvas()
    {
        if (Canvas != null)
        {
            return;
        }
        if (transform.parent != null)
        {
            Canvas = transform.parent.gameObject.GetComponentInChildren<Canvas>();
        }
    }

    /// <summary>
    /// Children are copied to a list first because DestroyImmediate would shift indices while
    /// iterating.
    /// </summary>
    public void ClearCanvas(List<string> a_skip = null)
    {
        GetCanvas();
        List<GameObject> objs = new List<GameObject>();
        for (int i = 0; i < Canvas.transform.childCount; ++i)
        { 
            objs.Add(Canvas.transform.GetChild(i).gameObject);
        }
        foreach (GameObject o in objs)
        { 
            if (a_skip != null && a_skip.Contains(o.name))
            { 
                continue; 
            }
            DestroyImmediate(o);
        }
    }
}
