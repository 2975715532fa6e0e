/*
 * Pools GameObject copies of one prefab. m_instances records every copy this pool has created, and
 * m_stack holds the ones handed back and waiting for reuse. Get reuses a waiting copy before
 * creating a new one. Release accepts only this pool's own copies, deactivates them and moves them
 * under the default parent.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class CullGameObjectPool
{
    private readonly List<GameObject> m_instances = new List<GameObject> ();
    private readonly Stack<GameObject> m_stack = new Stack<GameObject> ();

    private GameObject m_prefab;
    private Transform m_defaultParent;

    public GameObject Prefab {
        get {
            return m_prefab;
        }
    }

    public Transform DefaultParent {
        get {
            return m_defaultParent;
        }
    }

    public int CountAll {
        get {
            return m_instances.Count;
        }
    }

    public int CountInactive {
        get {
            return m_stack.Count;
        }
    }

    public int CountActive {
        get {
            // Example: 5 copies created and 2 released gives 3 active.
            return CountAll - CountInactive;
        }
    }

    public CullGameObjectPool (GameObject a_prefab, Transform a_defaultParent)
    {
        m_prefab = a_prefab;
        m_defaultParent = a_defaultParent;
    }

    public void Clear ()
    {
        m_stack.Clear ();
        // Destroys every copy this pool created, including ones still handed out to callers.
        for (int i = m_instances.Count - 1; i >= 0; --i) {
            if (m_instances [i] != null) {
                GameObject.Destroy (m_instances [i]);
            }
        }
        m_instances.Clear ();
    }

    public GameObject Get ()
    {
        GameObject instance = null;
        if (m_stack.Count > 0) {
            // A reused copy is still inactive from Release, and the caller must activate and
            // parent it.
            instance = m_stack.Pop ();
        } else if (m_prefab != null) {
            // A new copy has no parent and the prefab's own active state. It returns null when
            // there is no prefab and nothing is waiting.
            instance = GameObject.Instantiate (m_prefab);
            m_instances.Add (instance);
        }

        return instance;
    }

    public void Release (GameObject a_object)
    {
        // Ignores null, copies already waiting and objects this pool did not create, so releasing
        // twice does not push one copy twice.
        if (a_object == null ||
            m_stack.Contains (a_object) ||
            !m_instances.Contains (a_object)) {
            return;
        }

        if (a_object.activeSelf) {
            a_object.SetActive (false);
        }

        if (m_defaultParent != null) {
            // worldPositionStays is false, so local position, rotation and scale are kept under
            // the new parent.
            a_object.transform.SetParent (m_defaultParent, false);
        }

        m_stack.Push (a_object);
    }
}
