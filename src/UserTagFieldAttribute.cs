/*
 * Property attribute that records a tag type string for a field.
 */
using UnityEngine;

public class UserTagFieldAttribute : PropertyAttribute
{
    public readonly string TagType;

    public UserTagFieldAttribute(string a_tagType)
    {
        TagType = a_tagType;
    }

} // class UserTagFieldAttribute
