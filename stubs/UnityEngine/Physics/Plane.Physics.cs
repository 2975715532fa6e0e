// Stand-in for the Unity engine: where a ray meets a plane (a partial of the core's Plane).
namespace UnityEngine
{
	public partial struct Plane
	{
		/// <summary>The distance along the ray to the plane; false (distance 0, or negative behind the origin) when it is missed.</summary>
		public bool Raycast(Ray ray, out float enter)
		{
			float along = Vector3.Dot(ray.direction, normal);
			float toPlane = -GetDistanceToPoint(ray.origin);
			if (Mathf.Abs(along) < 1e-6f)
			{
				enter = 0f;
				return false;
			}
			enter = toPlane / along;
			return enter > 0f;
		}
	}
}
