using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using DarkTonic.MasterAudio;

/// <summary>
/// GameObject extension method container
/// </summary>
public static class GameObject_Extension
{
	/// <summary>
	/// Quick method to add a ButtonClicker for 2D buttons
	/// </summary>
	public static void AddRequiredButtonClicker( this GameObject a_gameObject )
	{
		a_gameObject.GetOrAddComponent<ButtonClicker>();
	}

	/// <summary>
	/// Quick method to add event sounds to a 2D button
	/// </summary>
	public static void AddRequiredEventSounds( this GameObject a_gameObject )
	{
		a_gameObject.GetOrAddComponent<EventSounds>();
	}

	/// <summary>
	/// Quick method to add footstep sounds for a player
	/// </summary>
	public static void AddRequiredFootstepSounds( this GameObject a_gameObject )
	{
		a_gameObject.GetOrAddComponent<FootstepSounds>();
	}

	/// <summary>
	/// Retrieve a child component by the gameObject name.
	/// </summary>
	public static T GetComponentWithName<T>( this GameObject a_baseObject, string a_gameObjectName, bool a_includeInactive = false ) where T : Component
	{
		// Returns the first match in GetComponentsInChildren order, which includes the base object
		// itself. Returns null if nothing matches or the base object is null.
		if (a_baseObject == null) { return null; }

		T result = null;
		T[] components = a_baseObject.GetComponentsInChildren<T>( a_includeInactive );
		foreach (var component in components)
		{
			if (component.name == a_gameObjectName)
			{
				result = component;
				break;
			}
		}

		return result;
	}

	public static T GetIComponent<T>( this GameObject a_gameObject ) where T : class
	{
		if (a_gameObject == null) return null;

		// The non-generic GetComponent with a Type lets T be an interface, which a Component
		// constraint would not allow.
		return a_gameObject.GetComponent( typeof( T ) ) as T;
	}

	/// <summary>
	/// Get all components on the GameObject of the specified type
	/// </summary>
	public static IEnumerable<T> GetIComponents<T>( this GameObject a_gameObject ) where T : class
	{
		// A null object gives null rather than an empty sequence, so callers must check before
		// enumerating.
		if (a_gameObject == null) return null;

		var allComps = a_gameObject.GetComponents( typeof( T ) );
		return allComps.OfType<T>();
	}

	/// <summary>
	/// Utility to Get a Component if exists and add it if it doesn't
	/// </summary>
	public static T GetOrAddComponent<T>( this GameObject a_gameObject ) where T : Component
	{
		if (a_gameObject == null) return null;

		var comp = a_gameObject.GetComponent<T>();

		// Unity's bool conversion treats a destroyed component as missing, so a new one is added
		// in its place.
		if (comp)
		{
			return comp;
		}

		return a_gameObject.AddComponent<T>();
	}

	/// <summary>
	/// Set the Layer on all the children
	/// </summary>
	public static void SetLayerRecursive( this GameObject a_gameObject, int a_layer )
	{
		if (a_gameObject == null) return;

		a_gameObject.layer = a_layer;

		// Sets the layer depth first over the whole hierarchy, parent before children.
		foreach (Transform child in a_gameObject.transform)
		{
			SetLayerRecursive(child.gameObject, a_layer);
		}
	}

	/// <summary>
	/// Set the HideFlags on all the children meaning if they should be shown in editor
	/// </summary>
	public static void SetHideFlagsRecursive( this GameObject a_gameObject, HideFlags a_flags )
	{
		if (a_gameObject == null) return;

		a_gameObject.hideFlags = a_flags;
		var t = a_gameObject.transform;
		if (t.childCount == 0) return;
		// Every child is visited once. The reverse index order does not affect the result, since
		// only flags are set.
		for (var i = t.childCount - 1; i >= 0; --i)
		{
			SetHideFlagsRecursive(t.GetChild( i ).gameObject, a_flags);
		}
	}


	/// <summary>
	/// Find the specified GameObject or if not found try to find a cloned version
	/// </summary>
	public static GameObject FindOrFindClone( this string a_name )
	{
		var result = GameObject.Find(a_name);
		if (result == null)
		{
			// Unity appends "(Clone)" to instantiated copies, so "Player" becomes "Player(Clone)".
			// The plain name is always tried first.
			result = GameObject.Find(string.Format("{0}{1}", a_name, "(Clone)"));
		}

		return result;
	}
}
