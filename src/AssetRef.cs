/*
 * Names an asset indirectly through a packed reference id and resolves it through the asset
 * factory on demand, caching the loaded object per instance. Every constructed instance joins a
 * static registry until Dispose, so ClearAllCached can drop all caches at once and make the next
 * GetObject load again. The static helpers pack and unpack the set and item parts of the id.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class AssetRef : IDisposable {
	//================================================================================
	// Attributes
	//================================================================================

	public const int SET_MASK = 0x0FFF0000;
	/// <summary>
	/// Bits 16-27 carry the set id (12 bits, 0-4095) and bits 0-15 the item id (0-65535); larger
	/// values are cut by the masks, so set 4096 packs to 0.
	/// </summary>
	public const int SET_SHIFT = 16;

	public const int ID_MASK = 0x0000FFFF;
	public const int ID_SHIFT = 0;

	//================================================================================
	// Data
	//================================================================================

	// Reference ID
	[ PropertyFlagsAttribute( PropertyFlags.PF_SAVE ) ]
	public int m_refID;

	/// <summary>
	/// Holds each live instance so ClearAllCached can reach it; Dispose is the only removal, so an
	/// instance stays referenced here until it is disposed.
	/// </summary>
	private static HashSet< AssetRef > sm_assetRefs = new HashSet< AssetRef >();
	public static void ClearAllCached() {
		foreach( AssetRef pRef in sm_assetRefs ) {
			pRef.ClearCache();
		}
	}

	private UnityEngine.Object m_cachedObject;

	public void ClearCache() {
		m_cachedObject = null;
	}

	[AttributeUsage( AttributeTargets.Field, AllowMultiple = false, Inherited = true )]
	public class SetAttribute : Attribute {
		public SetAttribute( params int[] a_setID ) { SetIDs = a_setID; }
		public int[] SetIDs { get; private set; }
	}

	public AssetRef() { Register(); }
	public AssetRef( int a_setID ) { Register(); SetRefID( a_setID, 0 ); }

	private void Register() { sm_assetRefs.Add( this ); }
	private void Unregister() { sm_assetRefs.Remove( this ); }

	public void Dispose() { Unregister(); }

	public int ID {
		get { return m_refID; }
	}

	public int SetID {
		get { return AssetRef.MakeSetID( m_refID ); }
	}

	public int ItemID {
		get { return AssetRef.MakeItemID( m_refID ); }
	}

	/// <summary>
	/// Set 3 and item 5 give (3 &lt;&lt; 16) + 5 = 196613, which FormatRefID prints as
	/// "[196613:3-5]".
	/// </summary>
	public static int MakeRefID( int a_setID, int a_itemID ) {
		return ( ( a_setID << SET_SHIFT ) & SET_MASK ) + ( ( a_itemID << ID_SHIFT ) & ID_MASK );
	}

	public static int MakeSetID( int a_refID ) {
		return ( a_refID & SET_MASK ) >> SET_SHIFT;
	}

	public static int MakeItemID( int a_refID ) {
		return ( a_refID & ID_MASK ) >> ID_SHIFT;
	}

	public static string FormatRefID( int a_refID ) {
		return "[" + a_refID + ":" + MakeSetID( a_refID ) + "-" + MakeItemID( a_refID ) + "]";
	}

	public override string ToString() {
		return FormatRefID( m_refID );
	}

	public void SetRefID( int a_setID, int a_itemID ) {
		m_refID = MakeRefID( a_setID, a_itemID );
	}

	public UnityEngine.Object GetObject( UnityEngine.Object a_default ) {
		UnityEngine.Object pObject = GetObject();
		if( pObject == null ) {
			Console.WriteLine( "AssetRef failed to retrieved object for " + this );
		}

		return ( pObject != null ) ? pObject : a_default;
	}

	/// <summary>
	/// Unity's overloaded null check treats a destroyed object as null, so a destroyed cached
	/// object is loaded again by ref id on the next call.
	/// </summary>
	public UnityEngine.Object GetObject() {
		// Return cached object, loading it first if needed
		return ( m_cachedObject != null ) ? m_cachedObject : ( m_cachedObject = AssetFactory.Instance().LoadAssetByRef< UnityEngine.Object >( m_refID ) );
	}

	/// <summary>
	/// Without a cached object, the ref is resolved to an id, then to a path, and loaded in a
	/// coroutine whose callback stores the result in the cache before passing it on; on a cache hit
	/// the callback runs at once, on the caller's stack.
	/// </summary>
	public void GetObjectAsync( AssetFactory.LoadDelegate OnObjLoaded ) {
		if( m_cachedObject == null ) {
			// Get asset from ref
			int id = AssetFactory.Instance().FindIDByRefID( ID, false );
			AssetPath assetPath = AssetFactory.Instance().FindAssetPath( id, false );

			// Load async
			Runnable.Run( 
				AssetFactory.Instance().AsyncLoadAsset< UnityEngine.Object >( 
					assetPath, 
					delegate( object a_pObject ) {
						m_cachedObject = a_pObject as UnityEngine.Object;
						if( OnObjLoaded != null ) {
							OnObjLoaded.Invoke( a_pObject );
						}
					} 
				), 
				"AssetRefAsync" 
			);
		}
		else {
			// Cached, simply return it
			if( OnObjLoaded != null ) {
				OnObjLoaded.Invoke( GetObject() );
			}	
		}		
	}

	public GameObject GetGameObject() {
		return GetObject() as GameObject;
	}

	public T GetComponent< T >() where T : Component {
		GameObject pGameObject = GetObject() as GameObject;
		return ( pGameObject == null ) ? null : pGameObject.GetComponent< T >();
	}

	public static implicit operator GameObject( AssetRef rh ) {
		return ( rh != null ) ? rh.GetGameObject() : null;
	}

	public static implicit operator UnityEngine.Object( AssetRef rh ) {
		return ( rh != null ) ? rh.GetObject() : null;
	}
}
