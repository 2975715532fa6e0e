/*
 * Serializable generic argument record; its runtime Type is left out of serialization.
 */
using System;

namespace MetadataGen
{
    [Serializable]
    public class GenericArgTemplate
    {
        public string ArgName;
        public string TypeName;
        public string AliasName;
        [NonSerialized]
        public Type DynamicType;
    }
}
