/// <summary>
/// An object in the scene the player collects by clicking it.
/// </summary>
public interface IClickCollect
{
	/// <summary>
	/// Called when the player has clicked on this collectable; a_alreadyCollected is the number
	/// already collected this frame.
	/// </summary>
	void CollectClicked(int a_alreadyCollected);

	/// <summary>
	/// Whether the click also counts as an attack on the enemy.
	/// </summary>
	bool ProcessAttackOnClick();
}
