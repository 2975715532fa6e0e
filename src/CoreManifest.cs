/*
 * Base for manifests; each read of NextUID returns the current counter and then increments it.
 */
using UnityEngine;

public abstract class CoreManifest
{
    protected CoreManifest()
    {

    }

    private int m_NextUID;

    protected int NextUID
    {
        get { return m_NextUID++; }
        private set { m_NextUID = value; }
    }
}
