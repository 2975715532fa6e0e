using System.IO;
using System.Collections.Generic;
using UnityEngine;

public class TapjoyAdsSettings : IAppSettings
{
	public static string Prefix { get { return "proj.TapjoyAds"; } }

	/// <summary>
	/// Per-platform key record; it is valid only when an SDK key is set.
	/// </summary>
	public class OSData : global::OSData
	{
		public string SDKKey { get; set; }
		public string SecretKey { get; set; }
		public bool Development { get; set; }

		public OSData(global::OSData.OSType a_platform, bool a_development) : base(a_platform)
		{
			SDKKey = string.Empty;
			Development = a_development;
		}

		public override void Check()
		{
			IsValid = !string.IsNullOrEmpty(SDKKey);
		}
	}

	OSData[] m_osData = new OSData[]
	{
		new OSData(global::OSData.OSType.iOS, false),
		new OSData(global::OSData.OSType.iOS, true),
		new OSData(global::OSData.OSType.Android, false),
		new OSData(global::OSData.OSType.Android, true)
	};

	/// <summary>
	/// Key lookups resolve against the entries of the platform the build targets.
	/// </summary>
#if UNITY_IOS
	private static OSData.OSType? OS_TYPE = new OSData.OSType?(OSData.OSType.iOS);
#else
	private static OSData.OSType? OS_TYPE = new OSData.OSType?(OSData.OSType.Android);
#endif

	private static readonly char[] KEY_DELIMS = new char[] {'_'};

	/// <summary>
	/// Reads "Tapjoy_&lt;os&gt;" and falls back to "Ad_&lt;os&gt;". Each matching entry consumes
	/// two lines: "DEV|PROD &lt;key&gt;", then one ignored line. Entries are filled in array order,
	/// so the first of a platform's entries takes the first pair.
	/// </summary>
	public void Load()
	{
		foreach (OSData.OSType osType in System.Enum.GetValues(typeof(OSData.OSType)))
		{
			Stream reading = null;
			TextAsset data = Resources.Load<TextAsset>("Tapjoy_" + osType);
			if (data == null)
			{
				data = Resources.Load<TextAsset>("Ad_" + osType);
			}
			if (data != null)
			{
				reading = new MemoryStream(data.bytes);
			}
			if (reading != null)
			{
				StreamReader reader = new StreamReader(reading);
				foreach (OSData osSetting in m_osData)
				{
					if (osSetting.Platform == osType && !reader.EndOfStream)
					{
						string line1 = reader.ReadLine();
						string[] parts = line1.Split(' ');
						if (parts.Length == 2)
						{
							osSetting.Development = parts[0] == "DEV";
							osSetting.SDKKey = parts[1];
						}
						reader.ReadLine();

						osSetting.Check();
					}
				}
				reader.Close();
				reading.Close();
			}
		}
	}

	public void PopulateDictionary(Dictionary<string, string> m_dict)
	{
	}

	public string GroupName { get { return "TapjoyAds"; } }
	public bool IsValid
	{
		get
		{
			for (int ix = 0; ix < m_osData.Length; ++ix)
			{
				if (!m_osData[ix].IsValid)
				{
					return false;
				}
			}
			return true;
		}
	}

	public string this[string a_key]
	{
		get
		{
			// Splits only at the first underscore; e.g. "DEV_SDKKey" gives "DEV" and "SDKKey".
			// Anything but DEV means production, and unmatched or invalid entries return an empty
			// string.
			string[] keys = a_key.Split(KEY_DELIMS, 2);
			if (keys.Length > 1)
			{
				bool isDev = keys[0] == "DEV";

				for (int ix = 0; ix < m_osData.Length; ++ix)
				{
					if (m_osData[ix].IsValid && m_osData[ix].Platform == OS_TYPE && m_osData[ix].Development == isDev)
					{
						if (keys[1] == "SDKKey")
						{
							return m_osData[ix].SDKKey;
						}
						else
						{
							return string.Empty;
						}
					}
				}
			}

			return string.Empty;
		}
	}
}
