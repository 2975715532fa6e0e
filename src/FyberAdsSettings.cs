using UnityEngine;
using System;
using System.IO;
using System.Collections.Generic;
using Platform;

public class FyberAdsSettings : IAppSettings
{
    /// <summary>
    /// Settings are valid only when both AppID and SecurityToken are non-empty.
    /// </summary>
    public class OSData : global::OSData
    {
        public OSData(OSType a_platform)
            : base(a_platform)
        { }
        
        public override void Check()
        {
            IsValid = !string.IsNullOrEmpty(AppID) && !string.IsNullOrEmpty(SecurityToken);
        }

        public string AppID { get; set; }
        public string SecurityToken { get; set; }
    }

    public static string Prefix { get { return "proj.FyberAds"; } }
    public void Load()
    {
        foreach (OSData.OSType platform in Enum.GetValues(typeof(OSData.OSType)))
        {
            // Each platform file holds, line by line: AppID, SecurityToken and a usage flag, which
            // is read but not used. A missing file leaves that platform invalid.
            TextAsset bytesForAsset = Resources.Load<TextAsset>(string.Format("Fyber_{0}", platform.ToString()));
            if (bytesForAsset != null)
            {
                using (Stream stream = new MemoryStream(bytesForAsset.bytes))
                {
                    if (stream != null)
                    {
                        StreamReader reader = new StreamReader(stream);
                        foreach (OSData osData in m_osData)
                        {
                            if (osData.Platform == platform)
                            {
                                // When the file ends early, the remaining values become empty and
                                // the platform fails Check.
                                osData.AppID = reader.EndOfStream ? string.Empty : reader.ReadLine();
                                osData.SecurityToken = reader.EndOfStream ? string.Empty : reader.ReadLine();
                                reader.ReadLine();      // read usage flag

                                osData.Check();
                            }
                        }
                        reader.Close();
                    }
                    stream.Close();
                }
            }
        }

        {
            // This file holds three boolean lines: interstitials, offer wall, video ads.
            // bool.Parse throws if a line is missing or is not "True" or "False", and without the
            // file all three stay false.
            TextAsset bytesForAsset = Resources.Load<TextAsset>("Fyber");
            if (bytesForAsset != null)
            {
                using (Stream stream = new MemoryStream(bytesForAsset.bytes))
                {
                    if (stream != null)
                    {
                        using (StreamReader reader = new StreamReader(stream))
                        {
                            m_useInterstitials = bool.Parse(reader.ReadLine());
                            m_useOfferWall = bool.Parse(reader.ReadLine());
                            m_useVideoAds = bool.Parse(reader.ReadLine());
                        }
                    }
                }
            }
        }
    }

    public void PopulateDictionary(Dictionary<string, string> m_dict)
    {
        m_dict[Prefix + ".AppID"] = this["AppID"];
        m_dict[Prefix + ".SecurityToken"] = this["SecurityToken"];

        m_dict[Prefix + ".UseInterstitials"] = this["UseInterstitials"];
        m_dict[Prefix + ".UseOfferWall"] = this["UseOfferWall"];
        m_dict[Prefix + ".UseVideoAds"] = this["UseVideoAds"];
    }

    public string GroupName { get { return "FyberAds"; }}
    /// <summary>
    /// Valid only when every platform passed its check, not just the current one.
    /// </summary>
    public bool IsValid
    {
        get
        {
            foreach (OSData osData in m_osData)
            {
                if (!osData.IsValid)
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
            switch (a_key)
            {
                case "UseInterstitials":    return this.m_useInterstitials.ToString();
                case "UseOfferWall":        return this.m_useOfferWall.ToString();
                case "UseVideoAds":         return this.m_useVideoAds.ToString();
            }

            foreach (OSData osData in this.m_osData)
            {
                // Only settings for the OS_TYPE platform that passed the check are returned;
                // anything else gives an empty string, which FyberAds.Connect treats as not
                // configured.
                if (osData.IsValid && (osData.Platform == OS_TYPE))
                {
                    switch (a_key)
                    {
                        case "AppID":           return osData.AppID;
                        case "SecurityToken":   return osData.SecurityToken;
                    }
                }
            }
            return string.Empty;
        }
    }

    private OSData[] m_osData = new OSData[] { new OSData(OSData.OSType.iOS), new OSData(OSData.OSType.Android) };

    /// <summary>
    /// Credential lookups use the platform the build targets.
    /// </summary>
#if UNITY_IOS
    private static OSData.OSType? OS_TYPE = OSData.OSType.iOS;
#else
    private static OSData.OSType? OS_TYPE = OSData.OSType.Android;
#endif

    private bool m_useInterstitials;
    private bool m_useOfferWall;
    private bool m_useVideoAds;
}
