/*
 * Serializable world groupings: WorldBundle is a template object exposing its list of World
 * entries, and WorldBundleInfo pairs an asset reference to a bundle with an unlock code and a
 * separately entered world count.
 */
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class WorldBundle : TemplateObject
{
	[SerializeField] private List<World> m_worlds;
	public List<World> Worlds { get { return m_worlds; } }
}

[System.Serializable]
public class WorldBundleInfo
{
	[SerializeField, AssetRef.Set( 2 )] private AssetRef m_worldBundleRef;
	[SerializeField] private string m_unlockCode;
	[SerializeField] private int m_numberOfWorlds;

	public AssetRef WorldBundleRef { get { return m_worldBundleRef; } }
	public string UnlockCode { get { return m_unlockCode; } }
	public int NumberOfWorlds { get { return m_numberOfWorlds; } }
}
