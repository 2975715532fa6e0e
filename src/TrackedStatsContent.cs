using System;
using System.Collections.Generic;
using UnityEngine;
using Newtonsoft.Json;
using Newtonsoft.Json.Utilities;

//We'll have one template for our TrackedStats UI, that will store the contents of what stats to show
[Serializable]
[PropertyFlags( PropertyFlags.PF_SAVE )]
[JsonObject( MemberSerialization.OptIn )]
public class TrackedStatsContent :TemplateObject
{
    [JsonProperty]
    [SerializeField]
    private List<TrackedStatsCategory> m_Sections = new List<TrackedStatsCategory>();

    public List<TrackedStatsCategory> Sections
    {
        get { return m_Sections; }
    }
}
