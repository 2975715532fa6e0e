/*
 * Weighted random table of item TIDs gated by minimum level and new-game count. Roll sorts once,
 * draws a value below the cached total weight, then walks entries by descending weight and returns
 * the first eligible entry at or past the drawn point.
 */
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class ItemPackTable : ScriptableObject
{
    [SerializeField] public List<Entry> m_items = new List<Entry>();

    [System.Serializable]
    public class Entry
    {
        [SerializeField][TemplateIDField(typeof(ItemAsset), "Item")] private int m_itemTID;
        [SerializeField] private int m_minLevel;
        [SerializeField] private int m_minNewGameCount;
        [SerializeField] private int m_weight = 1;

        public int ItemTID { get { return m_itemTID; } }
        public int MinLevel { get { return m_minLevel; } }
        public int MinNewGameCount { get { return m_minNewGameCount; } }
        public int Weight { get { return m_weight; } }
    }


    
    private bool m_sorted = false;
    private int m_totalWeight = 0;
    private System.Random m_randomNum = new System.Random();
    /// <summary>
    /// Copied from GlobalStats at the start of each Roll, before CanAdd compares entry minimums
    /// against them.
    /// </summary>
    private long m_currentLevel;
    private long m_newGameCount;

    private void Sort()
    {
        if (m_sorted) { return; }

        m_totalWeight = 0;
        foreach (Entry e in m_items)
        {
            int left = 1;
            if (e.Weight > 0)
            {
                left = e.Weight;
            }
            m_totalWeight += left;
        }
        // Sorts by descending Weight, reordering m_items itself; the total above is not recomputed
        // if the entries change later.
        m_items.Sort(delegate(Entry a_left, Entry a_right) { return a_right.Weight - a_left.Weight; });

        m_sorted = true;
    }

    public int Roll(Dictionary<int, bool> a_filter)
    {
        Sort();

        int v = m_randomNum.Next(0, m_totalWeight);
        int default_value = 0;

        m_currentLevel = GlobalStats.CurrentLevel;
        m_newGameCount = GlobalStats.NewGameCount;

        foreach (Entry e in m_items)
        {
            int left = 1;
            if (e.Weight > 0)
            {
                left = e.Weight;
            }

            // With weights 5, 3 and 2 and v = 6, v is 1 after the first entry, which becomes the
            // fallback if eligible; v is -2 after the second, which is returned if eligible, and
            // otherwise the third is tried.
            v -= left;
            if (v < 0)
            {
                if (this.CanAdd(e, a_filter))
                {
                    return e.ItemTID;
                }
            }
            else
            {
                if (this.CanAdd(e, a_filter))
                {
                    default_value = e.ItemTID;
                }
            }
        }

        // Reached when no entry at or past the drawn point qualifies: this is the last eligible
        // earlier entry, or 0 if no entry qualifies.
        return default_value;
    }

    private bool CanAdd(Entry a_entry, Dictionary<int, bool> a_filter)
    {
        if (a_filter != null && a_filter.ContainsKey(a_entry.ItemTID))
        {
            return false;
        }

        if (a_entry.MinNewGameCount > m_newGameCount)
        {
            return false;
        }

        if (a_entry.MinLevel > m_currentLevel)
        {
            return false;
        }

        if (InventoryManager.CanAdd(a_entry.ItemTID) == false)
        {
            return false;
        }

        return true;
    }
}
