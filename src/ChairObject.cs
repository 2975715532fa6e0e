/*
 * One chair rank, naming its prefab by template ID.
 */
using UnityEngine;

[System.Serializable]
public class ChairObject
{
    [TemplateIDFieldAttribute(typeof(GameObject), "Chair Prefab", "Chair prefab to use for this rank" )]
    public int m_chairPrefabID;
}
