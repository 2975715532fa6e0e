/*
 * Defines the serializable data behind the credits: content made of sections, each with a
 * localized heading and a list of contributors, each with a localized name and title. Only the
 * fields marked JsonProperty are written to JSON. Unity serializes the same fields through
 * SerializeField. Contributors order themselves by their name text.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using UnityEngine;

[Serializable]
[JsonObject(MemberSerialization.OptIn), PropertyFlags(PropertyFlags.PF_SAVE)]
public class CreditsSection
{
	[SerializeField, JsonProperty] LocalizationText m_Heading = new LocalizationText();
	[SerializeField, JsonProperty] List<Contributor> m_Entries = new List<Contributor>();

	public List<Contributor> Entries { get { return m_Entries; } }
    public string Heading { get { return m_Heading.Text; } }
}

[Serializable, PropertyFlags(PropertyFlags.PF_SAVE)]
[JsonObject(MemberSerialization.OptIn)]
public class Contributor : IComparable<Contributor>
{
    [SerializeField, JsonProperty] LocalizationText m_Name = new LocalizationText();
    [JsonProperty, SerializeField] LocalizationText m_Title = new LocalizationText();

    public string Title { get { return m_Title.Text; } }
    public string Name { get { return m_Name.Text; } }


    /// <summary>
    /// Orders by the resolved name text with String.Compare, which compares culture-sensitively and
    /// treats a null string as less than any non-null one.
    /// </summary>
    public int CompareTo(Contributor a_obj)
    {
        return String.Compare(m_Name.Text, a_obj.m_Name.Text);
    }


}

[Serializable]
[JsonObject(MemberSerialization.OptIn),
 PropertyFlags(PropertyFlags.PF_SAVE)]
public class CreditsContent:TemplateObject
{
    [SerializeField, JsonProperty] List<CreditsSection> m_Sections = new List<CreditsSection>();
    public List<CreditsSection> Sections { get { return m_Sections; } }
    
}
