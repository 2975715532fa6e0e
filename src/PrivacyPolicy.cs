/*
 * Loads privacy-policy settings from a streaming-assets text file and tracks opt-in per region in
 * PlayerPrefs. The file's first line is a URL template and its second an opt-out URL; each later
 * "region:version" line sets the version that region requires. OnCreateInstance starts the load,
 * either as a coroutine through Runnable or synchronously through LoadLocal. GetPrivacyPolicyURL,
 * HasOptedIn and OptIn throw until that load completes. Opt-in state is a single string of
 * "region=version" entries joined by ';'; OptIn rewrites it, and OptOut deletes it and reports to
 * the opt-out URL when one is set.
 */
using System.IO;
using Collections = System.Collections;
using Generic = System.Collections.Generic;
using Text = System.Text;
using UnityEngine;
using Platform.Logging;
using System;
using Logger = Platform.Logging.Logger;

public class PrivacyPolicy
{
    public const string OPT_IN_KEY = "PrivacyPolicyOptIn";
    public const string LOCALE_PATTERN = "{LOCALE}";

    private const string SUBSYSTEM = "PrivacyPolicy";
    private bool m_initialized = false;
    /// <summary>
    /// Maps each region code to its required opt-in version, filled from the file's later lines.
    /// </summary>
    private Generic.Dictionary<string, int> m_requiredRegionsInfo = new Generic.Dictionary<string, int>();
    private string m_URLTemplate = string.Empty;
    private string m_optOutURL = string.Empty;
    
    public PrivacyPolicy()
    {}

    public static PrivacyPolicy Instance()
    {
        return Singleton<PrivacyPolicy>.Instance();
    }

    public void OnCreateInstance()
    {
        Load();
    }

    public bool IsInitialized
    {
        get
        {
            return m_initialized;
        }
    }
	
    public Generic.Dictionary<string, int> GetRequiredRegionsInfo()
    {
        return m_requiredRegionsInfo;
    }
    
    public string GetURLTemplate()
    {
        return m_URLTemplate;
    }

    public string GetOptOutURL()
    {
        return m_optOutURL;
    }

    public virtual void Load()
    {
        Runnable.Run(LoadCR(), "PrivacyPolicyLoad");
    }

    /// <summary>
    /// Drives the same enumerator to its end on the calling thread without waiting between steps.
    /// For a local file nothing yields, so all work finishes in a single pass.
    /// </summary>
    public void LoadLocal()
    {
        Collections.IEnumerator coroutine = LoadCR();
        while( coroutine.MoveNext() ) {}
    }

    private Collections.IEnumerator LoadCR()
    {
        // State is reset first, so a reload discards old data and reads as uninitialised until it
        // ends. Every error path leaves m_initialized false, so the static methods keep throwing.
        m_URLTemplate = string.Empty;
        m_optOutURL = string.Empty;
        m_requiredRegionsInfo.Clear();
        m_initialized = false;
        Stream stream = null;
        var filePath = Application.streamingAssetsPath + "/PrivacyPolicySettings.txt";

        // On Mobile, the data is compressed so we need to use WWW to get it
        if (filePath.Contains("://"))
        {
            var webRequest = new WWW(filePath);
            // Yields once per frame until the request completes.
            while (!webRequest.isDone)
            {
                yield return null;
            }

            if (!string.IsNullOrEmpty(webRequest.error))
            {
                Logger.LogError(SUBSYSTEM, "Failed to load " + filePath + ": Error - " + webRequest.error);
                yield break;
            }

            try
            {
                var dataBytes = webRequest.bytes;
                stream = new MemoryStream(dataBytes);
            }
            catch(Exception ex)
            {
                Logger.LogError(SUBSYSTEM, "Failed to load " + filePath + ": Error - " + ex.Message);
                yield break;
            }
        }
        else
        {
            // On PC, so we can just read all the bytes from the file
            try
            {
                var dataBytes = File.ReadAllBytes(filePath);
                stream = new MemoryStream(dataBytes);
            }
            catch(Exception ex)
            {
                Logger.LogError(SUBSYSTEM, "Failed to load " + filePath + ": Error - " + ex.Message);
                yield break;
            }
        }

        if (stream != null)
        {
            using(var reader = new StreamReader(stream))
            {
                // ReadLine returns null when the file has fewer than two lines.
                // GetPrivacyPolicyURL and OptOut both treat null like empty.
                m_URLTemplate = reader.ReadLine();
                m_optOutURL = reader.ReadLine();

                while(!reader.EndOfStream)
                {
                    string lines = reader.ReadLine();
                    // Only lines with exactly one ':' and an integer after it are kept: "US:2"
                    // maps US to 2, while "US:2:x" and "US:two" are skipped. A region listed twice
                    // makes Add throw, which ends the load before m_initialized is set.
                    var regionData = lines.Split(':');
                    
                    if(regionData.Length == 2)   // If it's not 2 something's wrong.
                    {
                        int regionVersionCode = 1;
                        
                        if(int.TryParse(regionData[1], out regionVersionCode))
                        {
                            m_requiredRegionsInfo.Add(regionData[0], regionVersionCode);
                        }
                    }
                }
            }
            stream.Close();
        }
        
        m_initialized = true;
    }

    public static string GetPrivacyPolicyURL()
    {
        if( !Instance().IsInitialized ) 
        {
            throw new System.InvalidOperationException("Privacy policy settings not yet loaded!");
        }
        string url = Instance().GetURLTemplate();
        if (!string.IsNullOrEmpty(url))
        {
            // Every {LOCALE} in the template is replaced with the current locale's IsoCode.
            return url.Replace(LOCALE_PATTERN, Singleton<KILocale>.Instance().IsoCode);
        }
        return string.Empty;
    }
	
    /// <summary>
    /// Returns whether the stored string has an entry for the device's region. It sets
    /// a_updateRequired when the file lists that region with a higher version than the stored one.
    /// Example: stored "US=1" with US required at 2 returns true and requires an update. With no
    /// stored entry the version is -1, so any listed region requires an update.
    /// </summary>
    public static bool HasOptedIn(out bool a_updateRequired)
    {
        if( !Instance().IsInitialized ) 
        {
            throw new System.InvalidOperationException("Privacy policy settings not yet loaded!");
        }
    	string optInString = PlayerPrefs.GetString(OPT_IN_KEY, string.Empty);
        var optedInRegions = optInString.Split(';');
        var currentRegion = OS.GetCountryCodeFromSettings();

        int index = -1;
        int optInVersion = FindOptInVersion(optedInRegions, currentRegion, out index);
        int requiredVersion = 0;

        if( Instance().GetRequiredRegionsInfo().TryGetValue(currentRegion, out requiredVersion ) )
        {
            a_updateRequired = optInVersion < requiredVersion;
        }
        else
        {
            a_updateRequired = false;
        }

        return index != -1;
    }
    
    // Only modifies the player prefs.  It does not send any events.  
    // It's the responsibility of the caller to send them.
    public static bool OptIn()
    {
        if( !Instance().IsInitialized ) 
        {
            throw new System.InvalidOperationException("Privacy policy settings not yet loaded!");
        }
        string currentRegion = OS.GetCountryCodeFromSettings();
        int requiredVersion = 0;
        Instance().GetRequiredRegionsInfo().TryGetValue(currentRegion, out requiredVersion);

        // Regions missing from the file leave requiredVersion at 0, and versions below 1 need no
        // opt-in, so nothing is written.
        if( requiredVersion < 1 )
        {
            Logger.LogStatus(SUBSYSTEM, string.Format("Client doesn't need to opt-in for region {0}", currentRegion));
            return false;
        }

        string optInString = PlayerPrefs.GetString(OPT_IN_KEY, string.Empty);
        var optedInRegions = optInString.Split(';');
        int index = -1;
        int currentOptedInVersion = FindOptInVersion(optedInRegions, currentRegion, out index);

        // Nothing is written when the stored version already meets the requirement.
        if( currentOptedInVersion >= requiredVersion )
        {
            Logger.LogStatus(SUBSYSTEM, string.Format("Client doesn't need to opt-in or region {0} version {1}, already version {2}", currentRegion, requiredVersion, currentOptedInVersion ));
            return false;
        }

        // A new region is appended, with ';' only when the string already has entries, so "DE=1"
        // becomes "DE=1;US=2". An existing entry is replaced in place, so "US=1;DE=1" becomes
        // "US=2;DE=1".
        if( -1 == index )
        {
            if( false == string.IsNullOrEmpty( optInString ) )
            {
                optInString += ";";
            }

            optInString += string.Format("{0}={1}", currentRegion, requiredVersion);
        }
        else
        {
            optedInRegions[ index ] = string.Format("{0}={1}", currentRegion, requiredVersion);
            optInString = string.Join(";", optedInRegions);
        }

        PlayerPrefs.SetString(OPT_IN_KEY, optInString);
        Logger.LogStatus(SUBSYSTEM, string.Format("Client has opted in for region {0} version {1}", currentRegion, requiredVersion ));

        return true;
    }

    public static bool OptOut()
    {
        // Whether the key existed is read before deletion so the report can include it. This
        // method does not check IsInitialized; before a load the opt-out URL is empty, so no
        // request is sent.
        bool hadOptedIn = PlayerPrefs.HasKey(OPT_IN_KEY);
        string optOutURL = Instance().GetOptOutURL();
        
        if(false == string.IsNullOrEmpty(optOutURL))
        {
            Runnable.Run(Instance().SendOptOutEvent(optOutURL, hadOptedIn), "PrivacyPolicySendOptOut");
        }

        if(false == hadOptedIn)
        {
            return false;
        }

        PlayerPrefs.DeleteKey(OPT_IN_KEY);
        return true;
    }

    /// <summary>
    /// Finds the first entry that starts with a_myRegion and parses the text after the region and
    /// its '=' separator. When nothing matches it returns -1 with a_index -1. A matching entry with
    /// an unparsable version yields 0, because TryParse writes 0 on failure.
    /// </summary>
    private static int FindOptInVersion(string[] a_regions, string a_myRegion, out int a_index)
    {
        int optedInVersion = -1;
        a_index = -1;

        for (int i = 0; i < a_regions.Length; i++)
        {
            if (a_regions[i].StartsWith(a_myRegion))
            {
                a_index = i;
                int.TryParse(a_regions[i].Substring(a_myRegion.Length+1), out optedInVersion);
                break;
            }
        }
        return optedInVersion;
    }

    /// <summary>
    /// Sends the opt-out report as a GET with app, store, region, locale and previous opt-in state
    /// as query parameters. It polls once per frame until the request is done, then only logs the
    /// outcome.
    /// </summary>
    private Collections.IEnumerator SendOptOutEvent(string a_optOutURL, bool a_wasOptedIn)
    {
        string optOutWithParams = string.Format(
            "{0}?appId={1}&storeName={2}&region={3}&locale={4}&hadOptedIn={5}", 
            a_optOutURL, 
            ClientConfig.Instance().Get<string>("AppID", null),
            OS.GetStoreName(),
            OS.GetCountryCodeFromSettings(),
            Singleton<KILocale>.Instance().IsoCode,
            a_wasOptedIn ? "true" : "false"
        );

        var optOut = new WWW(optOutWithParams);
        
        while(!optOut.isDone)
        {
            yield return null;
        }
        if (!string.IsNullOrEmpty(optOut.error))
        {
            Logger.LogError(SUBSYSTEM, string.Format("Client has failed to report opt-out, error: {0}",  optOut.error));
        }
        else
        {
            Logger.LogStatus(SUBSYSTEM, "Client has reported opt-out");
        }
    }
}
