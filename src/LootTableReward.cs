using UnityEngine;

/// <summary>
/// Base class for the various rewards that can be dropped
/// after a boss battle.
/// </summary>
public abstract class LootTableReward
{
	//--------------------------------------------------
	// Public properties
	//--------------------------------------------------
	/// <summary>
	/// This is used to simplify any combining that
	/// should occur.
	/// </summary>
	[PropertyFlagsAttribute(PropertyFlags.PF_SAVE)]
	public int TemplateID;

	//--------------------------------------------------
	// Constructor(s) and Destructor
	//--------------------------------------------------
	protected LootTableReward()
	{
	}


	/// <summary>
	/// Defaults to false, so rewards are kept apart unless a subclass opts in to combining.
	/// </summary>
	public virtual bool CombineRewards
	{
		get { return false; }
	}

	/// <summary>
	/// Empty by default; only subclasses that return true from CombineRewards have reason to
	/// override.
	/// </summary>
	public virtual void Combine(LootTableReward a_reward) {}
}
