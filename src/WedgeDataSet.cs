using UnityEngine;
using System.Collections.Generic;
using Platform.Logging;
/// <summary>
/// DataTemplate: Wedge Data Set
/// </summary>
public class WedgeDataSet : TemplateObject
{
    [System.Serializable]
    public class WedgeDataObject
    {
        /// <summary>
        /// An ID referencing a prefab template. The default of 0 is kept when no prefab is chosen.
        /// </summary>
        [TemplateIDField(typeof(TemplateID), "Wedge Prefab", "Individual wedge prefab")]
        [SerializeField]
        protected int           m_wedgePrefabID    = 0;    public int              WedgePrefabID       { get { return m_wedgePrefabID; } }
    }


    /// <summary>
    /// List of wedge prefabs to be used in the world. They are used in the order of the list
    /// </summary>
    [SerializeField, Tooltip("List of wedge prefabs to be used in the world. They are used in the order of the list")]
    protected List<WedgeDataObject> m_sortedWedgePrefabs = new List<WedgeDataObject>();
    /// <summary>
    /// Returns the live list rather than a copy. Callers that modify it change the data set's
    /// segment order.
    /// </summary>
    public    List<WedgeDataObject> SortedWedgePrefabs   { get { return m_sortedWedgePrefabs; } }

}
