/*
 * Builds a reward list by rolling each configured ItemPackTable its set number of times and
 * returning the rolled item TIDs, keeping unique items from appearing twice in one pack.
 */
using System.Collections.Generic;
using UnityEngine;

public class ItemPack : ItemPackBase
{
    // Members.
    [SerializeField] private List<Entry> m_tables = new List<Entry>();

    // Operation.
    public override List<int> Roll()
    {
        // One filter is shared by every table in this roll, so unique TIDs added to it are
        // rejected by ItemPackTable.CanAdd in all later rolls.
        Dictionary<int, bool> filter = new Dictionary<int, bool>();

        List<int> items = new List<int>();
        foreach (Entry e in m_tables)
        {
            for (int i = 0; i < e.m_rollCount; ++i)
            {
                // Roll it.
                int itemTID = e.m_table.Roll(filter);

                // No more drop.
                if (itemTID == tid.NULL)
                {
                    // Ends only this entry's remaining rolls; the loop then moves on to the next
                    // table entry.
                    break;
                }

                // Find item asset.
                ItemAsset asset = InventoryManager.FindItemByTID(itemTID);

                // No such asset.
                if (asset == null)
                {
                    break;
                }

                // Unique item.
                if (asset.IsUnique)
                {
                    // Add to filter.
                    filter.Add(itemTID, true);
                }

                // Add new item.
                items.Add(itemTID);
            }
        }
        return items;
    }

    [System.Serializable]
    public class Entry
    {
        public ItemPackTable m_table;
        public int m_rollCount;
    }
}
