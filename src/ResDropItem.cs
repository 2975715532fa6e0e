using UnityEngine;

/// <summary>
/// Drop an item into the players pocket.
/// </summary>
[PropertyFlagsAttribute(PropertyFlags.PF_SAVE)]
public class ResDropItem : Result, IReward
{
    //--------------------------------------------------
    // Constructor(s) and Destructor
    //--------------------------------------------------
    public ResDropItem()
        : base()
    {
    }

    /// <summary>
    /// Has no state to copy, so the copy is an empty instance.
    /// </summary>
    public ResDropItem(ResDropItem a_copy)
        : base()
    {
		// this is a no-op
    }

	public ResDropItem(int a_amount)
	{
	}

	/// <summary>
	/// No icon and a quantity of zero, so this reward shows nothing.
	/// </summary>
	Texture2D IReward.GetIcon()
	{
			return(null);
	}

	int IReward.GetQuantity()
	{
		return(0);
	}

	public override Result Clone()
	{
		return (new ResDropItem(this));
	}

    /// <summary>
    /// Run the result.
    /// </summary>
    /// <returns>bool</returns>
    public override bool RunResult( EventParticipant a_participant )
	{
		// Always reports success without dropping anything.
		return (true);
	}

	/// <summary>
	/// Returns null, so callers get no LootTableReward from this result.
	/// </summary>
	public LootTableReward GetReward(EventParticipant a_participant)
	{
		return(null);
	}
}
