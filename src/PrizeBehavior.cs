/*
 * Moves a clickable prize back and forth along cubic Bezier curves built from positions on its
 * PrizeProgression parent, until it is collected or escapes. Initialize sets the starting curve
 * position, direction and full-screen offset, builds the curve, starts spawn effects, particles
 * and sounds, and subscribes to full-screen changes. Update advances the curve parameter each
 * frame at a speed that drops on sharp turns, and at each end it builds a reversed curve. A click
 * reports the prize to the parent once. Collect and FailedToCollect play the matching animation
 * and run Cleanup to unsubscribe and stop the effects.
 */
using System.Collections;
using UnityEngine;
using System;
using System.Collections.Generic;
using Platform.Utility;
using Platform.Logging;
using Logger = Platform.Logging.Logger;

public class PrizeBehavior : MonoBehaviour, IClickCollect
{
	private const string SUBSYSTEM = "PrizeBehavior";

	[SerializeField]
	private Animator m_animator;

	[SerializeField]
	private string m_idleAnim;

	[SerializeField]
	private string m_collectAnim;

	[SerializeField]
	private string m_escapeAnim;

	[SerializeField]
	private GameObject m_spawnFXPrefab;

	[SerializeField]
	private Transform m_spawnFXParent;

	[SerializeField]
	private float m_spawnFXRemovalDelay;

	[SerializeField]
	private float m_scaleToFullScreenTime = 0.2f;

	[SerializeField] private List<ParticleSystem> m_particleSystemsToToggle;

	[SerializeField] private GlobalSoundGroup m_prizeFloatingLP;

	[SerializeField] private GlobalSoundGroup m_prizeAppear;

	[SerializeField] private SphereCollider m_collider;

	private PrizeProgression m_parent;

	private CubicBezierCurve m_curve;

	/// <summary>
	/// Curve parameter from 0 to 1, not seconds; it starts at the random time passed to Initialize.
	/// </summary>
	private float m_totalTime;

	private bool m_isLeftToRight;

	/// <summary>
	/// Multiplier on Time.deltaTime for advancing m_totalTime, recomputed each frame from the slope
	/// change.
	/// </summary>
	private float m_currentSpeed;

	private Vector3 m_lastPosition;

	private float m_lastSlope;

	private bool m_isCollected;

	private Quaternion m_initialRotation;

	private Quaternion m_targetRotation;
	
	private Coroutine m_fullScreenCR;

	/// <summary>
	/// Added to every curve point. It is zero in normal view and the parent's FullScreenOffset in
	/// full screen, with values in between while ScaleToFullScreenCR runs.
	/// </summary>
	private Vector3 m_fullScreenOffset;

	public float LosePrizeTime { get; private set; }

	public bool InputEnabled { get; set; }

	/// <summary>
	/// m_isCollected makes repeat clicks do nothing. The parent is told once, the collider is
	/// turned off so the prize takes no more clicks, and Update stops moving the prize.
	/// </summary>
	public void CollectClicked(int a_alreadyCollected)
	{
		if (!m_isCollected)
		{
			m_parent.GetPrize(this);
			m_isCollected = true;
			if (m_collider != null)
			{
				m_collider.enabled = false;
			}
		}
	}

	public bool ProcessAttackOnClick()
	{
		return false;
	}

	/// <summary>
	/// The full-screen subscription made here is removed only in Cleanup, so each Initialize should
	/// be matched by Collect or FailedToCollect.
	/// </summary>
	public void Initialize(PrizeProgression a_parent, float a_randomTime, bool a_isLeftToRight, float a_losePrizeTime = 0f)
	{
		Game.instance.OnSetFullScreen += ScaleToFullScreen;
		InputEnabled = true;
		m_parent = a_parent;
		m_totalTime = a_randomTime;
		m_currentSpeed = 1f;
		m_isLeftToRight = a_isLeftToRight;
		m_isCollected = false;
		LosePrizeTime = a_losePrizeTime;
		// Picks up the current full-screen state, so a prize spawned in full screen starts on the
		// shifted path.
		m_fullScreenOffset = ((!Game.instance.IsFullScreen) ? Vector3.zero : m_parent.FullScreenOffset);
		CreateCurve();
		if (m_collider != null)
		{
			m_collider.enabled = true;
		}
		// With no Animator, initialization stops here: the curve and collider are set, but no
		// effects, particles or sounds start.
		if (m_animator == null)
		{
			Logger.LogError("PrizeBehavior", "Failed to get Animator");
			return;
		}
		GameObject spawnFX = Platform.Utility.MonoSingleton<GameClient>.Instance.PoolManager.RequestObject(m_spawnFXPrefab, m_spawnFXParent);
		// The prefab's world position is used as the local position under m_spawnFXParent. The
		// pooled effect is handed back after m_spawnFXRemovalDelay seconds.
		spawnFX.transform.localPosition = m_spawnFXPrefab.transform.position;
		Platform.Utility.MonoSingleton<GameClient>.Instance.PoolManager.ReturnObjectDelayed(spawnFX, m_spawnFXRemovalDelay);
		m_animator.Play(m_idleAnim);
		foreach (ParticleSystem systemToToggle in m_particleSystemsToToggle)
		{
			ParticleSystem.EmissionModule emission = systemToToggle.emission;
			emission.enabled = true;
		}
		m_prizeAppear.Play(this);
		m_prizeFloatingLP.Play(this);
	}

	public void Collect()
	{
		if (m_animator)
		{
			m_animator.Play(m_collectAnim);
		}
		Cleanup();
		EverClickerTutorialManager.Instance.PostTrigger(null, ClickerTutorialEvents.TUTORIAL_EVENT_ON_COLLECTING_PRIZE);
	}

	public void FailedToCollect()
	{
		if (m_animator)
		{
			m_animator.Play(m_escapeAnim);
		}
		Cleanup();
	}

	private void Cleanup()
	{
		Game.instance.OnSetFullScreen -= ScaleToFullScreen;
		foreach (ParticleSystem systemToToggle in m_particleSystemsToToggle)
		{
			ParticleSystem.EmissionModule emission = systemToToggle.emission;
			emission.enabled = false;
		}

		if (m_fullScreenCR != null)
		{
			StopCoroutine(m_fullScreenCR);
		}
		
		m_prizeFloatingLP.Stop(this, 0f);
	}

	private void OnDisable()
	{
		// Stops the floating loop only while an AudioManager exists.
		if (MonoSingleton<AudioManager>.HasInstance && m_prizeFloatingLP != null)
		{
			m_prizeFloatingLP.Stop(this, 0f);
		}
	}

	private void Update()
	{
		if (!m_isCollected)
		{
			if (m_curve != null)
			{
				m_totalTime += Time.deltaTime * m_currentSpeed;
				base.transform.localPosition = m_curve.GetPointAtTime(m_totalTime);
				// Rotation follows the same parameter, turning from the start side's rotation to
				// the end side's as the prize crosses. Slerp clamps the parameter to the 0 to 1
				// range.
				base.gameObject.transform.localRotation = Quaternion.Slerp(m_initialRotation, m_targetRotation, m_totalTime);
				float deltaX = Math.Abs(base.transform.position.x - m_lastPosition.x);
				float deltaY = Math.Abs(base.transform.position.y - m_lastPosition.y);
				// The floor on the horizontal step keeps the slope finite when the prize barely
				// moves sideways.
				if (deltaX < 0.0001f)
				{
					deltaX = 0.0001f;
				}
				float slope = deltaY / deltaX;
				float slopeChange = Math.Abs(slope - m_lastSlope);
				if (m_parent != null)
				{
					// Speed falls as the slope change grows: a sharp bend gives a small value,
					// raised to TurnSpeed, and a straight stretch gives a large one, cut to Speed.
					// With no slope change, the float division gives infinity, which becomes
					// Speed. The lower clamp runs last, so it wins if TurnSpeed exceeds Speed.
					m_currentSpeed = Time.deltaTime / slopeChange;
					if (m_currentSpeed > m_parent.Speed)
					{
						m_currentSpeed = m_parent.Speed;
					}
					if (m_currentSpeed < m_parent.TurnSpeed)
					{
						m_currentSpeed = m_parent.TurnSpeed;
					}
				}
				m_lastPosition = base.transform.localPosition;
				m_lastSlope = slope;
				// Past the end, the parameter restarts at 0 and the direction flips, so the prize
				// shuttles between the left and right positions.
				if (m_totalTime > 1f)
				{
					m_totalTime = 0f;
					m_isLeftToRight = !m_isLeftToRight;
					CreateCurve();
				}
			}
		}
	}

	/// <summary>
	/// Left-to-right uses PrizePositionLeft and PrizeRotationLeft at the start, the right side at
	/// the end, and the left-to-right control points; the other direction swaps them. The same
	/// offset shifts all four points. Without a parent, the old curve stays.
	/// </summary>
	private void CreateCurve()
	{
		if (m_parent != null)
		{
			m_curve = new CubicBezierCurve(((!m_isLeftToRight) ? m_parent.PrizePositionRight : m_parent.PrizePositionLeft) + m_fullScreenOffset, ((!m_isLeftToRight) ? m_parent.PrizePositionLeft : m_parent.PrizePositionRight) + m_fullScreenOffset, ((!m_isLeftToRight) ? m_parent.RightToLeftStartControlPoint : m_parent.LeftToRightStartControlPoint) + m_fullScreenOffset, ((!m_isLeftToRight) ? m_parent.RightToLeftEndControlPoint : m_parent.LeftToRightEndControlPoint) + m_fullScreenOffset);
			m_initialRotation = Quaternion.Euler((!m_isLeftToRight) ? m_parent.PrizeRotationRight : m_parent.PrizeRotationLeft);
			m_targetRotation = Quaternion.Euler((!m_isLeftToRight) ? m_parent.PrizeRotationLeft : m_parent.PrizeRotationRight);
		}
	}

	/// <summary>
	/// A running transition is stopped before a new one starts, so only one coroutine writes
	/// m_fullScreenOffset.
	/// </summary>
	public void ScaleToFullScreen(bool a_fullScreen)
	{
		if (m_fullScreenCR != null)
		{
			StopCoroutine(m_fullScreenCR);
		}
		m_fullScreenCR = StartCoroutine(ScaleToFullScreenCR(a_fullScreen));
	}

	private IEnumerator ScaleToFullScreenCR(bool a_fullScreen)
	{
		Vector3 destPos = (!a_fullScreen) ? Vector3.zero : m_parent.FullScreenOffset;
		Vector3 startPos = (!a_fullScreen) ? m_parent.FullScreenOffset : Vector3.zero;
		float startTime = Time.time;
		// The offset moves from the fixed start value to the destination over
		// m_scaleToFullScreenTime seconds, and the curve is rebuilt every frame. With 0.2 s, the
		// offset is half of FullScreenOffset after 0.1 s. It then snaps to the exact destination.
		while (startTime > Time.time - m_scaleToFullScreenTime)
		{
			float time = (Time.time - startTime) / m_scaleToFullScreenTime;
			m_fullScreenOffset = Vector3.Lerp(startPos, destPos, time);
			CreateCurve();
			yield return null;
		}
		m_fullScreenOffset = destPos;
		CreateCurve();
		m_fullScreenCR = null;
	}
}
