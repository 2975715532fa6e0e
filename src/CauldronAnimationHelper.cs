using UnityEngine;

/// <summary>
/// CauldronBehaviour puts this on the cauldron's animator object; it has no members, only its
/// presence there counts.
/// </summary>
public class CauldronAnimationHelper : MonoBehaviour
{
}
