using UnityEngine;
using Platform.Logging;

/// <summary>
/// Simple Fixed Orientation component that attempts to keep the orientation fixed
/// </summary>
[AddComponentMenu("Audio/Fixed Orientation Listener Controller")]
public class FixedOrientationListenerController : MonoBehaviour
{
	/// <summary>
	/// Stays at zero rotation until SetFixedOrientation is called.
	/// </summary>
	private Vector3 m_fixedOrientation = Vector3.zero;

	public void SetFixedOrientation( Vector3 a_fixedOrientation )
	{
		m_fixedOrientation = a_fixedOrientation;
	}

	/// <summary>
	/// Updates the object orientation after everyone has updated
	/// </summary>
	public void LateUpdate()
	{
		// This runs in LateUpdate so the fixed angles overwrite any rotation that other scripts or
		// a moving parent applied earlier in the same frame.
		if (gameObject != null && gameObject.transform != null)
		{
			gameObject.transform.eulerAngles = m_fixedOrientation;
		}
	}
}
