/*
 * Maps non-localized asset paths to the file names of their localized variants for one locale,
 * read through the asset factory from an XML manifest under Strings. Lookups key on FactoryPath
 * and give null when no variant is listed. GetLocalizedAssetPath rebuilds a full path from the
 * source directory and the stored name. The nested LocaleRegistry holds the supported locales read
 * from a Resources text file, falling back to English alone.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class LocaleManifest {

	//================================================================================
	// Attributes
	//================================================================================

	public LocIsoCode IsoCode { get; private set; }

	public string this[ AssetPath nonLocalizedAssetPath ] {
		get {
			string localizedName;
			m_assetByAp.TryGetValue( nonLocalizedAssetPath.FactoryPath, out localizedName );
			return localizedName;
		}
	}

	public int Count {
		get { return m_assetByAp.Count; }
	}

	public bool IsEmpty {
		get { return ( m_assetByAp.Count == 0 ); }
	}

	//================================================================================
	// Data
	//================================================================================

	public const string MANIFEST_FILE_EXT = ".xml";
	public const string MANIFEST_FILE_NAME = "LocaleManifest";
	public const string MANIFEST_FILE_LOCALE_SEP = ".";

	public const string MANIFEST_FILE = "LocaleManifest.{0}.xml";

	public const string STRING_DIRECTORY = "Strings";

	public const char CULTURE_SEPARATOR = '-';
	public const string DEFAULT_LOCALE = "en-US";
	public const string PREFERRED_LOCALE_KEY = "PreferredLocale";

	protected readonly AssetFactory m_factory;
	protected readonly Dictionary< AssetPath, string > m_assetByAp;

	public LocaleManifest( AssetFactory a_assetFactory, LocIsoCode a_locale ) {
		m_factory = a_assetFactory;

		m_assetByAp = new Dictionary< AssetPath, string >();

		IsoCode = a_locale;
	}

	/// <summary>
	/// Only the file name is swapped in: directory "UI" with a stored name "Title_loc.png" gives
	/// "UI/Title_loc.png"; null comes back when there is no entry or it is empty.
	/// </summary>
	public AssetPath GetLocalizedAssetPath( AssetPath a_nonLocalizedAssetPath ) {
		string localizedName = this[ a_nonLocalizedAssetPath.FactoryPath ];
		return ( !string.IsNullOrEmpty( localizedName ) ) ? new AssetPath( a_nonLocalizedAssetPath.Directory + '/' + localizedName ) : null;
	}

	public void Load() {
		Clear();

		// Load from XML file
		AssetPath assetPath = new AssetPath( STRING_DIRECTORY + '/' + string.Format( MANIFEST_FILE, IsoCode.DotNetIsoCode ) );

		TextAsset text = m_factory.LoadAsset< TextAsset >( assetPath );

		AssetFactory.LogAssert( text != null, "No locale manifest found" );

		if (text != null)
		{
		    SerializerXML loader = new SerializerXML ();
		
    		Load (loader, text);
		}
	}

	/// <summary>
	/// Exceptions are logged as status rather than thrown, leaving the manifest empty or with the
	/// entries added before the failure; a parse result that is not an LMList is asserted and
	/// ignored.
	/// </summary>
	public void Load(SerializerXML loader, TextAsset pText) {
		Clear();
	    // Load locale manifest
		try{
			
			loader.ParseXML(pText.bytes);
			LMList l_list = loader.Load() as LMList;
      		       	
														
			AssetFactory.LogAssert( l_list != null, "Failed to load locale manifest from XML" );
			
			// Read from list
			if( l_list != null ) {
				foreach( LMEntry pEntry in l_list.items ) {
					Add( pEntry.ap, pEntry.nm );
				}
				AssetFactory.LogStatus( "Locale manifest loaded with {0} entries", Count );
			}
		}catch(System.Exception ex) {
			AssetFactory.LogStatus( "Locale manifest loading failed: {0}", ex );
		}
	}

	public AssetPath ToLocale( AssetPath a_nonLocalizedAssetPath ) {
		// Builds Directory/FileName, then "." and the full DotNetIsoCode, then the original
		// extension; ToLanguage does the same with LanguageCode.
		return new AssetPath( a_nonLocalizedAssetPath.Directory + '/' + a_nonLocalizedAssetPath.FileNameWithoutExtension + "." + IsoCode.DotNetIsoCode + a_nonLocalizedAssetPath.Extension );
	}

	public AssetPath ToLanguage( AssetPath a_nonLocalizedAssetPath ) {
		return new AssetPath( a_nonLocalizedAssetPath.Directory + '/' + a_nonLocalizedAssetPath.FileNameWithoutExtension + "." + IsoCode.LanguageCode + a_nonLocalizedAssetPath.Extension );
	}

	public void Clear() {
		AssetFactory.LogAssert( this.Count == 0, "Clearing locale manifest of {0} entries", Count );
		m_assetByAp.Clear();
	}

	private void Add( AssetPath a_nonLocalizedAssetPath, string a_localizedName ) {
		// Entries with an empty path or name are dropped, and a repeated path keeps the last name
		// read.
		if( !a_nonLocalizedAssetPath.IsEmpty && !string.IsNullOrEmpty(a_localizedName) ) {
			m_assetByAp[ a_nonLocalizedAssetPath.FactoryPath ] = a_localizedName;
		}
	}
	
	/// <summary>
	/// Manages the list of locales for the game.
	/// 
	/// The list of available locales is loaded from a text file.
	/// </summary>
	public class LocaleRegistry : IEnumerable< LocIsoCode > {
		public const string LOCALE_REGISTRY_FILE = "LocaleRegistry.txt";
		public const string LOCALE_REGISTRY_PATH = "Assets/Resources/LocaleRegistry.txt";
		public const string LOCALE_REGISTRY_FILE_SEP = ",";
		
		// List of available locales, the first one is the default locale
		private LocIsoCode[] m_list;
		
		private LocaleRegistry() {
            // Always have English as an option
            m_list = new LocIsoCode[] { LocIsoCode.English };
		}

		IEnumerator IEnumerable.GetEnumerator() {
			return GetEnumerator();
		}

		/// <summary>
		/// The first listed locale is the default; the constructor supplies English and FromFile
		/// rejects an empty parse, so the array is not empty on those paths.
		/// </summary>
		public LocIsoCode DefaultEntry {
			get {
				return m_list[ 0 ];
			}
		}
		
		/// <summary>
		/// Linear search using Equals; the first match wins, and null means the code is not
		/// registered, as in FindByIsoCode.
		/// </summary>
		public LocIsoCode FindByDotNetCode(string a_dotNetCode) {
            foreach( var entry in m_list ) 
            {
                if ( entry.DotNetIsoCode.Equals( a_dotNetCode ) ) 
                {
                    return entry;
                }
            }
            
            return null;
		}
		
		public LocIsoCode FindByIsoCode(string a_isoCode) {
            foreach( var entry in m_list ) 
            {
                if ( entry.KIIsoCode.Equals( a_isoCode ) ) 
                {
                    return entry;
                }
            }
			
			return null;
		}
		
		/// <summary>
		/// Loads by bare file name because Resources.Load takes an extension-less name, then trims
		/// the text; a missing file, blank text or a parse yielding no codes falls back to the
		/// English-only registry.
		/// </summary>
		public static LocaleRegistry FromFile() {
			AssetPath assetPath = new AssetPath( LOCALE_REGISTRY_FILE );
			TextAsset text = Resources.Load( assetPath.FileNameWithoutExtension ) as TextAsset;
			AssetFactory.LogAssert( text != null, assetPath + " not found, using default locale" );

			if( text != null ) {
				string all = text.text.Trim();
				if( !string.IsNullOrEmpty( all ) ) {
					LocaleRegistry registry = FromList( all );
					if( registry.m_list.Length > 0 ) {
						return registry;
					}
				}
			}

			return new LocaleRegistry();
		}

		public static LocaleRegistry FromList(string a_list) {
			LocaleRegistry registry = new LocaleRegistry();
			registry.m_list = LocIsoCode.FromDotNetIsoCodeList( a_list );
			return registry;
		}

		/// <summary>
		/// An empty array keeps the constructor's English entry, so the registry still has a
		/// default.
		/// </summary>
		public static LocaleRegistry FromList(LocIsoCode[] a_list) {
			LocaleRegistry registry = new LocaleRegistry();
			if( a_list.Length > 0 ) {
				registry.m_list = a_list;
			}
			return registry;
		}

		public IEnumerator< LocIsoCode > GetEnumerator() {
			foreach( LocIsoCode entry in m_list ) {
				yield return entry;
			}
		}
	}
}
