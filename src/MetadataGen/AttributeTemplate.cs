/*
 * Serializable description of one attribute: its type name, constructor arguments and member
 * values, with the resolved constructor left unserialized.
 */
using System;
using System.Collections.Generic;
using System.Reflection;

namespace MetadataGen
{
    [Serializable]
    public class AttributeTemplate
    {
        public string TypeName;
        public List<object> CTorArgs = new List<object>();
        public Dictionary<string, object> MemberValues = new Dictionary<string, object>();
        public bool IsExternal;

        [NonSerialized]
        public ConstructorInfo CTorInfo;
    }
}
