using UnityEngine;

/// <summary>
/// One cauldron rank: its prefab and the cauldron level from which it shows.
/// </summary>
[System.Serializable]
public class CauldronObjects
{
    [TemplateIDFieldAttribute(typeof(GameObject), "Cauldron Prefab", "Cauldron prefab to use for this rank" )]
    public int m_cauldronPrefabID;

    public int m_requiredCauldronLevel;
}
