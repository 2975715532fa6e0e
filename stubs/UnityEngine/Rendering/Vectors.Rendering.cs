// Stand-in for the Unity engine: the component indexers of Vector2 and Vector4 (partials of the core's
// vectors), which the texture animation and the material properties use.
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

	public partial struct Vector4
	{
		public float this[int index]
		{
			get
			{
				switch (index)
				{
					case 0: return x;
					case 1: return y;
					case 2: return z;
					case 3: return w;
					default: throw new IndexOutOfRangeException("Invalid Vector4 index!");
				}
			}
			set
			{
				switch (index)
				{
					case 0: x = value; break;
					case 1: y = value; break;
					case 2: z = value; break;
					case 3: w = value; break;
					default: throw new IndexOutOfRangeException("Invalid Vector4 index!");
				}
			}
		}
	}
}
