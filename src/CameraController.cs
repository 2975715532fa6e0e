using UnityEngine;

/// <summary>
/// Moves the camera it sits on: pans (each frame covering the pan speed's share of the way left),
/// cuts, drags within bounds, and zooms and turns over time.
/// </summary>
[RequireComponent(typeof(Camera))]
public class CameraController : MonoBehaviour
{
	[SerializeField]
	private Vector3 m_minBounds = new Vector3(float.MinValue, float.MinValue, float.MinValue);
	[SerializeField]
	private Vector3 m_maxBounds = new Vector3(float.MaxValue, float.MaxValue, float.MaxValue);
	[SerializeField]
	private float m_dragSpeed = 0.01f;
	[SerializeField]
	private float m_rotateSpeed = 0.1f;

	private Camera m_camera;
	private Vector3? m_panTarget;
	private float m_panSpeed;
	private bool m_dragging;
	private Quaternion? m_rotationTarget;
	private float m_zoomFrom;
	private float m_zoomTo;
	private float m_zoomDuration;
	private float m_zoomTime;

	public bool InputEnabled { get; set; }

	/// <summary>
	/// The object the camera is set to look at.
	/// </summary>
	public GameObject TargetObject { get; set; }

	protected void Awake()
	{
		m_camera = GetComponent<Camera>();
		InputEnabled = true;
	}

	protected void Update()
	{
		if (m_panTarget.HasValue && !m_dragging)
		{
			transform.position = Vector3.Lerp(transform.position, m_panTarget.Value, m_panSpeed);
			if ((transform.position - m_panTarget.Value).sqrMagnitude < 0.0001f)
			{
				transform.position = m_panTarget.Value;
				m_panTarget = null;
			}
		}
		if (m_rotationTarget.HasValue)
		{
			transform.rotation = Quaternion.Slerp(transform.rotation, m_rotationTarget.Value, m_rotateSpeed);
			if (Quaternion.Angle(transform.rotation, m_rotationTarget.Value) < 0.01f)
			{
				transform.rotation = m_rotationTarget.Value;
				m_rotationTarget = null;
			}
		}
		if (m_zoomTime < m_zoomDuration)
		{
			m_zoomTime += Time.deltaTime;
			m_camera.fieldOfView = Mathf.Lerp(m_zoomFrom, m_zoomTo, m_zoomTime / m_zoomDuration);
		}
	}

	public void PanToPosition(Vector3 a_position, float a_speed, bool a_useYBounds)
	{
		if (a_useYBounds)
		{
			a_position.y = Mathf.Clamp(a_position.y, m_minBounds.y, m_maxBounds.y);
		}
		m_panTarget = a_position;
		m_panSpeed = Mathf.Clamp01(a_speed);
	}

	/// <summary>
	/// Pans sideways until the object is level with the camera.
	/// </summary>
	public void PanToObject(GameObject a_object, float a_speed)
	{
		Vector3 position = transform.position;
		position.x = a_object.transform.position.x;
		PanToPosition(position, a_speed, false);
	}

	public void CutToPosition(Vector3 a_position)
	{
		m_panTarget = null;
		transform.position = a_position;
	}

	/// <summary>
	/// Moves against the drag, within the bounds; a pan under way waits until the drag ends.
	/// </summary>
	public void DragCamera(Vector3 a_dragDirection)
	{
		if (!InputEnabled)
		{
			return;
		}
		m_dragging = true;
		Vector3 position = transform.position - a_dragDirection * m_dragSpeed;
		transform.position = new Vector3(
			Mathf.Clamp(position.x, m_minBounds.x, m_maxBounds.x),
			Mathf.Clamp(position.y, m_minBounds.y, m_maxBounds.y),
			Mathf.Clamp(position.z, m_minBounds.z, m_maxBounds.z));
	}

	public void DragEnd()
	{
		m_dragging = false;
	}

	public void CutZoomToFOV(float a_fieldOfView)
	{
		m_zoomDuration = 0.0f;
		m_camera.fieldOfView = a_fieldOfView;
	}

	public void ZoomToFOV(float a_fieldOfView, float a_duration)
	{
		if (a_duration <= 0.0f)
		{
			CutZoomToFOV(a_fieldOfView);
			return;
		}
		m_zoomFrom = m_camera.fieldOfView;
		m_zoomTo = a_fieldOfView;
		m_zoomDuration = a_duration;
		m_zoomTime = 0.0f;
	}

	public void RotateCameraTo(Quaternion a_rotation)
	{
		m_rotationTarget = a_rotation;
	}
}
