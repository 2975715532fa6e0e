// Stand-in for the Unity engine: the component indexer of Vector2 (a partial of the core's Vector2),
// which the texture animation uses on its UV offset.
using System;

namespace UnityEngine
{
	public partial struct Vector2
	{
		public float this[int index]
		{
			get { return index == 0 ? x : index == 1 ? y : throw new IndexOutOfRangeException("Invalid Vector2 index!"); }
			set
			{
				if (index == 0)
					x = value;
				else if (index == 1)
					y = value;
				else
					throw new IndexOutOfRangeException("Invalid Vector2 index!");
			}
		}
	}
}
