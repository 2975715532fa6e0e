using System.Collections.Generic;
using UnityEngine;

public class GameObjectPool
{
	/// <summary>
	/// Keeps up to a fixed number of released objects, inactive, for reuse.
	/// </summary>
	public class Pool
	{
		private readonly int m_capacity;
		private readonly Stack<GameObject> m_free = new Stack<GameObject>();

		public Pool(int a_capacity)
		{
			m_capacity = a_capacity;
		}

		/// <summary>
		/// False when the pool is full: the object is then destroyed.
		/// </summary>
		public bool ReleaseInstance(GameObject a_instance)
		{
			if (m_free.Count >= m_capacity)
			{
				Object.Destroy(a_instance);
				return false;
			}
			a_instance.SetActive(false);
			m_free.Push(a_instance);
			return true;
		}
	}
}
