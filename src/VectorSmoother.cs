/*
 * Moves a vector toward a target like a critically damped spring, keeping value and velocity
 * between calls so motion stays smooth while the target changes.
 */
using UnityEngine;

public class VectorSmoother
{
	private Vector3 m_Velocity;
	private Vector3 m_Value;

	public VectorSmoother(Vector3 a_Value, Vector3 a_Velocity)
	{
		m_Value = a_Value;
		m_Velocity = a_Velocity;
	}

	public Vector3 Update(Vector3 a_To, float a_fSmoothTime, float a_fDeltaTime)
	{
		// A smooth time of zero or less snaps to the target and leaves the velocity as it was.
		if (a_fSmoothTime <= 0)
		{
			m_Value = a_To;
		}
		else
		{
			float omega = 2.0f / a_fSmoothTime;
			float x = omega * a_fDeltaTime;
			// Approximates e^-x: for x = 1, 1 / 2.715 ≈ 0.368, close to e^-1 ≈ 0.368.
			float exp = 1.0f / (1.0f + x + 0.48f*x*x + 0.235f*x*x*x);

			Vector3 change = m_Value - a_To;
			Vector3 temp = (m_Velocity + change*omega)*a_fDeltaTime;
			m_Velocity = (m_Velocity - temp*omega) * exp;
			m_Value = a_To + (change + temp) * exp;
		}

		return m_Value;
	}

	public void				SetValue(Vector3 a_Value)
	{
		m_Value = a_Value;
	}

	public void				SetVelocity(Vector3 a_Velocity)
	{
		m_Velocity = a_Velocity;
	}

	public Vector3			GetValue()
	{
		return m_Value;
	}

	public Vector3			GetVelocity()
	{
		return m_Velocity;
	}
}
