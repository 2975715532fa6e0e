using System;
using UnityEngine;
  

/// <summary>
/// A universal set of extensions for Unity's Transform class.
/// </summary>
public static class Transform_Extension
{
	/// <summary>
	/// Search depth first for a child by name.
	/// </summary>
	/// <param name="a_transform">Top Level Transform to Search Beneath.</param>
	/// <param name="a_childName">Name of the child to search for.</param>
	/// <returns>A Child Transform with the name provided or null.</returns>
	public static Transform FindChildDepthFirst(this Transform a_transform, string a_childName)
	{
		// Each child's name is checked before its subtree is searched, and the first match wins.
		// For example, a match deep under child 0 is returned before a direct child 2 of the same
		// name. The root itself is never compared.
		for (int i = 0; i < a_transform.childCount; ++i)
		{
			Transform t = a_transform.GetChild(i);
			
			// Depth first search.
			if (t.name == a_childName)
			{
				return t;
			}
			
			t = t.FindChildDepthFirst(a_childName);
			
			if (t != null)
			{
				return t;
			}
		}
		
		return null;
	}
	
	/// <summary>
	/// Destroy all children.
	/// </summary>
	/// <param name="a_transform">Structure to destroy all of its children.</param>
	public static void DestroyAllChildren(this Transform a_transform)
	{
		// Destroy is deferred, so the children remain until the end of the frame.
		for (int i = a_transform.childCount - 1; i >= 0; --i)
		{
			UnityEngine.Object.Destroy(a_transform.GetChild(i).gameObject);
		}
	}
	
	/// <summary>
	/// Destroy all immediate children.
	/// </summary>
	/// <param name="a_transform">Structure to destroy all of its children.</param>
	public static void DestroyImmediateAllChildren(this Transform a_transform)
	{
		// Children are removed immediately here, and walking backwards keeps each remaining index
		// valid.
		for (int i = a_transform.childCount - 1; i >= 0; --i)
		{
			UnityEngine.Object.DestroyImmediate(a_transform.GetChild(i).gameObject);
		}
	}
	
	/// <summary>
	/// Sets the x.
	/// </summary>
	/// <param name='t'>
	/// T.
	/// </param>
	/// <param name='newX'>
	/// New x.
	/// </param>
	public static void SetX(this Transform t, float newX)
	{
		// This sets world position, not local. The vector is rebuilt because position returns a
		// copy.
		t.position = new Vector3(newX, t.position.y, t.position.z);
	}
	 
	/// <summary>
	/// Sets the y.
	/// </summary>
	/// <param name='t'>
	/// T.
	/// </param>
	/// <param name='newY'>
	/// New y.
	/// </param>
	public static void SetY(this Transform t, float newY)
	{
		t.position = new Vector3(t.position.x, newY, t.position.z);
	}
	
	/// <summary>
	/// Sets the z.
	/// </summary>
	/// <param name='t'>
	/// T.
	/// </param>
	/// <param name='newZ'>
	/// New z.
	/// </param>
	public static void SetZ(this Transform t, float newZ)
	{
		t.position = new Vector3(t.position.x, t.position.y, newZ);
	}
	
	/// <summary>
	/// Gets the x.
	/// </summary>
	/// <returns>
	/// The x.
	/// </returns>
	/// <param name='t'>
	/// T.
	/// </param>
	public static float GetX(this Transform t)
	{
		// This is the world-space coordinate.
		return t.position.x;
	}
	
	/// <summary>
	/// Gets the y.
	/// </summary>
	/// <returns>
	/// The y.
	/// </returns>
	/// <param name='t'>
	/// T.
	/// </param>
	public static float GetY(this Transform t)
	{
		return t.position.y;
	}
	
	/// <summary>
	/// Gets the z.
	/// </summary>
	/// <returns>
	/// The z.
	/// </returns>
	/// <param name='t'>
	/// T.
	/// </param>
	public static float GetZ(this Transform t)
	{
		return t.position.z;
	}
}
