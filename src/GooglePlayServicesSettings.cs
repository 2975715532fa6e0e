/*
 * Reads key=value lines from a text resource into a settings dictionary, removing a leading prefix
 * from keys, and judges the settings valid only when AppID is neither empty nor "0".
 * PopulateDictionary copies every setting out with the prefix put back. Load must run first,
 * because validity is only computed there.
 */
using UnityEngine;
using System.Collections.Generic;

public class GooglePlayServicesSettings : IAppSettings
{
    private bool m_isValid;
    private Dictionary<string, string> m_settings = new Dictionary<string, string>();

    public GooglePlayServicesSettings()
    {
        m_settings["AppID"] = string.Empty;
        m_settings["ClientID"] = string.Empty;
    }

    public static string Prefix
    {
        get
        {
            return "proj.google";
        }
    }
    
    public void Load()
    {
        string settingsAsText = string.Empty;
        TextAsset file = Resources.Load("GooglePlayServicesSettings") as TextAsset;
        if (file)
        {
            settingsAsText = file.text;
        }

        if (!string.IsNullOrEmpty(settingsAsText))
        {
            // Defaults are dropped only when text exists, so keys the file omits then read as
            // empty through the indexer.
            m_settings.Clear();
            char[] lineDelimiters = new char[] { '\n', '\r' };
            string[] lines = settingsAsText.Split(lineDelimiters, System.StringSplitOptions.RemoveEmptyEntries);
            char[] kvpDelimiter = new char[] { '=' };
            for (int index=0; index < lines.Length; index++)
            {
                string line = lines[index];
                if (!string.IsNullOrEmpty(line))
                {
                    // Limiting to two parts keeps values containing '=' whole: "a=b=c" gives key
                    // "a", value "b=c".
                    string[] kvp = line.Split(kvpDelimiter, 2);
                    if (kvp.Length > 0)
                    {
                        string key = kvp[0];
                        if (key.IndexOf(Prefix) == 0)
                        {
                            // The extra one skips the dot: "proj.google.AppID" becomes "AppID".
                            key = key.Substring(Prefix.Length + 1);
                        }

                        // A line without '=' stores an empty value; a repeated key keeps its last
                        // value.
                        m_settings[key.Trim()] = (kvp.Length <= 1) ? string.Empty : kvp[1].Trim();
                    }
                }
            }
        }

        Validate();
    }

    public void PopulateDictionary(Dictionary<string, string> m_dict)
    {
        foreach (var item in m_settings)
        {
            m_dict[Prefix + "." + item.Key] = item.Value;
        }
    }

    public string GroupName
    {
        get
        {
            return "Google";
        }
    }

    private void Validate()
    {
        m_isValid = true;
        if (string.IsNullOrEmpty(this["AppID"]) || this["AppID"] == "0")
        {
            m_isValid = false;
        }
    }

    public bool IsValid
    {
        get
        {
            return m_isValid;
        }
    }

    public string this[string a_key]
    {
        get
        {
            string value = string.Empty;
            if (!m_settings.TryGetValue(a_key, out value))
            {
                // TryGetValue leaves null on a miss, so missing keys read as empty instead.
                value = string.Empty;
            }

            return value;
        }
    }
}
