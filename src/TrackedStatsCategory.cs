using System.Collections.Generic;
using System;
using UnityEngine;
using Newtonsoft.Json.Utilities;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
/*A class that defines the components of each section in our tracked stats UI*/
[Serializable]
[JsonObject( MemberSerialization.OptIn )]
[PropertyFlags( PropertyFlags.PF_SAVE )]
public class TrackedStatsCategory
{
    [JsonProperty]
    [SerializeField]
    private LocalizationText m_Name = new LocalizationText();

    [JsonProperty]
    [SerializeField]
    private List<TrackedStatsEntry> m_Entries = new List<TrackedStatsEntry>();

    public List<TrackedStatsEntry> Entries
    {
        get { return m_Entries; }
    }
    public string Heading
    {
        get { return m_Name.Text; }
    }
}
