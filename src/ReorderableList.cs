/*
 * Exposes a serialized list of T through the read-only List property.
 */
using System.Collections.Generic;
using UnityEngine;

public class ReorderableList<T> : SimpleReorderableList
{
	[SerializeField]
	List<T> m_list;
	
	public List<T> List
	{
		get
		{
			return m_list;
		}
	}

}
