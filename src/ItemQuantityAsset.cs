/*
 * Pairs an item asset with a serialized count that defaults to one; spell recipes list these
 * pairs.
 */
using System;
using Platform.Utility;

[Serializable]
public class ItemQuantityAsset
{
    public ItemAsset m_item;

    public int m_quantity = 1;

    public ItemAsset Item
    {
        get
        {
            return this.m_item;
        }
    }

    public int Quantity
    {
        get
        {
            return this.m_quantity;
        }
    }
}
