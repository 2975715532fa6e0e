// Stand-in for the Unity engine: Ray and the colliders (no physics is simulated; a collider keeps its
// settings).
namespace UnityEngine
{
	public partial struct Ray
	{
		Vector3 m_origin;
		Vector3 m_direction;

		public Ray(Vector3 origin, Vector3 direction)
		{
			m_origin = origin;
			m_direction = direction.normalized;
		}

		public Vector3 origin { get { return m_origin; } }
		public Vector3 direction { get { return m_direction; } }

		public Vector3 GetPoint(float distance) { return m_origin + m_direction * distance; }
	}

	public partial class Collider : Component
	{
		public bool enabled { get; set; } = true;
	}

	public partial class SphereCollider : Collider
	{
	}
}
