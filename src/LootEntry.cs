using UnityEngine;

[System.Serializable]
public class LootEntry
{
    // The ItemTID cannot change.
    // 
    // When adding entries or changing their order in a LootTableAsset,
    // it may change they way previously generated reward results are interpreted.

    [SerializeField][TemplateIDField(typeof(ItemAsset), "Item")] private int m_itemTID;
    [SerializeField] private int m_minimumLevel;
    /// <summary>
    /// Each element is an Instruction.PopupCondition, the type this SerializedList is built with.
    /// </summary>
    [SerializeField] private SerializedList m_alwaysDropConditions = new SerializedList(typeof (Instruction.PopupCondition));
    [SerializeField] private RequirementList m_canDropConditions = new RequirementList();

    public int ItemTID { get { return m_itemTID; } }
    public int MinimumLevel { get { return m_minimumLevel; } }
    public SerializedList AlwaysDropConditions { get { return m_alwaysDropConditions; } }
    public RequirementList CanDropConditions { get { return m_canDropConditions; } }
}
