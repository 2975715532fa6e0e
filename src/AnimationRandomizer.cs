/*
 * Sets a randomly chosen AnimationTriggerInfo on an Animator at random intervals between the
 * minimum and maximum wait times.
 */
using System;
using UnityEngine;
using System.Collections.Generic;

public class AnimationRandomizer:MonoBehaviour
{
	[SerializeField]
	private float m_minWaitTime;

	[SerializeField]
	private float m_maxWaitTime;

	[SerializeField]
	private List<AnimationTriggerInfo> m_animations = new List<AnimationTriggerInfo>();

	[SerializeField]
	private Animator m_animator;

	private bool m_enabled;
	private float m_animationTimer;

	void OnEnable()
	{
		m_enabled = true;

		m_animationTimer = 1f;
		RollAnimationTime();
	}

	// Update is called once per frame
	void Update()
	{
		CheckPlayRandomAnimation();
	}
	
	private void RollAnimationTime()
	{
		// If either bound is zero or negative, the randomizer turns itself off until the component
		// is enabled again.
		bool validTime = m_minWaitTime > 0f && m_maxWaitTime > 0f;
		if( !validTime )
		{
			m_enabled = false;
			return;
		}

		float time = UnityEngine.Random.Range( m_minWaitTime, m_maxWaitTime );
		m_animationTimer = time;
	}

	private void CheckPlayRandomAnimation()
	{
		// The timer keeps counting down even while off. Once it reaches zero, one animation plays
		// and a new wait is rolled; for example, min 2 and max 5 give a wait from 2 to 5 seconds.
		m_animationTimer -= Time.deltaTime;

		if( !m_enabled || m_animationTimer > 0f )
		{
			return;
		}

		PlayRandomAnimation();
		RollAnimationTime();
	}

	private void PlayRandomAnimation()
	{
		if( m_animations.Count <= 0 )
		{
			return;
		}

		// Integer Random.Range excludes the upper bound, so the index is between 0 and Count-1.
		int index = UnityEngine.Random.Range( 0, m_animations.Count );
		AnimationTriggerInfo.SetAnimationTrigger( m_animations[ index ], m_animator );
	}
}
