/*
 * Common base for these store creators: each supplies display data and may accept a quantity, and
 * ToString prints its first display entry or falls back to the default.
 */
using System.Collections.Generic;

/// <summary>
/// Base class for the in house store creators.
/// </summary>
public abstract class EverStoreCreator : Store.Creator
{
    public abstract List<CommonDisplayData> GetDisplayData(object a_created = null);

    public virtual void SetQuantity(int p) { }

    public override string ToString()
    {
        List<CommonDisplayData> displayDataList = GetDisplayData();
        if (displayDataList == null || displayDataList.Count == 0)
        {
            return base.ToString();
        }
        return displayDataList[0].ToString();
    }
}
