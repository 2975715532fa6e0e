/*
 * Describes one asset bundle's manifest record: its id, name, version, size, CRC, load flags and
 * four string lists, plus runtime-only state that PF_NONE keeps out of saving. Write and
 * FromStream share one binary layout. The fixed fields come first, then each list as an Int32
 * count followed by its strings, so both methods must change together. IsPlayerBundle depends on
 * m_rootBundleVersion, which only SetRootBundleVersion sets. IsPatchingRequired and
 * IsPredownloadEligible build on it together with Unity's cache.
 */
using UnityEngine;
using System.IO;

[PropertyFlags(PropertyFlags.PF_SAVE)]
public class BMEntry
{
	public byte m_id;
    public string m_name;
	public int m_version;
	public uint m_size;
	public uint m_crc;
	public bool m_includedInPlayer;
	public bool m_alwaysLoaded;
	public bool m_alwaysDownloaded;
	public string[] m_zscenes;
	public string[] m_zassets;
	public string[] m_requiredBundleNames;
	public string[] m_requiredCodes;

	[PropertyFlags(PropertyFlags.PF_NONE)]
	private int m_rootBundleVersion = 0;

	[PropertyFlags(PropertyFlags.PF_NONE)]
	public bool m_loadedInMemory;
	[PropertyFlags(PropertyFlags.PF_NONE)]
	public AssetBundle m_assetBundle;

	public BMEntry()
	{
		
	}
	
	public BMEntry(byte a_id, string a_name, int a_version, uint a_size, uint a_nCrc)
	{
		m_id = a_id;
		m_name = a_name;
		m_version = a_version;
		m_size = a_size;
		m_crc = a_nCrc;
	}
	
	public bool HasRequiredCodes
	{
		get
		{
			return ( m_requiredCodes != null && m_requiredCodes.Length > 0);
		}
	}

	// returns true for PlayerBundle, AlwaysLoaded, AlwaysDownloaded
	public bool IsRequiredDownload
	{
		get
		{
			return ( m_includedInPlayer || m_alwaysDownloaded || m_alwaysLoaded);
		}
	}
	
	public bool IsPlayerBundle
	{
		get
		{
			// Take an included entry with root version 5. It is a player bundle if its own version
			// is 5 but not if it is 4, and then it falls through to the cache check in
			// IsPatchingRequired.
			return (m_includedInPlayer && ( m_rootBundleVersion == 0 || m_version == m_rootBundleVersion ));
		}
	}
	
	public bool IsPredownloadEligible
	{
		get
		{
			// Only required bundles (included, always loaded or always downloaded) that are
			// neither player bundles nor cached with this exact version qualify.
			return IsRequiredDownload && IsPatchingRequired;
		}
	}
	
	// returns true if bundle needs to be pre-downloaded
	public bool IsPatchingRequired
	{
		get
		{
			// The cache lookup is keyed by name and version, so a cached older version of the same
			// name still needs patching.
			if ( IsPlayerBundle || Caching.IsVersionCached(m_name, m_version) )
			{
				return false;
			}
			
			return true;
		}
	}
	
	public void SetRootBundleVersion(BMEntry a_rootEntry)
	{
		// Only player-included entries take the root version, so other entries keep 0 and
		// IsPlayerBundle stays false for them anyway.
		if (m_includedInPlayer)
		{
			// Argument {3} is "!=" only when the versions differ, so mismatches stand out in the
			// log.
			AssetFactory.LogStatus( string.Format("---   {0,10} =PlayerRoot  {3,2}  {1,10} =Root Vers, Bundle= {2}",
				a_rootEntry.m_version, m_version, m_name,
				(a_rootEntry.m_version != m_version ? "!=" : string.Empty )
				));
			m_rootBundleVersion = a_rootEntry.m_version;
		}
	}
	
	public void Write(BinaryWriter a_binaryWriter)
	{
		a_binaryWriter.Write(m_id);
        a_binaryWriter.Write(m_name);
		a_binaryWriter.Write(m_version);
		a_binaryWriter.Write(m_size);
		a_binaryWriter.Write(m_crc);
		a_binaryWriter.Write(m_includedInPlayer);
		a_binaryWriter.Write(m_alwaysLoaded);
		a_binaryWriter.Write(m_alwaysDownloaded);
		
		// A null array and an empty array both write a count of 0. FromStream leaves the field
		// null for 0, so an empty array reads back as null.
		if (m_zscenes == null)
		{
			a_binaryWriter.Write(0);
		}
		else
		{
			a_binaryWriter.Write(m_zscenes.Length);
			for (int i=0; i<m_zscenes.Length; i++)
			{
				a_binaryWriter.Write(m_zscenes[i]);
			}
		}
		
		if (m_zassets == null)
		{
			a_binaryWriter.Write(0);
		}
		else
		{
			a_binaryWriter.Write(m_zassets.Length);
			for (int i=0; i<m_zassets.Length; i++)
			{
				a_binaryWriter.Write(m_zassets[i]);
			}
		}

		if (m_requiredBundleNames == null)
		{
			a_binaryWriter.Write(0);
		}
		else
		{
			a_binaryWriter.Write(m_requiredBundleNames.Length);
			for (int i=0; i<m_requiredBundleNames.Length; i++)
			{
				a_binaryWriter.Write(m_requiredBundleNames[i]);
			}
		}
	
		if (m_requiredCodes == null)
		{
			a_binaryWriter.Write(0);
		}
		else
		{
			a_binaryWriter.Write(m_requiredCodes.Length);
			for (int i=0; i<m_requiredCodes.Length; i++)
			{
				a_binaryWriter.Write(m_requiredCodes[i]);
			}
		}
	}
	
	public static BMEntry FromStream(BinaryReader a_binaryReader)
	{
		// The runtime-only fields are not in the stream, so they keep their defaults: not loaded,
		// no AssetBundle, and root version 0.
		BMEntry bmEntry = new BMEntry();
		
		bmEntry.m_id      = a_binaryReader.ReadByte();
        bmEntry.m_name    = a_binaryReader.ReadString();
		bmEntry.m_version = a_binaryReader.ReadInt32();
		bmEntry.m_size    = a_binaryReader.ReadUInt32();
		bmEntry.m_crc     = a_binaryReader.ReadUInt32();
		bmEntry.m_includedInPlayer = a_binaryReader.ReadBoolean();
		bmEntry.m_alwaysLoaded     = a_binaryReader.ReadBoolean();
		bmEntry.m_alwaysDownloaded = a_binaryReader.ReadBoolean();
		
		// Each list is read in the same order Write emits it. A count of zero or less reads no
		// strings and leaves the field null.
		int len = a_binaryReader.ReadInt32();
		if (len > 0)
		{
			bmEntry.m_zscenes = new string[len];
			
			for (int i=0; i<len; i++)
			{
				bmEntry.m_zscenes[i] = a_binaryReader.ReadString();
			}
		}
	
		
		len = a_binaryReader.ReadInt32();
		if (len > 0)
		{
			bmEntry.m_zassets = new string[len];
			
			for (int i=0; i<len; i++)
			{
				bmEntry.m_zassets[i] = a_binaryReader.ReadString();
			}
		}

		len = a_binaryReader.ReadInt32();
		if (len > 0)
		{
			bmEntry.m_requiredBundleNames = new string[len];

			for (int i=0; i<len; i++)
			{
				bmEntry.m_requiredBundleNames[i] = a_binaryReader.ReadString();
			}
		}

	
		len = a_binaryReader.ReadInt32();
		if (len > 0)
		{
			bmEntry.m_requiredCodes = new string[len];
			
			for (int i=0; i<len; i++)
			{
				bmEntry.m_requiredCodes[i] = a_binaryReader.ReadString();
			}
		}
	
		return bmEntry;
	}
}
