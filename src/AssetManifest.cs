/*
 * Keeps a two-way index between integer asset ids and asset paths, plus lookups by bare file name
 * and by packed reference id, filled from binary or JSON manifests. Reads go straight to the
 * dictionaries and give 0 or a default path on a miss. Add, AddAssetRef and Remove first call Load
 * when the asset index is empty. Load pulls the binary manifests from Resources and passes them to
 * Load(text, refText, type), which clears everything and re-adds each entry with a_loading set, so
 * no nested Load starts.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Newtonsoft.Json;

/// <summary>
/// Centralized mapping of asset ids to actual asset
/// </summary>
public class AssetManifest {
	//================================================================================
	// Attributes
	//================================================================================
	public uint AssetCrc {
		get; set;
	}
	
	public LocaleManifest Locale {
		get {
			return AssetFactory.Instance().Locale;
		}
	}

	//================================================================================
	// Data
	//================================================================================

	public const string MANIFEST_FOLDER = @"Common/";
	public const string MANIFEST_FILE = @"AssetManifest";
	public const string MANIFEST_EXT_BINARY = @".bytes";
	public const string MANIFEST_EXT_JSON = @"JSON.txt";
	/// <summary>
	/// Index 0 is "AssetManifest.bytes" and index 1 "AssetManifestJSON.txt"; Load() reads only
	/// index 0.
	/// </summary>
	public readonly static string[] MANIFEST_FILES = { MANIFEST_FILE + MANIFEST_EXT_BINARY, MANIFEST_FILE + MANIFEST_EXT_JSON };
	public readonly static string[] MANIFEST_PATHS = { MANIFEST_FOLDER + MANIFEST_FILES[0], MANIFEST_FOLDER + MANIFEST_FILES[1] };

	public const string REF_MANIFEST_FILE = @"AssetRefManifest";
	public readonly static string[] REF_MANIFEST_FILES = { REF_MANIFEST_FILE + MANIFEST_EXT_BINARY, REF_MANIFEST_FILE + MANIFEST_EXT_JSON };
	public readonly static string[] REF_MANIFEST_PATHS = { MANIFEST_FOLDER + REF_MANIFEST_FILES[0], MANIFEST_FOLDER + REF_MANIFEST_FILES[1] };

	public delegate bool OnAssetHashConflict(AssetPath a_sAssetA, AssetPath a_sAssetB);
	/// <summary>
	/// Called with the incoming path first and the stored path second; a false result keeps the
	/// stored mapping and drops the new one, while no handler or a true result lets the new path
	/// overwrite.
	/// </summary>
	public static OnAssetHashConflict sm_OnAssetHashConflict = null;  // return false to NOT crash for this one

	public const string ASSET_REF_NAME = "AssetWeakReferences";
	public const string ASSET_REF_PREFAB = @"BuildRef/" + ASSET_REF_NAME + ".prefab";
	public const string ASSET_REF_FULL_NAME = @"Assets/" + @"Bundles/" + ASSET_REF_PREFAB;

	public const uint LARGEST_SEEN_MANIFEST_SIZE = 2 * 1024 * 1024;  // 2MB, > 1.1.1 size

	public AssetManifest() {
		m_assetByID = new Dictionary<int, AssetPath>();
		m_idByName = new Dictionary<AssetPath, int>();
		m_idByObjectName = new Dictionary<string, int>();
		m_idByRefID = new Dictionary<int, int>();
	}

	protected readonly Dictionary<int, AssetPath> m_assetByID;
	protected readonly Dictionary<AssetPath, int> m_idByName;
	/// <summary>
	/// Keyed by file name without directory or extension, so two paths sharing a file name share
	/// one slot and the later Add wins.
	/// </summary>
	protected readonly Dictionary<string, int> m_idByObjectName;
	protected readonly Dictionary<int, int> m_idByRefID;

	public AssetPath this[ int id ] {
		get {
			AssetPath assetPath;
			m_assetByID.TryGetValue( id, out assetPath );
			return assetPath;
		}
	}

	/// <summary>
	/// Gives 0 for an unknown path, so 0 serves as "no id"; IDOfObjectName and IDOfRefID follow the
	/// same convention.
	/// </summary>
	public int this[ AssetPath assetPath ] {
		get {
			int id;
			return ( !m_idByName.TryGetValue( assetPath, out id ) ) ? 0 : id;
		}
	}

	public int IDOfObjectName( string name ) 
	{
		int id;
		return ( !m_idByObjectName.TryGetValue( name, out id ) ) ? 0 : id;
	}

	public int IDOfRefID( int refID ) 
	{
		int id;
		return ( !m_idByRefID.TryGetValue( refID, out id ) ) ? 0 : id;
	}

	public bool IsAssetAvailable( int id ) {
		AssetPath assetPath;
		return m_assetByID.TryGetValue( id, out assetPath );
	}

	public int Count {
		get {
			return m_assetByID.Count;
		}
	}

	public int RefCount {
		get {
			return m_idByRefID.Count;
		}
	}

	public bool IsEmpty {
		get {
			return ( m_assetByID.Count == 0 );
		}
	}

	/// <summary>
	/// The DJB hash of the extension-less path has its sign bit cleared, so the result lies in
	/// 0..int.MaxValue; a raw hash of 0x80000005 becomes 5, and two paths differing only by
	/// extension hash alike.
	/// </summary>
	public static int GetAssetHashCode( AssetPath a_assetPath ) {
		// N.B. - Mask to ensure that hash is positive, this is done automatically by Unity's Object.GetHashCode
		return unchecked( (int) HashAlgorithms.DJBHash( a_assetPath.PathWithoutExtension ) & int.MaxValue );
	}

	public void Add( int a_id, AssetPath a_assetPath, bool a_loading = false ) {
		// a_loading must be true while Load is adding entries, because the index is still empty
		// then; without it the first Add would call Load again, which clears and re-adds,
		// recursing without end.
		if ( IsEmpty && !a_loading ) {
			Load();
		}

		if ( m_assetByID.ContainsKey( a_id ) ) {
			AssetPath existing = m_assetByID[ a_id ];
			if ( existing != a_assetPath ) {
				// A differing path under the same id is always reported, whether it is a genuine hash
				// collision (the id equals the hash of both paths) or a mismatched id.
				AssetFactory.LogStatus( "Asset " + a_assetPath + " with ID of " + a_id + " conflicts with asset " + existing );
				if ( sm_OnAssetHashConflict != null && !sm_OnAssetHashConflict( a_assetPath, existing ) ) {
					return;
				}
			}
		}
                
		m_assetByID[ a_id ] = a_assetPath;
		m_idByName[ a_assetPath ] = a_id;		
		m_idByObjectName[ a_assetPath.FileNameWithoutExtension ] = a_id;
	}

	/// <summary>
	/// Conflicting template ids for one ref id are only logged; the new template id always replaces
	/// the old one.
	/// </summary>
	public void AddAssetRef( int a_refID, int a_templateID, bool a_loading = false ) {
		if ( IsEmpty && !a_loading ) {
			Load();
		}

		if ( m_idByRefID.ContainsKey( a_refID ) ) {
			int existing = m_idByRefID[ a_refID ];
			if ( existing != a_templateID ) {
				AssetFactory.LogStatus( "Asset ref template ID " + a_templateID + " with ref ID of " + AssetRef.FormatRefID( a_refID ) + " conflicts with template ID " + existing );
			}
		}

		m_idByRefID[ a_refID ] = a_templateID;
	}

	/// <summary>
	/// Remove runs first so the old forward entry is dropped before the path is registered under
	/// a_newID; moving a path from id 7 to id 9 leaves nothing at 7.
	/// </summary>
	public void Update( AssetPath a_assetPath, int a_newID ) {
		Remove( a_assetPath );
		Add( a_newID, a_assetPath );
	}


	public void Remove( AssetPath a_assetPath ) {
		if ( IsEmpty ) {
			Load();
		}

		if ( m_idByName.ContainsKey( a_assetPath ) ) {
			m_assetByID.Remove( m_idByName[ a_assetPath ] );
			m_idByName.Remove( a_assetPath );
			m_idByObjectName.Remove( a_assetPath.FileNameWithoutExtension );	
		}
	}

	public void Remove( int a_id ) {
		if ( IsEmpty ) {
			Load();
		}

		if ( m_assetByID.ContainsKey( a_id ) ) {
			AssetPath assetPath = m_assetByID[ a_id ];
			m_assetByID.Remove( a_id );
			m_idByName.Remove( assetPath );
			m_idByObjectName.Remove( assetPath.FileNameWithoutExtension );	
		}
	}

	public void Clear() {
		AssetFactory.LogAssert( this.Count == 0, "Clearing asset manifest of {0} entries", this.Count );
		m_assetByID.Clear();
		m_idByName.Clear();
		m_idByObjectName.Clear();

		AssetFactory.LogAssert( RefCount == 0, "Clearing asset ref manifest of {0} entries", RefCount );
		m_idByRefID.Clear();
	}

	/// <summary>
	/// The ref manifest is looked for only once the main one is found; any exception is logged, not
	/// thrown, leaving the maps with whatever was added before it.
	/// </summary>
	public void Load() {
		Clear();
		try {
			AssetPath assetPath = MANIFEST_PATHS[ 0 ];
			TextAsset text = LoadAsset< TextAsset >( assetPath );

			if( text != null ) {
				assetPath = REF_MANIFEST_PATHS[ 0 ];
				TextAsset refText = LoadAsset< TextAsset >( assetPath );
				AssetFactory.LogErrorAssert( refText != null, "No asset ref manifest found" );

				Load( text, refText, ManifestType.BINARY );
			}
			else {
				AssetFactory.LogErrorAssert( text != null, "No asset manifest found" );
			}
        } catch( Exception pException ) {
            AssetFactory.LogError( "Asset manifest loading failed: {0}", pException );
        }
	}

	/// <summary>
	/// Resources.Load takes a path relative to a Resources folder and without extension, hence the
	/// assert against "Assets/" paths and the use of PathWithoutExtension; an asset of another type
	/// yields null through the as cast.
	/// </summary>
	private static T LoadAsset< T >( AssetPath a_assetPath ) where T : UnityEngine.Object {
		AssetFactory.LogAssert( !a_assetPath.IsAssetPath, "Request for asset {0} should be by relative path, not an explicit {1} path", a_assetPath, "Assets/" );

		return Resources.Load( a_assetPath.PathWithoutExtension ) as T;
	}

	/// <summary>
	/// Either text may be null and is then skipped; a_type picks the parser for both, and any other
	/// type leaves the list null, which is logged as a failure.
	/// </summary>
	public void Load( TextAsset a_text, TextAsset a_refText, ManifestType a_type ) {
		Clear();
		// Load asset manifest
		if ( a_text != null ) {
			AMList pList = null;

			if ( a_type == ManifestType.JSON ) {
				var pSettings = new JsonSerializerSettings();
				pSettings.MissingMemberHandling = MissingMemberHandling.Ignore;
				pList = JsonConvert.DeserializeObject< AMList >( a_text.text, pSettings );
			} else if ( a_type == ManifestType.BINARY ) {
				pList = AMList.FromByteArray( a_text.bytes );
			}

			AssetFactory.LogErrorAssert( pList != null, "Failed to load asset manifest from ", a_type.ToString() );

			// Read from list
			if ( pList != null ) {
				foreach ( AMEntry pEntry in pList.items ) {
					Add( pEntry.id, ( AssetPath )pEntry.ap, a_loading: true );
				}
				AssetFactory.LogStatus( "Asset manifest loaded with {0} entries", Count );
			}
		}
		
		// Load asset ref manifest
		if (a_refText != null)
		{
			AMRefList pRefList = null;

			if (a_type == ManifestType.JSON) {
				var pSettings = new JsonSerializerSettings();
				pSettings.MissingMemberHandling = MissingMemberHandling.Ignore;
				pRefList = JsonConvert.DeserializeObject< AMRefList >( a_refText.text, pSettings );
			} else if ( a_type == ManifestType.BINARY ) {
				pRefList = AMRefList.FromByteArray( a_refText.bytes );
			}

            AssetFactory.LogErrorAssert( pRefList != null, "Failed to load asset ref manifest from ", a_type.ToString() );

            if ( pRefList != null ) {
				foreach ( AMRefEntry pEntry in pRefList.items ) {
					AddAssetRef( pEntry.refID, pEntry.id, a_loading: true );
				}
				AssetFactory.LogStatus( "Asset ref manifest loaded with {0} entries", RefCount );
			}
		}
	}
}
