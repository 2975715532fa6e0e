using UnityEngine;

/// <summary>
/// A reward that can show itself: an icon and how many of it are given.
/// </summary>
public interface IReward
{
	Texture2D GetIcon();
	int GetQuantity();
}
