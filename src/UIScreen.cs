/*
 * Base class for screens driven by UIManager: subclasses override the create, destroy, show and
 * hide hooks, and the internal methods call those hooks as the manager pushes, pops and toggles
 * screens. It also offers helpers to find a child by name at any depth and to instantiate and
 * place prefabs or buttons.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class UIScreen : MonoBehaviour
{
    protected UIManager uiManager = null;

    public virtual void OnScreenCreate(UIManager ui) {}
    public virtual void OnScreenDestroy(UIManager ui) {}
    public virtual void OnScreenShow(UIManager ui) {}
    public virtual void OnScreenHide(UIManager ui) {}

    /// <summary>
    /// Checks root's direct children first, then recurses into each child in order; returns null
    /// when nothing matches.
    /// </summary>
    public Transform FindChild(Transform root, string childName)
    {
        Transform ret = root.FindChild(childName);
        if (ret != null)
        {
            return ret;
        }
        for (int i = 0; i < root.childCount; ++i)
        { 
            ret = FindChild(root.GetChild(i), childName);
            if (ret != null)
            {
                return ret;
            }
        }
        return null;
    }

    /// <summary>
    /// Text goes to the first Text found in the new child, only when non-empty; anchoredPosition is
    /// then set to (x, y).
    /// </summary>
    public T AddChild<T>(Transform parent, GameObject prefab, float x, float y, bool preserveWorldPos = true, string text = null) where T : UnityEngine.Component
    {
        GameObject child = Instantiate(prefab);
        child.transform.SetParent(parent, preserveWorldPos);

        if (!string.IsNullOrEmpty(text))
        {
            child.GetComponentInChildren<Text>().text = text;
        }

        RectTransform rt = child.GetComponent<RectTransform>();
        rt.anchoredPosition = new Vector2(x, y);
        return child.GetComponent<T>();
    }

    public void AddButton(Transform parent, GameObject prefab, string text, float x, float y, UnityEngine.Events.UnityAction action)
    {
        AddChild<Button>(parent, prefab, x, y, true, text).onClick.AddListener(action);
    }

    // internals, do not touch unless a bug occurred or you're improving functionality
    internal UIScreen CreateScreen(UIManager manager)
    {
        // Stores the manager, then runs the create hook before the show hook.
        uiManager = manager;
        OnScreenCreate(manager);
        OnScreenShow(manager);
        return this;
    }

    internal UIScreen DestroyScreen(UIManager manager)
    {
        OnScreenDestroy(manager);
        // The destroy hook runs before immediate destruction; returning null lets the manager
        // clear its current screen in one assignment.
        transform.localPosition = new Vector3(0, 0, 100);
        DestroyImmediate(gameObject);
        return null;
    }

    internal void SetScreenActive(UIManager manager, bool active)
    {
        gameObject.SetActive(active);
        if (active)
        {
            OnScreenShow(manager);
        }
        else
        {
            OnScreenHide(manager);
        }
    }
}
