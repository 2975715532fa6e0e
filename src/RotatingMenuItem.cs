/*
 * Places, styles and moves one level button in a rotating menu. The owning menu calls Refresh to
 * set the button's slot, scale and level, which picks a boss, miniboss or world icon and text
 * colours. AnimateMovement then runs a coroutine for this item that eases its scale and position
 * to a target. While that coroutine runs, IsAnimating is true and clicks are ignored. Otherwise a
 * click on a reachable level asks ParentMenu to advance or step back. Highest and current levels
 * are read from GlobalStats each time they are used.
 */
using Platform;
using Platform.Logging;
using Platform.Utility;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A single item in the planetary nav menu.
/// </summary>
public class RotatingMenuItem : MonoBehaviour
{
	/// <summary>
	/// The instance ID is appended so each item starts and cancels only its own named runnable.
	/// </summary>
	private const string ANIMATION_RUNNABLE_NAME = "AnimateMovementCR";
	
	[SerializeField] protected Image m_mainImage;
	[SerializeField] protected Text m_levelText;
	[SerializeField] protected Shadow m_levelShadow;
	[SerializeField] protected GameObject m_borderImage;

	[SerializeField] protected Animator m_animator;
	[SerializeField] protected RectTransform m_rectTransform;
	
	[SerializeField] protected Sprite  m_normalLevelImage;
	[SerializeField] protected Sprite  m_minibossLevelImage;
	[SerializeField] protected Sprite  m_bossLevelImage;
	[SerializeField] protected Color   m_normalActiveTextColor;
	[SerializeField] protected Color   m_normalDisabledTextColor;
	[SerializeField] protected Color   m_normalShadowColor;
	[SerializeField] protected Color   m_bossActiveTextColor;
	[SerializeField] protected Color   m_bossDisabledTextColor;
	[SerializeField] protected Color   m_bossShadowColor;

	/// <summary>
	/// Set only while a movement coroutine runs and cleared at its end; IsAnimating and the click
	/// guard both read it.
	/// </summary>
	private Coroutine m_movementAnimationCR = null;
    /// <summary>
    /// Starts at -1, outside the valid range, until Refresh assigns a level.
    /// </summary>
    private long m_level = -1;
	
	public RotatingMenu ParentMenu { get; set; }


	public bool IsAnimating
	{
		get { return m_movementAnimationCR != null; }
	}
	
    public void Refresh(Vector3 a_position, Vector3 a_scale, long a_level)
    {
        m_rectTransform.localPosition = a_position;
        m_rectTransform.localScale    = a_scale;
        
        m_level = a_level;
		// A level of zero or below hides the item and skips all styling.
		if (!IsValidLevel)
		{
			gameObject.SetActive(false);
			return;
		}

		gameObject.SetActive(true);

		m_levelText.text = MonoSingleton<GameClient>.Instance.GetLevelDisplayValue(m_level);
		// The next-level cue is shown only when this item is both the highest level reached and
		// one past the current level, e.g. highest 8, current 7, item 8.
		m_animator.SetBool("b_Show_NextLevel", m_level == HighestEffectiveLevel && m_level == CurrentEffectiveLevel + 1);
		
		bool isBoss    = CombatHelpers.IsMainBossLevel(m_level);
		bool isMiniBoss = CombatHelpers.IsMiniBossLevel(m_level);
		
		if (isBoss || isMiniBoss)
		{
			m_mainImage.sprite     = isBoss ? m_bossLevelImage : m_minibossLevelImage;
			m_borderImage.SetActive(false);
			m_levelText.color      = CanSelectLevel ? m_bossActiveTextColor  : m_bossDisabledTextColor;
			m_levelShadow.effectColor = m_bossShadowColor;
		}
		else
		{
			Sprite levelSprite = m_normalLevelImage; // default icon
			// If the planet has no world for this level, the default icon set above is kept.
			World gameWorld = Game.instance.Combat.Planet.GetWorldForLevel(m_level);
			if (gameWorld != null)
				 levelSprite = gameWorld.WorldVariant.NavButtonIcon;
			m_mainImage.sprite     = levelSprite;
			m_borderImage.SetActive(true);
			m_levelText.color      = CanSelectLevel ? m_normalActiveTextColor : m_normalDisabledTextColor;
			m_levelShadow.effectColor = m_normalShadowColor;
		}		
    }

	public void AnimateMovement(Vector3 a_startPosition, Vector3 a_endPosition, Vector3 a_endScale, float a_duration)
	{
		// A call made while a move is running, or on an inactive item, is dropped. The start scale
		// is taken from the item's scale at call time.
		if (m_movementAnimationCR == null && gameObject.activeSelf)
		{
			m_movementAnimationCR = Runnable.Run(AnimateMovementCR(a_startPosition, a_endPosition, m_rectTransform.localScale, a_endScale, a_duration), ANIMATION_RUNNABLE_NAME + GetInstanceID());
		}
	}

	private bool IsValidLevel
	{
		get { return m_level > 0; }
	}

	private long HighestEffectiveLevel
	{
		get { return GlobalStats.HighestLevel; }
	}
	
	private long CurrentEffectiveLevel
	{
		get { return GlobalStats.CurrentLevel; }
	}
	
	private bool CanSelectLevel
	{
		get { return m_level <= HighestEffectiveLevel; }
	}
	
	private void OnDestroy()
	{
		// Cancels by this item's own runnable name, so only this item's run is stopped.
		Runnable.Cancel(ANIMATION_RUNNABLE_NAME + GetInstanceID());
	}
	
    /// <summary>
    /// Position uses Slerp, so the item follows an arc around the parent's origin rather than a
    /// straight line. A duration of zero or less skips the loop and snaps straight to the end
    /// values.
    /// </summary>
    private System.Collections.IEnumerator AnimateMovementCR(Vector3 a_startPosition, Vector3 a_endPosition, Vector3 a_startScale, Vector3 a_endScale, float a_duration)
	{
		float timeAnimated = 0.0f;
					
		while (timeAnimated < a_duration)
		{
			timeAnimated += Time.deltaTime;
			float lerpVal = timeAnimated / a_duration;
			m_rectTransform.localScale    = Vector3.Lerp (a_startScale, a_endScale, lerpVal);
			m_rectTransform.localPosition = Vector3.Slerp(a_startPosition, a_endPosition, lerpVal); 
			
			yield return null;
		}
		// Snaps to the exact end values, since the last frame's time step can carry the elapsed
		// time past the duration.
		m_rectTransform.localScale    = a_endScale;
		m_rectTransform.localPosition = a_endPosition; 
		
		m_movementAnimationCR = null;
	}	

	public void ItemClickedHandler()
	{
		if (m_movementAnimationCR != null)
		{
			Platform.Logging.Logger.LogStatus("RotatingMenuItem", "animation currently running ignoring click");
			return;
		}

		if (!CanSelectLevel)
		{
			return;
		}

		long currentLevel = CurrentEffectiveLevel;
		// Only the direction matters here, not the gap: current 5 and item 7 still make a single
		// Advance call. An item equal to the current level falls through to the log.
		if (m_level > currentLevel)
		{
			ParentMenu.Advance(true, true);
		}
        else if (m_level > 0 && m_level < currentLevel)
        {
            ParentMenu.Decrease(true, true);
		}
		else
		{
			Platform.Logging.Logger.LogStatus("RotatingMenuItem", "Item Level (" + m_level + ") is equal to Current Level (" + currentLevel + "). Ignoring.");
		}
	}
}
