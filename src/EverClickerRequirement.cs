/*
 * A requirement that passes when the stat carried by the participant's AchievementEventData
 * reaches a threshold parsed from text. Each test also records the percent complete and the
 * complete and total counts. ValidateRequirement only checks that the data is present. Clone
 * copies the percent and the threshold text.
 */
using UnityEngine;
using System;

using Platform.MissionSystem;

[System.Serializable]
[PropertyFlagsAttribute(PropertyFlags.PF_SAVE)]
public class EverClickerRequirement : Requirement
{
	//--------------------------------------------------
	// Protected members
	//--------------------------------------------------
	protected float m_percentComplete = 0.0f;

	//--------------------------------------------------
	// Public members
	//--------------------------------------------------
	public long ProgressComplete { get; private set; }
	public long ProgressTotal { get; private set; }
	/// <summary>
	/// Threshold kept as text and turned into a BigInteger by Game.instance.m_numericAbbreviator on
	/// every test.
	/// </summary>
	public string m_ThreasholdValue;


	public EverClickerRequirement()
	{}

	public EverClickerRequirement(EverClickerRequirement a_copy)
		: base(a_copy)
	{
		m_percentComplete = a_copy.m_percentComplete;
		m_ThreasholdValue = a_copy.m_ThreasholdValue;
	}

	public float PercentComplete()
	{
		return m_percentComplete;
	}

	public override Requirement Clone ()
	{
		return new EverClickerRequirement (this);
	}

	public override bool ValidateRequirement (EventParticipant a_participant)
	{
		if (null == a_participant)
		{
			return false;
		}

		AchievementEventData pData = a_participant.GetDataByType<AchievementEventData>();
		if (null == pData)
		{
			return false;
		}

		return true;
	}

	public override bool TestRequirement ( EventParticipant a_participant )
	{
		if (null == a_participant)
		{
			return false;
		}

		BigInteger value;

		AchievementEventData pData = a_participant.GetDataByType<AchievementEventData>();
		if (null == pData)
		{
			return false;
		}

		// The cast expects m_stat to hold a Stat<BigInteger>.
		value = ((Stat<BigInteger>)pData.m_stat).Value;

		BigInteger threasholdBig = Game.instance.m_numericAbbreviator.GetBigValue(m_ThreasholdValue);

		// With a zero threshold the percent and counts keep their previous values, and any value
		// that is not below zero passes.
		if (!threasholdBig.IsZero())
		{
			m_percentComplete =  (float)BigInteger.ComputePercent(value, threasholdBig);
			ProgressTotal = threasholdBig.LongValue();
			// Once m_percentComplete reaches 1.0, the complete count is reported as the total, so
			// it never shows more than the total.
			ProgressComplete = m_percentComplete < 1.0f ? value.LongValue() : ProgressTotal;
		}

		if (value < threasholdBig)
		{
			return false;
		}

		// This only runs after the threshold is met. It counts one event on the goal progress if
		// the participant carries one.
		GoalProgressData pGoalProgressData = a_participant.GetDataByType<GoalProgressData>();

		if (null != pGoalProgressData)
		{
			if (null != pGoalProgressData.progress)
			{
				pGoalProgressData.progress.eventCount++;
			}
		}

		return true;
	}
}
