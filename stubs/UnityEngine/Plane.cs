// Stand-in for the Unity engine: Plane, ISerializationCallbackReceiver, AssetBundle and Caching.
namespace UnityEngine
{
	public partial struct Plane
	{
		private Vector3 m_normal;
		private float m_distance;
		public Plane(Vector3 inNormal, Vector3 inPoint) { m_normal = inNormal.normalized; m_distance = -Vector3.Dot(m_normal, inPoint); }
		public Vector3 normal { get { return m_normal; } set { m_normal = value; } }
		public float distance { get { return m_distance; } set { m_distance = value; } }
		private float GetDistanceToPoint(Vector3 point) { return Vector3.Dot(m_normal, point) + m_distance; }
		/// <summary>True when the point is on the side the normal points to.</summary>
		public bool GetSide(Vector3 point) { return GetDistanceToPoint(point) > 0f; }
	}

	public partial interface ISerializationCallbackReceiver
	{
		void OnBeforeSerialize();
		void OnAfterDeserialize();
	}

	/// <summary>No bundles exist in the stand-in; the type is only held in fields.</summary>
	public partial class AssetBundle : Object { }

	/// <summary>The cache of downloaded asset bundles, which stays empty.</summary>
	public static partial class Caching
	{
		public static bool IsVersionCached(string url, int version) { return false; }
	}
}
