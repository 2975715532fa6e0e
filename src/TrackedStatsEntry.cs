/*
 * Represents one row of the tracked stats UI, pairing a TrackedStatIDs key with a localized label.
 * The stat is written to JSON as its enum name through StringEnumConverter. Value reads the cached
 * string from the TrackedStats singleton, so it reflects the last DataUpdate.
 */
using System;
using UnityEngine;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Utilities;
[Serializable]
[JsonObject( MemberSerialization.OptIn )]
[PropertyFlags( PropertyFlags.PF_SAVE )]
public class TrackedStatsEntry
{
    [SerializeField]
    [JsonProperty]
    [JsonConverter( typeof( StringEnumConverter ) )]
    private TrackedStatIDs m_Stat;

    [SerializeField]
    [JsonProperty]
    private LocalizationText m_DisplayName = new LocalizationText();

    public TrackedStatIDs Stat
    {
        get { return m_Stat; }
    }

    public string Title
    {
        get { return m_DisplayName.Text;}
    }

    public string Value
    {
        // The first read anywhere creates the singleton. A stat ID that Init did not add throws
        // KeyNotFoundException.
        get { return TrackedStats.Instance().m_StatTable[m_Stat]; }
    }
}
