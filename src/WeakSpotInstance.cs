/*
 * Holds one weak spot's data and the UI object built for it, with public Action fields for enable,
 * disable, click and timeout. Activate loads the prefab once through AssetCacher and instantiates
 * it when no object exists and a GameClient with a PoolManager is present. It then shows the
 * object and records the parent. Deactivate hides and destroys the object and clears the cached
 * WeakSpotUI, so the next Activate builds a fresh instance.
 */
using System;
using UnityEngine;

[Serializable]
public class WeakSpotInstance
{
    [HideInInspector]
    public Action OnWeakspotEnabledEvent;
    [HideInInspector]
    public Action OnWeakspotDisabledEvent;
    [HideInInspector]
    public Action OnWeakspotClickedEvent;
    [HideInInspector]
    public Action OnWeakspotTimedOutEvent;

    WeakSpotData m_weakSpotData;
    RectTransform m_parent;
    GameObject m_weakSpotPrefab;
    Coroutine m_weakSpotCR;
    WeakSpotUI m_weakSpotUI;
    GameObject m_weakSpot;
    GameObject m_weakSpotContextObj;

    public WeakSpotInstance(WeakSpotData a_weakSpotData)
    {
        m_weakSpotData = a_weakSpotData;
    }

    public WeakSpotData WeakSpotData { get { return m_weakSpotData; } }
    public RectTransform Parent { get { return m_parent; } }
    public Coroutine WeakSpotCR { get { return m_weakSpotCR; } set { m_weakSpotCR = value; } }

    public bool IsActive
    {
        get
        {
            // Requires both an object and activeInHierarchy, so an object under an inactive parent
            // reads false.
            return m_weakSpot != null && m_weakSpot.activeInHierarchy;
        }
    }

    public WeakSpotUI WeakSpotUI
    {
        get
        {
            // Looked up from WeakSpot on first read and cached, so it needs WeakSpot to be set.
            if (m_weakSpotUI == null)
            {
                m_weakSpotUI = WeakSpot.GetComponent<WeakSpotUI>();
            }

            return m_weakSpotUI;
        }
    }

    public GameObject WeakSpot { get { return m_weakSpot; } set { m_weakSpot = value; } }

    public GameObject WeakSpotContextObj
    {
        get
        {
            // Cached after the first read, taken from the WeakSpotUI's ContextualizationFXObject.
            if (m_weakSpotContextObj == null)
            {
                m_weakSpotContextObj = WeakSpotUI.ContextualizationFXObject;
            }

            return m_weakSpotContextObj;
        }
    }

    public void Activate(RectTransform a_parent)
    {
        if (m_weakSpot == null)
        {
            if (m_weakSpotPrefab == null)
            {
                // The prefab is cached on the first Activate and reused for later instances.
                m_weakSpotPrefab = Platform.Utility.MonoSingleton<AssetCacher>.Instance.CacheAsset<GameObject>(m_weakSpotData.WeakSpotUITID, 1, AssetCacher.FlushMethod.Remove);
            }

            if (Platform.Utility.MonoSingleton<GameClient>.Instance != null && Platform.Utility.MonoSingleton<GameClient>.Instance.PoolManager != null)
            {
                m_weakSpot = UnityEngine.Object.Instantiate<GameObject>(m_weakSpotPrefab);
            }
        }

        if (m_weakSpot != null)
        {
            m_weakSpot.SetActive(true);
        }

        // The parent is recorded even when no object was created.
        m_parent = a_parent;
    }

    public void Deactivate()
    {
        if (m_weakSpot != null)
        {
            // Deactivated first because Unity's Destroy takes effect only at the end of the frame.
            m_weakSpot.SetActive(false);
            UnityEngine.Object.Destroy(m_weakSpot);
            m_weakSpot = null;
            m_weakSpotUI = null;
        }
    }
}
