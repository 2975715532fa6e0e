/*
 * Drives a wheel of menu items, one for each slerp anchor point, each showing a level offset from
 * the current combat level. Advance and Decrease animate every item one anchor forward or back. A
 * coroutine then waits until no item is animating, reorders m_menuItems so list index matches
 * anchor slot again, and can scrub combat to the new level and redraw. Fast forward repeats the
 * advance step at a tenth of the duration until one level below the highest, then scrubs to the
 * highest. New moves are blocked by m_canChangeLevel, IsAdvanceDecreaseActive and IsAnimating.
 * Combat and planet events set IsInteractable and m_canChangeLevel, and a warning popup can be
 * shown first when leaving a boss level after a hero ability was used.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Platform.Logging;
using Platform.Utility;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;

public class RotatingMenu : MonoBehaviour
{
	#region Constants

	/// <summary>
	/// Default anchor count. With five anchors the center slot is 2, which equals Length/2 in
	/// CalculateLevelOffset.
	/// </summary>
	private const int NUM_MENU_ITEMS = 5;
	/// <summary>
	/// On advance each item moves to anchor index+1, so item 1 lands in the center. On decrease
	/// each moves to index-1, so item 3 lands there. That item gets the max scale.
	/// </summary>
	private const int INDEX_MOVING_TO_CENTER_ON_ADVANCE = 1;
	private const int INDEX_MOVING_TO_CENTER_ON_DECREASE = 3;
	/// <summary>
	/// These slot meanings match CalculateLevelOffset: slot 2 shows the base level, slot 1 the next
	/// level and slot 3 the previous one.
	/// </summary>
	private const int CURRENT_LEVEL_INDEX = 2;
	private const int PREVIOUS_LEVEL_INDEX = 3;
	private const int NEXT_LEVEL_INDEX = 1;

	#endregion

	#region Members

	[SerializeField] [TemplateIDField(typeof(GameObject), "Menu Item Prefab", "Menu Item Prefab")]
	protected int m_RotatingMenuItemPrefabID = 0;

	[SerializeField] protected float m_AnimationDuration = 1.0f;

	[SerializeField] protected Transform m_menuItemContainer;
	/// <summary>
	/// Scale for the item in or entering the center slot; every other item gets m_MinScaleFactor.
	/// </summary>
	[SerializeField] protected Vector3 m_MaxScaleFactor = new Vector3(1.28f, 1.28f, 1.28f);
	[SerializeField] protected Vector3 m_MinScaleFactor = new Vector3(1.0f, 1.0f, 1.0f);
	[SerializeField] protected Button m_fastForwardButton;
	/// <summary>
	/// One menu item is created for each point. Index 0 shows the highest offset level and the last
	/// index the lowest.
	/// </summary>
	[SerializeField] protected Vector3[] m_SlerpAnchorPoints = new Vector3[NUM_MENU_ITEMS];

	[SerializeField]
	private LocalizationText m_transitionWarningTitle;
	[SerializeField]
	private LocalizationText m_transitionWarningBody;

	private List<RotatingMenuItem> m_menuItems = new List<RotatingMenuItem>();

	/// <summary>
	/// Set false by a scrub, a planet transition or a win at the highest level. OnLevelReady and
	/// OnTransitionComplete set it back to true.
	/// </summary>
	private bool m_canChangeLevel = true;
	/// <summary>
	/// Set when any hero ability starts and reset when a fight begins. It is read by
	/// ShouldShowTransitionWarning.
	/// </summary>
	private bool m_abilityUsed = false;
	/// <summary>
	/// Non-null while the fast-forward chain runs, which blocks further fast-forward clicks.
	/// </summary>
	private Coroutine m_fastForwardCR;

	#endregion

	#region Properties

	public bool IsAdvanceDecreaseActive { get; private set; }

	public bool IsInteractable { get; private set; }

	public bool IsAnimating
	{
		get
		{
			// True if any item is still mid-animation. The completion coroutines poll this.
			return (m_menuItems.Find(menuItem => menuItem.IsAnimating) != null);
		}
	}

	#endregion

	void Start()
	{
		// Subscriptions are made only when Game, Combat and Planet exist at Start. OnDestroy
		// removes the same set.
		if (Game.instance != null)
		{
			Game.instance.OnHeroAbilityStartedEvent += OnAbilityStarted;

			if (Game.instance.Combat != null)
			{
				Game.instance.Combat.OnWinBossFight += OnWinBossFight;
				Game.instance.Combat.OnLoseBossFight += OnLostBossFight;
				Game.instance.Combat.OnBossFightCleanupComplete += OnBossFightCleanupComplete;
				Game.instance.Combat.OnRotateForwardStart += OnRotateFowardStart;
				Game.instance.Combat.OnRotateForwardStop += OnRotateForwardStop;
				Game.instance.Combat.OnBeginNormalFight += OnBeginNormalFight;
				Game.instance.Combat.OnBeginBossFight += OnBeginBossFight;
				Game.instance.Combat.OnRotateBackwardsStart += OnRotateBackwardStart;
                Game.instance.Combat.OnRotateBackwardsStop += OnRotateBackwardStop;

				if (Game.instance.Combat.Planet != null)
				{
					Game.instance.Combat.Planet.OnTransitionStarted += OnTransitionStarted;
					Game.instance.Combat.Planet.OnTransitionComplete += OnTransitionComplete;
				}
			}
		}
		// Set regardless of whether any events were subscribed.
		IsInteractable = true;
	}

	void OnDestroy()
	{
		if (Game.instance != null)
		{
			Game.instance.OnHeroAbilityStartedEvent -= OnAbilityStarted;
			if (Game.instance.Combat != null)
			{
				Game.instance.Combat.OnWinBossFight -= OnWinBossFight;
				Game.instance.Combat.OnLoseBossFight -= OnLostBossFight;
				Game.instance.Combat.OnBossFightCleanupComplete -= OnBossFightCleanupComplete;
				Game.instance.Combat.OnRotateForwardStart -= OnRotateFowardStart;
				Game.instance.Combat.OnRotateForwardStop -= OnRotateForwardStop;
				Game.instance.Combat.OnBeginNormalFight -= OnBeginNormalFight;
				Game.instance.Combat.OnBeginBossFight -= OnBeginBossFight;
				Game.instance.Combat.OnRotateBackwardsStart -= OnRotateBackwardStart;
                Game.instance.Combat.OnRotateBackwardsStop -= OnRotateBackwardStop;

				if (Game.instance.Combat.Planet != null)
				{
					Game.instance.Combat.Planet.OnTransitionStarted -= OnTransitionStarted;
					Game.instance.Combat.Planet.OnTransitionComplete -= OnTransitionComplete;
				}
			}
		}

		IsInteractable = false;
		m_menuItems.Clear();
	}

	void OnEnable()
	{
		//Create, if we deactivated the active menu for the RichPresence dialog (light bar change) we don't want to re-create
		//the menu items unless it's the first run.
		if (m_menuItems.IsNullOrEmpty())
		{
			CreateMenuItems();
		}
		else
		{
			UpdateRotatingMenu(Game.instance.Combat.Position.Level);
		}

		Logger.LogStatus("RotatingMenu", "Enabling menu");
	}

	void OnDisable()
	{
		// Coroutines started with StartCoroutine stop when the object is deactivated. Dropping the
		// handle and the active flag keeps the menu from staying locked after it is re-enabled.
		if (m_fastForwardCR != null)
		{
			m_fastForwardCR = null;
			IsAdvanceDecreaseActive = false;
		}
		Logger.LogStatus("RotatingMenu", "Disabling menu");
	}

	public void OnLevelReady()
	{
		m_canChangeLevel = true;

		// Fast forward is hidden at the highest level and one below it, and shown otherwise.
		// Example: highest 10 shows it at level 8 and hides it at 9.
		if (CombatHelpers.IsCurrentLevelHighest())
		{
			m_fastForwardButton.gameObject.SetActive(false);
		}
		else if (GlobalStats.CurrentLevel == GlobalStats.HighestLevel - 1)
		{
			m_fastForwardButton.gameObject.SetActive(false);
		}
		else
		{
			m_fastForwardButton.gameObject.SetActive (true);
		}
	}

	/// <summary>
	/// Recalculates the positions and scales of the menu items based around the new base level.
	/// </summary>
	/// <param name="a_baseLevel">The new item to base level the order of the items around.</param>
	public void UpdateRotatingMenu(long a_baseLevel)
	{
		if (Game.instance == null)
		{
			return;
		}

		int index = 0;
		foreach (var menuItem in m_menuItems)
		{
			if (menuItem == null)
			{
				continue;
			}
			// index counts only non-null items. Passing index-1 with advance=true gives the max
			// scale to the center slot only. Example: with five anchors and base 10, slots 0 to 4
			// show 12, 11, 10, 9 and 8.
			menuItem.Refresh(m_SlerpAnchorPoints[index], GetEndScaleForIndex(index - 1, true), CalculateLevelOffset(a_baseLevel, index));
			index++;
		}
	}

	public void UpdateMenu()
	{
		UpdateRotatingMenu(Game.instance.Combat.Position.Level);
	}

	/// <summary>
	/// Gets the scale of a_index based on whether we are advancing or decreasing.
	/// </summary>
	/// <param name="a_index">The index of the scale we are checking.</param>
	/// <param name="a_isAdvance">Whether we are advancing or decreasing.</param>
	private Vector3 GetEndScaleForIndex(int a_index, bool a_isAdvance)
	{
		// Only the item about to enter the center grows; all others shrink to the min scale.
		if (a_isAdvance)
		{
			if (a_index == INDEX_MOVING_TO_CENTER_ON_ADVANCE)
			{
				return m_MaxScaleFactor;
			}

			return m_MinScaleFactor;
		}
		
		if (a_index == INDEX_MOVING_TO_CENTER_ON_DECREASE)
		{
			return m_MaxScaleFactor;
		}
		
		return m_MinScaleFactor;
	}

	public void TutorialAdvance()
	{
		Advance(true);
	}

	/// <summary>
	///  Caclulates start and end positions and target scales for items based on advancing or decreasing the levels. 
	/// </summary>
	/// <param name="a_notifyComplete">If true, notify the animation has completed</param>
	public void Advance(bool a_notifyComplete, bool a_warn = false)
	{
		// Calls while locked, animating or mid-move are logged and dropped, not queued.
		if (!m_canChangeLevel || IsAnimating || IsAdvanceDecreaseActive)
		{
			Logger.LogStatus("GAMESCREEN", "RotatingMenu::Advance - CanChangeLevel(" + m_canChangeLevel + ") || IsInteractable(" + IsInteractable + ") || AdvanceDecreaseActive (" + IsAdvanceDecreaseActive + "). Ignoring");
			return;
		}

		if (a_warn && ShouldShowTransitionWarning())
		{
			// The confirm callback calls Advance without a_warn, so the warning is not shown a
			// second time.
			ShowTransitionWarning(() => { Advance(a_notifyComplete); });
			return;
		}

		IsAdvanceDecreaseActive = true;
		
		for (int currItem = 0; currItem < m_menuItems.Count; ++currItem)
		{
			if (m_menuItems[currItem] == null)
			{
				continue;
			}
			Vector3 startPos = m_SlerpAnchorPoints[currItem];
			// The last item has no next anchor, so it stays in place during the animation.
			Vector3 endPos = (currItem == m_menuItems.Count - 1) ? startPos : m_SlerpAnchorPoints[currItem + 1];
			
			Vector3 endScale = GetEndScaleForIndex(currItem, true);
			m_menuItems[currItem].AnimateMovement(startPos, endPos, endScale, m_AnimationDuration);
		}

		// IsAdvanceDecreaseActive stays true until this completion coroutine finishes.
		Runnable.Run(AdvanceCompleteCR(a_notifyComplete), "AdvanceCompleteCR");
	}

	private IEnumerator AdvanceCompleteCR(bool a_notifyComplete)
	{
		while (IsAnimating)
		{
			yield return null;
		}
		
		// The last index is passed to MoveToFront before the redraw, which places items on anchors
		// by list index.
		m_menuItems.MoveToFront((m_menuItems.Count - 1));

		// Advance targets the combat level plus one. With a_notifyComplete false the items move
		// but combat is not scrubbed.
		if ( a_notifyComplete )
			OnAnimationComplete(Game.instance.Combat.Position.Level + 1);

		IsAdvanceDecreaseActive = false;
	}

	/// <summary>
	///  Caclulates start and end positions and target scales for items based on decreasing the levels. 
	/// </summary>
	private void Decrease()
	{
		// Parameterless form that always notifies and never warns.
		Decrease(true);
	}

	/// <summary>
	///  Caclulates start and end positions and target scales for items based on decreasing the levels. 
	/// </summary>
	/// <param name="a_notifyComplete">If true, notify the animation has completed</param>
	public void Decrease(bool a_notifyComplete, bool a_warn = false)
	{
		if (!m_canChangeLevel || IsAnimating || IsAdvanceDecreaseActive)
		{
			Logger.LogStatus("GAMESCREEN", "RotatingMenu::Decrease - CanChangeLevel(" + m_canChangeLevel + ") || IsInteractable(" + IsInteractable + ") || AdvanceDecreaseActive (" + IsAdvanceDecreaseActive + "). Ignoring");
			return;
		}

		if (a_warn && ShouldShowTransitionWarning())
		{
			ShowTransitionWarning(() => { Decrease(a_notifyComplete); });
			return;
		}

		IsAdvanceDecreaseActive = true;

		for (int currItem = 0; currItem < m_menuItems.Count; ++currItem)
		{
			Vector3 startPos = m_SlerpAnchorPoints[currItem];
			// The first item has no previous anchor and stays in place. Item 3 grows into the
			// center.
			Vector3 endPos = (currItem == 0) ? startPos : m_SlerpAnchorPoints[currItem - 1];
			
			Vector3 endScale = GetEndScaleForIndex(currItem, false);
			m_menuItems[currItem].AnimateMovement(startPos, endPos, endScale, m_AnimationDuration);
		}

		Runnable.Run(DecreaseCompleteCR(a_notifyComplete), "DecreaseCompleteCR");
	}

	private IEnumerator DecreaseCompleteCR(bool a_notifyComplete)
	{
		while (IsAnimating)
		{
			yield return null;
		}
		
		// Mirror of the advance case: index 0 is passed to MoveToBack. Here the active flag is
		// cleared before the scrub, while Advance clears it after.
		m_menuItems.MoveToBack(0);
		IsAdvanceDecreaseActive = false;

		if ( a_notifyComplete )
			OnAnimationComplete(Game.instance.Combat.Position.Level - 1);
	}

	/// <summary>
	///  Scrubs Combat's level and updates the positions/scales in the menu
	/// </summary>
	private void OnAnimationComplete(long a_level)
	{
		// Further changes are locked until OnLevelReady or OnTransitionComplete. The redraw uses
		// the level Combat reports after the scrub, not a_level.
		m_canChangeLevel = false;

		Game.instance.Combat.LevelScrub(a_level, false);
		UpdateRotatingMenu(Game.instance.Combat.Position.Level);
	}

	/// <summary>
	///  Populates the m_menuItems list with a new RotatingMenuItem for all SlerpAnchorPoints
	/// </summary>
	private void CreateMenuItems()
	{
		// If the prefab cannot be loaded, no items are made.
		GameObject prefab = AssetCacher.Instance.CacheAsset<GameObject>(m_RotatingMenuItemPrefabID, 1, AssetCacher.FlushMethod.Remove);
		if (prefab == null)
		{
			return;
		}

		int index = 0;
		foreach (Vector3 point in m_SlerpAnchorPoints)
		{
			GameObject obj = Instantiate(prefab);
			if (obj == null)
			{
				// A failed instantiation or missing component stops the loop and leaves a shorter
				// list.
				return;
			}
			
			RotatingMenuItem menuItem = obj.GetComponent<RotatingMenuItem>();
			if (menuItem == null)
			{
				return;
			}
			
			menuItem.transform.SetParent(m_menuItemContainer, false);
			menuItem.ParentMenu = this;
			// Uses the same scale and level rule as UpdateRotatingMenu.
			menuItem.Refresh(point, GetEndScaleForIndex(index - 1, true), CalculateLevelOffset(Game.instance.Combat.Position.Level, index));

			m_menuItems.Add(menuItem);
			index++;
		}
	}
	
	private long CalculateLevelOffset(long a_baseLevel, int a_offset)
	{
		// Example: with five anchors and base 10, offset 0 gives 10+2=12 and offset 4 gives 8.
		// Length/2 is integer division.
		return a_baseLevel + ((m_SlerpAnchorPoints.Length/2) - a_offset);
	}
    
    public void EnableRotatingMenu(bool a_val)
    {
        gameObject.SetActive(a_val);
    }

    public void FastForwardButtonClickedHandler()
    {
	    if (m_fastForwardCR != null)
	    {
		    return;
	    }

		IsAdvanceDecreaseActive = true;
        Logger.LogStatus("RotatingMenu", "Clicked fast forward button. Current level: " + GlobalStats.CurrentLevel + ", going to level: " + GlobalStats.HighestLevel);
        
        // Each coroutine animates one step for a_level, starting one above the current level.
        m_fastForwardCR = StartCoroutine(FastForwardCR((long)GlobalStats.CurrentLevel + 1));
    }

    private IEnumerator FastForwardCR(long a_level)
    {
	    // Wait for position to be updated.
		yield return null;

		// Anchor 0 is redrawn with level a_level+2 and the min scale before the items slide.
		m_menuItems[0].Refresh(m_SlerpAnchorPoints[0], GetEndScaleForIndex(-1, true), CalculateLevelOffset(a_level, 0));
		
		// Show the newest menu items
	    int currItem = 0;
	    while (currItem < m_menuItems.Count)
	    {
		    Vector3 startPos = m_SlerpAnchorPoints[currItem];
		    Vector3 endPos = (currItem == m_menuItems.Count - 1) ? startPos : m_SlerpAnchorPoints[currItem + 1];
		    // Intermediate steps scale every item to Vector3.one; only the step for highest-1 uses
		    // the normal center scaling. Each step takes a tenth of m_AnimationDuration, for
		    // example 0.1 s for 1.0.
		    Vector3 endScale = a_level != GlobalStats.HighestLevel - 1 ? Vector3.one : GetEndScaleForIndex(currItem, true);
		    m_menuItems[currItem].AnimateMovement(startPos, endPos, endScale, m_AnimationDuration / 10);
		    currItem++;
	    }

	    while (IsAnimating)
	    {
		    yield return null;
	    }
		
	    m_menuItems.MoveToFront((m_menuItems.Count - 1));
		IsAdvanceDecreaseActive = false;

	    // Example: current 5 and highest 9 run steps for 6, 7 and 8, then scrub to 9 and end the
	    // chain.
	    if (a_level >= GlobalStats.HighestLevel - 1)
	    {
		    OnAnimationComplete(GlobalStats.HighestLevel);
		    m_fastForwardCR = null;
	    }
	    else
	    {
		    m_fastForwardCR = StartCoroutine(FastForwardCR(++a_level));
	    }
    }

	private void OnWinBossFight()
	{
		// Only a win at the highest level locks both interaction and level changes.
		if (CombatHelpers.IsHighestLevel(Game.instance.Combat.CurrentFight.Position.Level))
		{
			IsInteractable = false;
			m_canChangeLevel = false;
		}
	}

	private void OnLostBossFight()
	{
		IsInteractable = false;
	}

    private void OnRotateFowardStart()
    {
        // Combat rotation events turn interaction off while they run and back on when they stop.
        IsInteractable = false;
    }

    private void OnRotateForwardStop()
    {
        IsInteractable = true;
    }

    private void OnRotateBackwardStart()
    {
        IsInteractable = false;
    }

    private void OnRotateBackwardStop()
    {
        IsInteractable = true;
    }

	private void OnBossFightCleanupComplete()
	{
		IsInteractable = true;
	}

	private void OnBeginNormalFight()
	{
		IsInteractable = true;
		m_abilityUsed = false;
	}

	private void OnBeginBossFight()
	{
		IsInteractable = true;
		m_abilityUsed = false;
	}

	private void OnTransitionStarted()
	{
		m_canChangeLevel = false;
	}

	private void OnTransitionComplete()
	{
		m_canChangeLevel = true;
	}

	private void OnAbilityStarted(HeroAbilityTemplate a_template)
	{
		m_abilityUsed = true;
	}

	private bool ShouldShowTransitionWarning()
	{
		// A warning is needed only on a boss level, when some hero's ability still has time
		// remaining or an ability was used during this fight.
		if (!CombatHelpers.IsCurrentLevelBoss())
		{
			return false;
		}

		bool someHeroHasAbilityActive = Game.instance.HeroProgressionData.HeroInstances.Find(h => h.HeroAbility.ActiveTimeRemaining > 0f) != null;
		return someHeroHasAbilityActive || m_abilityUsed;
	}

	private void ShowTransitionWarning(Action a_callback)
	{
		if (Game.instance)
		{
			// Both popup choices close the modal state: yes through TransitionWarningOK, no
			// directly.
			Game.instance.StateMachine.Post(Game.Events.MODAL_POPUP, null, true);
		}

		GenericPopupControl.DisplayWindow(m_transitionWarningTitle.Text, m_transitionWarningBody.Text, GenericPopupControl.ButtonType.YES_NO, () => {
			TransitionWarningOK(a_callback);
		}, () => Game.instance.ModalPopupClosed(false), false);
	}

	private void TransitionWarningOK(Action a_callback)
	{
		if (Game.instance)
		{
			Game.instance.ModalPopupClosed(false);
		}

		// The callback runs after the modal is closed and repeats the move without a warning.
		if (a_callback != null)
		{
			a_callback();
		}
	}
}
