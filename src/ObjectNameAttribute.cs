/*
 * Class-level attribute, one per class and inherited by subclasses, holding a single string passed
 * to its constructor.
 */
using System;

[AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = true)]
public class ObjectNameAttribute : Attribute
{
    public string m_sObjectNameField;

    public ObjectNameAttribute(string a_sObjectNameField)
    {
        this.m_sObjectNameField = a_sObjectNameField;
    }
}
