using System;
using UnityEngine;

/// <summary>
/// C# object used to make the Inspector show data for MadLib objects.
/// </summary>
[AttributeUsage(AttributeTargets.Field, Inherited = true, AllowMultiple = true)]
public class LocalizedTextArgumentAttribute : PropertyAttribute
{
    public LocalizedTextArgumentAttribute()
    {
    }

    /// <summary>
    /// Required and ShowText default to true; the parameterless constructor leaves Name null and
    /// both flags false.
    /// </summary>
    public LocalizedTextArgumentAttribute(string a_name, bool a_required = true, bool a_showText = true)
    {
        Name = a_name;
        Required = a_required;
        ShowText = a_showText;
    }

    public string Name { get; set; }

    public bool Required { get; set; }

    public bool ShowText { get; set; }
}
