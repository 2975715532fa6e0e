using UnityEngine;

/// <summary>
/// Overlay with score and best-streak trackers for a time gate fight. It plays its exit animation
/// and destroys itself after a delay.
/// </summary>
public class TimeGateCombatUI : MonoBehaviour
{
	#region Config properties
	private const string SUBSYSTEM = "TimeGateCombatUI";
	private const int TIMEGATE_COMBAT_UI_TID = 987427170;
	#endregion

	#region Inspector assigned properties
	[Header("Animations")]
	[SerializeField]
	protected Animator m_animator; // Animator
	[SerializeField]
	protected string m_tAnimOpen = "tEntrance"; // Animation Trigger - Open
	[SerializeField]
	protected string m_tAnimClose = "tExit"; // Animation Trigger - Close
	[SerializeField]
	protected GenericSoundGroup m_soundOpen; // Sound
	[SerializeField]
	protected GenericSoundGroup m_soundClose; // Sound
	[SerializeField]
	protected float m_removeTimeAfterClose = 3f; // Remove time after close (to give time for animation and sound to play)

	[Header("Trackers")]
	[SerializeField]
	protected TimeGateTracker m_trackerTotalScore;
	[SerializeField]
	protected TimeGateTracker m_trackerBestStreak;

	#endregion

	#region Local Properties
	TimeGateInstance m_timeGate; // this time gate fight
	/// <summary>
	/// Holds the pending destroy timer id. It is null when no timer is pending.
	/// </summary>
	string m_destroyRunnableID = null; // run once for destroy
	#endregion


	#region static
	public static TimeGateCombatUI DisplayCombatUI(TimeGateInstance a_timeGate)
	{
		// Create and get the prefab
		TimeGateCombatUI _instance = AssetFactory.Instance().InstantiateComponent<TimeGateCombatUI>(TIMEGATE_COMBAT_UI_TID);

		if (_instance == null)
		{
			Platform.Logging.Logger.LogError(SUBSYSTEM, "DisplayCombatUI - Unable to create object using AssetPath - " + TIMEGATE_COMBAT_UI_TID);
			return null;
		}

		RectTransform _rect = _instance.GetComponent<RectTransform>();

		// Attach prefab to canvas
		Transform _parent = null;
		if (Game.instance != null && Game.instance.uiManager != null)
		{
			_parent = Game.instance.uiManager.Canvas.transform;
		}
		else
		{
			// Falls back to the first Canvas in the scene. If there is no Canvas at all this
			// throws.
			_parent = (UnityEngine.Object.FindObjectOfType(typeof(Canvas)) as Canvas).transform;
		}

		EverUIUtils.SetParent(_rect, _parent, 0, true);

		_instance.Init(a_timeGate);
		return _instance;
	}
	#endregion

	public void Init(TimeGateInstance a_timeGate)
	{
		// Init called again during a close cancels the pending destroy, so the same object can be
		// reused for a new fight.
		if (!string.IsNullOrEmpty(m_destroyRunnableID))
		{
			Runnable.Cancel(m_destroyRunnableID);
		}
		m_destroyRunnableID = null;

		m_timeGate = a_timeGate;
		if (m_trackerTotalScore != null)
		{
			m_trackerTotalScore.Init(m_timeGate);
		}

		if (m_trackerBestStreak != null)
		{
			m_trackerBestStreak.Init(m_timeGate);
		}

		PlayOpenAnimation();
	}

	public void Remove()
	{
		PlayCloseAnimation();

		// Calling Remove twice keeps only one destroy timer. The delay restarts from the latest
		// call.
		if (!string.IsNullOrEmpty(m_destroyRunnableID))
		{
			Runnable.Cancel(m_destroyRunnableID);
		}

		// destory after delay
		m_destroyRunnableID = GameUtils.AddTimer(DestroySelf, "DestroyAfterClose", m_removeTimeAfterClose);
	}

	/// <summary>
	/// Destorys this script Could be called several different ways, so we use a runnable.
	/// </summary>
	private void DestroySelf()
	{
		// The id is cleared first, so a later Remove or Init does not cancel a timer that has
		// already fired.
		m_destroyRunnableID = null;
		Destroy(gameObject);
	}

	/// <summary>
	/// Plays the open animation and sound.
	/// </summary>
	private void PlayOpenAnimation()
	{
		// animation
		if (m_animator != null)
		{
			m_animator.SetTrigger(m_tAnimOpen);
		}

		// sound
		if (m_soundOpen != null)
		{
			m_soundOpen.Play();
		}
	}

	/// <summary>
	/// Plays the close animation and sound.
	/// </summary>
	private void PlayCloseAnimation()
	{
		// animation
		if (m_animator != null)
		{
			m_animator.SetTrigger(m_tAnimClose);
		}

		// sound
		if (m_soundClose != null)
		{
			m_soundClose.Play();
		}
	}

}
