using Platform;
using Platform.Logging;
using Platform.Utility;
using UnityEngine;

#pragma warning disable 0618 //This disables all warnings of deprecated functions

/// <summary>
/// Controls when the FeastHallUpgradeButton is active.
/// Turns itself off after first check.
/// </summary>
public class FeastHallUpgradeButtonBehavior : MonoBehaviour
{
    [SerializeField]
    private UnityEngine.UI.Button m_targetObject = null;

	// Use this for initialization
	void Start () 
    {
        // The lock is lifted once the player has started a new game at least once or holds any
        // upgrade spell.
        bool hasBasicSpells = ((long)GlobalStats.NewGameCount > 0 || InventoryManager.GetCollectedSpells(SpellTab.Upgrade).CountOrZero() > 0);

        if (m_targetObject != null)
        {
            // The button is only made interactable when the lock is removed; while the lock shows,
            // the button stays disabled.
            m_targetObject.interactable = hasBasicSpells;
        }
        // The lock object hides itself once spells are available, and because this runs only in
        // Start it is not re-checked later.
        gameObject.SetActive(!hasBasicSpells);
	}

}
