/*
 * Serializable description of a field or property: its name, type name, attributes, default value
 * and flags. The FieldInfo is not serialized.
 */
using System;
using System.Collections.Generic;
using System.Reflection;

namespace MetadataGen
{
    [Serializable]
    public class MemberTemplate
    {
        public string Name = string.Empty;
        public string TypeName = string.Empty;
        public List<AttributeTemplate> CustomAttributes = new List<AttributeTemplate>();
        public FieldAttributes Attributes;
        public object DefaultValue;
        public bool IsField;
        public bool IsStatic;
        public bool IsProperty;

        [NonSerialized]
        public FieldInfo DynamicInfo;

        /// <summary>
        /// Adds " = value" only when DefaultValue is not null, e.g. "int Count = 5".
        /// </summary>
        public override string ToString()
        {
            return TypeName + " " + Name + (DefaultValue != null ? " = " + DefaultValue.ToString() : string.Empty);
        }
    }
}
