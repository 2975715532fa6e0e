/*
 * Converts objects to and from XML or "SAR" byte data. It also keeps process-wide tables that map
 * serialized type names and their DJB hashes to .NET types, and caches per-type lists of flagged
 * fields. The static Load and Save pick a concrete subclass by format name and call its overridden
 * instance SetData/Load or Save/GetData. Save then optionally zlib-compresses the bytes (with a
 * 4-byte length prefix) and encrypts them, and Load undoes those steps in reverse order. The
 * static helpers turn property strings into typed values and back, build objects by kind
 * (component, ScriptableObject or plain), and map Unity objects to integer IDs for JSON through
 * TemplateIDConverter.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Xml;
using Newtonsoft.Json;
using UnityEngine;

/// <summary>
/// Base class for the format-specific serializers and home of the shared static type registry;
/// instances carry only an optional GameObject, and their virtual members do nothing until
/// overridden.
/// </summary>
public class Serializer
{
    /// <summary>
    /// Json.NET converter that writes a UnityEngine.Object reference as a "TID:" string holding an
    /// integer ID instead of serializing the object, and resolves the ID back through AssetFactory
    /// on read.
    /// </summary>
    public class TemplateIDConverter : JsonConverter
    {
        /// <summary>
        /// A null reference, or an object for which GetUnityObjectID finds no ID, is written as
        /// "TID:0", so both read back as null.
        /// </summary>
        public override void WriteJson(JsonWriter writer, object obj, JsonSerializer serializer)
        {
            int ID = 0;
            if (obj != null)
            {
                ID = Serializer.GetUnityObjectID(obj as UnityEngine.Object);
            }
            string value = TID_PREFIX + ID;
            writer.WriteValue(value);
        }

        /// <summary>
        /// Accepts only a JSON null or a string; any other token, a string without the prefix, or
        /// non-numeric digits after it throws. For example "TID:1234" parses to 1234 and is loaded
        /// through AssetFactory, while "TID:0" returns null without a lookup.
        /// </summary>
        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            if (reader.TokenType == JsonToken.Null) return null;
            if (reader.TokenType != JsonToken.String) throw new Exception("Ref value must be a string.");
            string value = reader.Value.ToString();
            if (!value.StartsWith(TID_PREFIX)) throw new Exception("Malformed TID string");
            int ID = int.Parse(value.Substring(TID_PREFIX.Length));
            object refObj = null;
            if( ID != 0 )
            {
                refObj = AssetFactory.Instance().LoadAsset<UnityEngine.Object>(ID);
            }
            return refObj;
        }

        public override bool CanRead => true;

        /// <summary>
        /// Matches UnityEngine.Object and every subclass, so all Unity object fields in a JSON
        /// graph go through this converter.
        /// </summary>
        public override bool CanConvert(Type objectType)
        {
            return typeof(UnityEngine.Object).IsAssignableFrom(objectType);
        }
    }

    /// <summary>
    /// Default for the a_maxBinarySize parameter of the Save overloads.
    /// </summary>
    public const UInt32 MAX_BINARY_SIZE = 32768; // 32 KB.
    /// <summary>
    /// Marks an object-ID string in JSON; WriteJson and ReadJson both depend on this exact prefix,
    /// so changing it makes previously written data unreadable.
    /// </summary>
    public const string TID_PREFIX      = "TID:";

    /// <summary>
    /// Set by the static byte Load from its a_pGameObject argument before the instance Load runs;
    /// it stays null unless a caller passes one.
    /// </summary>
    protected GameObject m_pGameObject;

    public Serializer()
    {
    }

    public void SetGameObject(GameObject a_pGameObject)
    {
        m_pGameObject = a_pGameObject;
    }

    /// <summary>
    /// Overridable protocol: for saving, the static Save calls Save(object) and then GetData; for
    /// loading, it calls SetData, then SetGameObject, then Load. The base versions store nothing
    /// and return null.
    /// </summary>
    public virtual byte[] GetData()
    {
        return null;
    }

    public virtual void SetData(byte[] a_Data)
    {
    }

    public virtual void Save(object a_pObject)
    {
    }

    public virtual object Load()
    {
        return null;
    }

    /// <summary>
    /// Maps a hash produced by GetTypeID, or by RegisterType from a name, back to a type, and
    /// initializes the tables on first use. Returns null for unknown IDs.
    /// </summary>
    public static Type GetTypeFromID(UInt32 a_nID)
    {
        if (!sm_bTypesInitialized)
        {
            InitializeTypes();
        }

        if (sm_IDType.ContainsKey(a_nID))
        {
            return sm_IDType[a_nID];
        }

        return null;
    }

    /// <summary>
    /// The ID is the DJB hash of the serialized name, the same key RegisterType uses, so
    /// GetTypeFromID(GetTypeID(t)) returns t once t is registered.
    /// </summary>
    public static UInt32 GetTypeID(Type a_pType)
    {
        return HashAlgorithms.DJBHash(GetSerializedName(a_pType));
    }

    /// <summary>
    /// Lookup by the exact serialized name (for example "int" or "class Ns::Foo"), initializing the
    /// tables first; returns null when the name is unknown.
    /// </summary>
    public static Type GetTypeFromName(string a_sName)
    {
        if (!sm_bTypesInitialized)
        {
            InitializeTypes();
        }

        if (sm_NameType.ContainsKey(a_sName))
        {
            return sm_NameType[a_sName];
        }

        return null;
    }

    /// <summary>
    /// Set to true at the start of initialization rather than the end. Nested GetSerializedName
    /// calls made during the scan therefore don't restart it, and a lookup during an unfinished
    /// async pass sees only the types registered so far.
    /// </summary>
    private static bool sm_bTypesInitialized = false;
    /// <summary>
    /// The three tables are written together by RegisterType; a later registration of the same
    /// name, type or hash overwrites the earlier entry.
    /// </summary>
    private static Dictionary<string, Type> sm_NameType = new Dictionary<string, Type>();
    private static Dictionary<Type, string> sm_TypeName = new Dictionary<Type, string>();
    private static Dictionary<UInt32, Type> sm_IDType = new Dictionary<UInt32, Type>();
    /// <summary>
    /// PropertyList cache filled by the PropertyList constructor itself; SaveLinkXml also reads it
    /// to decide which types to list.
    /// </summary>
    private static Dictionary<Type, PropertyList> sm_PropertyLists = new Dictionary<Type, PropertyList>();

    /// <summary>
    /// Controls how often InitializeTypesAsync pauses. MaxTime is stored for subclasses; the base
    /// class never asks the caller to yield.
    /// </summary>
    public class YieldTime
    {
        public float MaxTime;

        public YieldTime(float a_maxTime)
        {
            MaxTime = a_maxTime;
        }

        /// <summary>
        /// Returning true makes the enumerator yield once before continuing; the base always
        /// returns false, so a plain YieldTime runs the whole scan in one MoveNext.
        /// </summary>
        public virtual bool CheckYieldTime()
        {
            return false;
        }

        /// <summary>
        /// Lets callers pass a bare float such as 0f where a YieldTime is expected, as
        /// InitializeTypes does.
        /// </summary>
        public static implicit operator YieldTime(float a_maxTime)
        {
            return new YieldTime(a_maxTime);
        }
    }

    /// <summary>
    /// Registering two names for one type leaves the type mapped to the last name. "std::string"
    /// and then "struct MonoString*" both map to StringType, so GetSerializedName for it returns
    /// "struct MonoString*".
    /// </summary>
    public static void RegisterType(string a_sName, Type a_pType)
    {
        sm_IDType[HashAlgorithms.DJBHash(a_sName)] = a_pType;
        sm_NameType[ a_sName ]                     = a_pType;
        sm_TypeName[ a_pType ]                     = a_sName;
    }

    /// <summary>
    /// Registered names win. Otherwise a class is named "class " plus its namespace or declaring
    /// type, joined with "::", and a struct or other type gets its bare Name (Vector3 gives
    /// "Vector3"). For generic class Foo`1 in namespace Game with argument class Game::Bar, "class
    /// Game::Foo`1" loses "`1" and gets "&lt;class Game::Bar&gt;", giving "class Game::Foo&lt;class
    /// Game::Bar&gt;".
    /// </summary>
    public static string GetSerializedName(Type a_Type, bool a_bNested = false)
    {
        if (!sm_bTypesInitialized)
        {
            InitializeTypes();
        }

        string returnName;
        if (sm_TypeName.TryGetValue(a_Type, out returnName))
        {
            return returnName;
        }

        // Only reference types get namespaces, the "class " prefix and generic expansion; value
        // types and interfaces fall through to the bare Name at the end.
        if (a_Type.IsClass)
        {
            string result = string.Empty;

            // Declaring types are named with a_bNested true to leave off "class ". If the outer
            // type is already registered, its registered name with the prefix is returned; the
            // StartsWith check below keeps the prefix from being added twice, so both paths give
            // "class Game::Outer::Inner".
            if (a_Type.IsNested)
            {
                result += GetSerializedName(a_Type.DeclaringType, true) + "::";
            }
            else if (!string.IsNullOrEmpty(a_Type.Namespace))
            {
                result += a_Type.Namespace + "::";
            }

            result += a_Type.Name;
            if (!a_bNested && !result.StartsWith("class "))
            {
                result = "class " + result;
            }

            if (a_Type.IsGenericType)
            {
                int pos = result.IndexOf('`');
                if (pos >= 0)
                {
                    // The arity suffix runs from the backtick to the next ':' or, when none
                    // follows, to the end of the string; the Remove below deletes that span
                    // inclusive of its end position.
                    int endPos = result.IndexOf(':', pos);
                    if (endPos < 0)
                    {
                        endPos = result.Length - 1;
                    }

                    result = result.Remove(pos, endPos - pos + 1);

                    Type[] genericArguments = a_Type.GetGenericArguments();
                    string genericArgumentString = "<";
                    bool bFirst = true;
                    foreach (Type genericType in genericArguments)
                    {
                        if (!bFirst)
                        {
                            genericArgumentString += ",";
                        }
                        else
                        {
                            bFirst = false;
                        }

                        // For a closed generic each argument is named recursively (so registered
                        // names such as "int" are used); for an open definition the parameter name
                        // like "T" is used as is.
                        if (!a_Type.IsGenericTypeDefinition)
                        {
                            genericArgumentString += GetSerializedName(genericType);
                        }
                        else
                        {
                            genericArgumentString += genericType.Name;
                        }
                    }

                    genericArgumentString += ">";

                    result = result.Insert(pos, genericArgumentString);
                }
            }

            return result;
        }

        // Non-class types that aren't registered, such as unregistered structs or interfaces, are
        // named by their simple Name, with no namespace.
        return a_Type.Name;
    }

    /// <summary>
    /// Runs the async initializer to completion on the calling thread; with a 0f YieldTime, the
    /// base CheckYieldTime never pauses.
    /// </summary>
    public static void InitializeTypes()
    {
        IEnumerator e = InitializeTypesAsync(0f);

        while (e.MoveNext())
        {
        }
    }

    /// <summary>
    /// Registers the built-in names first, then every eligible type from the assemblies whose full
    /// names start with one of the listed prefixes. It does the work only once per process, even if
    /// started again.
    /// </summary>
    public static IEnumerator InitializeTypesAsync(YieldTime a_yieldTime)
    {
        if (!sm_bTypesInitialized)
        {
            sm_bTypesInitialized = true;

            // Register any special types that need to be serialized.
            RegisterType("unsigned char", BasicReflectionTypes.ByteType);
            RegisterType("unsigned short", BasicReflectionTypes.UShortType);
            RegisterType("short", BasicReflectionTypes.ShortType);
            RegisterType("unsigned int", BasicReflectionTypes.UIntType);
            RegisterType("int", BasicReflectionTypes.IntType);
            RegisterType("unsigned __int64", BasicReflectionTypes.ULongType);
            RegisterType("__int64", BasicReflectionTypes.LongType);
            RegisterType("float", BasicReflectionTypes.FloatType);
            RegisterType("double", BasicReflectionTypes.DoubleType);
            RegisterType("std::string", BasicReflectionTypes.StringType);
            // Registered after "std::string", so StringType's serialized name becomes "struct
            // MonoString*", while both names resolve to StringType.
            RegisterType("struct MonoString*", BasicReflectionTypes.StringType);

            // Register all main assembly types.
            Assembly[] assemblies = AppDomain.CurrentDomain.GetCachedAssemblies();
            foreach (Assembly _assembly in assemblies)
            {
                // The yield check runs before each assembly and each type, so a subclass of
                // YieldTime can spread the scan over several frames.
                if ( a_yieldTime.CheckYieldTime() )
                {
                    yield return null;
                }

                // Assemblies whose full name starts with none of these three prefixes are skipped
                // entirely, so their types are registered only later, when a PropertyList is built
                // for them.
                if (!_assembly.FullName.StartsWith("KI") &&
                    !_assembly.FullName.StartsWith("Assembly-") &&
                    !_assembly.FullName.StartsWith("UnitTest"))
                {
                    continue;
                }

                int nTypes = 0;

                Type[] types = _assembly.GetCachedTypes();
                foreach (Type pType in types)
                {
                    if ( a_yieldTime.CheckYieldTime() )
                    {
                        yield return null;
                    }

                    // Interfaces are neither classes nor value types and are dropped here; enums
                    // are dropped next, so neither gets a registered name.
                    if (!pType.IsClass && !pType.IsValueType)
                    {
                        continue;
                    }

                    if (pType.IsEnum)
                    {
                        continue;
                    }

                    if (pType.FullName.StartsWith("<"))
                    {
                        // Type with an invalid character in name. Possibly anonymous delegate.
                        continue;
                    }

                    // GetSerializedName may recurse into declaring and argument types during the
                    // scan; the flag set earlier stops it from re-entering initialization.
                    RegisterType(
                        GetSerializedName(pType),
                        pType);

                    nTypes++;
                }

                Platform.Logging.Logger.LogStatus("Serializer", string.Format("Registered {0} types from assembly {1}.", nTypes, _assembly.FullName));
            }
        }
    }

    /// <summary>
    /// One serializable field: its DJB-hashed name as ID, its reflection handle, and the flags
    /// taken from its attributes or its declaring type.
    /// </summary>
    public class Property
    {
        public UInt32 m_nID;
        public FieldInfo m_pField;
        public PropertyFlags m_eFlags;

        public Property(UInt32 a_nID,FieldInfo a_pField,PropertyFlags a_eFlags)
        {
            m_nID = a_nID;
            m_pField = a_pField;
            m_eFlags = a_eFlags;
        }
    }

    /// <summary>
    /// Per-type cache of serializable fields, indexed by name hash and by name and also kept as an
    /// array sorted by name. Instances are built only through GetOrCreate.
    /// </summary>
    protected class PropertyList
    {
        public Type m_pType;
        public string m_sName;
        public UInt32 m_nNameID;

        public Dictionary<UInt32, Property> m_IDToProperty = new Dictionary<UInt32, Property>();
        public Dictionary<string, Property> m_NameToProperty = new Dictionary<string, Property>();

        public Property[] m_Properties;

        /// <summary>
        /// Walks from the type up through its base types, stopping before object, and keeps fields
        /// whose flags aren't PF_NONE. It registers the type's serialized name and stores itself in
        /// sm_PropertyLists before returning.
        /// </summary>
        private PropertyList(Type a_pType)
        {
            m_pType = a_pType;
            m_sName = GetSerializedName(a_pType);
            m_nNameID = HashAlgorithms.DJBHash(m_sName);

            List<Property> Properties = new List<Property>();

            Type type = m_pType;
            while (type != null)
            {
                // Without DeclaredOnly, fields visible from the derived type are returned again
                // while walking its bases, and a derived field can share a base field's name; the
                // name check below keeps only the first one met, which is the most derived.
                var fields = type.GetFields(
                    (BindingFlags.Instance |
                        BindingFlags.Public |
                        BindingFlags.NonPublic));

                foreach (var field in fields)
                {
                    PropertyFlags flags = GetPropertyFlags(field);
                    if (flags == PropertyFlags.PF_NONE)
                    {
                        continue;
                    }

                    bool bSkip = false;
                    foreach (Property existingProperty in Properties)
                    {
                        if (existingProperty.m_pField.Name == field.Name)
                        {
                            bSkip = true;
                        }
                    }

                    if (bSkip)
                    {
                        // This property has already been defined on a derived type.
                        continue;
                    }

                    // Two field names with the same DJB hash leave only the later one in
                    // m_IDToProperty, while both remain in m_Properties and m_NameToProperty.
                    UInt32 nID = HashAlgorithms.DJBHash(field.Name);

                    Property pProperty = new Property(nID, field, flags);
                    Properties.Add(pProperty);

                    m_NameToProperty[field.Name] = pProperty;
                    m_IDToProperty[nID]          = pProperty;
                }

                type = type.BaseType;
                // The walk ends before object and also when BaseType becomes null, which happens
                // for interfaces and for object itself.
                if (type == typeof(object))
                {
                    break;
                }
            }

            // Registers types from assemblies that the startup scan skipped, so their name and ID
            // resolve afterwards.
            RegisterType(m_sName, m_pType);

            // Ordinal name order makes m_Properties independent of declaration order and
            // inheritance depth: for fields "b", "A" and "a", the order is "A", "a", "b".
            Properties.Sort(
                delegate (Property x, Property y)
                {
                    return string.Compare(x.m_pField.Name, y.m_pField.Name, StringComparison.Ordinal);
                });

            m_Properties = Properties.ToArray();

            sm_PropertyLists[m_pType] = this;
        }

        /// <summary>
        /// Returns the cached list when present; otherwise makes sure the name tables exist before
        /// the constructor builds the list and caches it.
        /// </summary>
        public static PropertyList GetOrCreate(Type a_pType)
        {
            PropertyList list;
            if (sm_PropertyLists.TryGetValue(a_pType, out list))
            {
                return list;
            }

            if (!sm_bTypesInitialized)
            {
                InitializeTypes();
            }

            return new PropertyList(a_pType);
        }
    }

    /// <summary>
    /// Returns null rather than throwing when the hashed field name isn't in the list;
    /// GetPropertyByName does the same for names.
    /// </summary>
    protected static Property GetPropertyByID(PropertyList a_pList, UInt32 a_nID)
    {
        Property property;
        if (a_pList.m_IDToProperty.TryGetValue(a_nID, out property))
        {
            return property;
        }

        return null;
    }

    protected static Property GetPropertyByName(PropertyList a_pList, string a_sName)
    {
        Property property;
        if (a_pList.m_NameToProperty.TryGetValue(a_sName, out property))
        {
            return property;
        }

        return null;
    }

    /// <summary>
    /// True for every value type, which already covers primitives, enums and structs such as
    /// Vector3, and also for strings and IConvertible reference types.
    /// </summary>
    public static bool CanCastToString(Type a_pType)
    {
        return
            a_pType.IsPrimitive ||
            a_pType.IsEnum ||
            a_pType.IsValueType ||
            a_pType == BasicReflectionTypes.StringType ||
            typeof(IConvertible).IsAssignableFrom(a_pType);
    }

    /// <summary>
    /// Asks AssetFactory by object, then by object name; 0 means no ID. A null object returns 0
    /// silently, while a non-null object that isn't found logs a warning.
    /// </summary>
    public static int GetUnityObjectID(UnityEngine.Object a_object)
    {
        if (a_object == null)
        {
            return 0;
        }

        int TID = AssetFactory.Instance().GetTIDFromObject(a_object);
        if (TID == 0)
        {
            TID = AssetFactory.Instance().FindIDByObjectName(a_object.name);
        }
        if (TID == 0)
        {
            Platform.Logging.Logger.LogWarning("Serializer", "Failed to find ID for object: " + a_object.name);
        }

        return TID;
    }

    /// <summary>
    /// MonoBehaviours can only exist on a GameObject, so a_pOwner must be one or this throws.
    /// ScriptableObjects use Unity's factory, and all other types need a public parameterless
    /// constructor for Activator.
    /// </summary>
    public static object MakeObject(Type a_pType, object a_pOwner = null)
    {
        object pObject = null;

        if (a_pType.IsSubclassOf(typeof(MonoBehaviour)))
        {
            GameObject pGameObject = a_pOwner as GameObject;
            if (pGameObject == null)
            {
                throw new Exception("No GameObject to add new MonoBehaviour!");
            }

            // An existing component of that type on the owner or one of its children is reused, so
            // repeated loads don't stack duplicate components.
            pObject = pGameObject.GetComponentInChildren(a_pType);
            if (pObject == null)
            {
                pObject = pGameObject.AddComponent(a_pType);
            }
        }
        else if (a_pType.IsSubclassOf(typeof(ScriptableObject)))
        {
            pObject = ScriptableObject.CreateInstance(a_pType);
        }
        else
        {
            pObject = Activator.CreateInstance(a_pType);
        }

        return pObject;
    }

    /// <summary>
    /// Only List&lt;T&gt; and arrays report their element type; every other type, including other
    /// generic collections, yields object.
    /// </summary>
    public static Type GetContainedType(Type a_pType)
    {
        if (a_pType.IsGenericType)
        {
            if (a_pType.GetGenericTypeDefinition() == typeof(List<>))
            {
                return a_pType.GetGenericArguments()[0];
            }
        }
        else if (a_pType.IsArray)
        {
            return a_pType.GetElementType();
        }

        return typeof(object);
    }

    /// <summary>
    /// Parses a property string into a value of a_Type. A null type or an empty string gives null,
    /// even for value types. Generic types and enums give null on failure, bool falls back to
    /// false, and the Unity struct formats throw when they have the wrong number of parts.
    /// </summary>
    static public object CastPropertyToType(Type a_Type, string a_Value)
    {
        if (a_Type == null || string.IsNullOrEmpty(a_Value))
        {
            return null;
        }

        // All current UInt64s are GIDs and that's the only way they're output.
        if (a_Type == BasicReflectionTypes.ULongType && a_Value.Length >= 4 && a_Value.Substring(0, 4) == "GID:")
        {
            // Example: "GID:42" for a UInt64 becomes "42", which the general ChangeType conversion
            // at the end then parses.
            a_Value = a_Value.Substring(4);
        }

        if (a_Type.IsGenericType)
        {
            // Some generic types can be constructed using just a string.
            // (Ex: Filepath)
            try
            {
                return Activator.CreateInstance(a_Type, a_Value);
            }
            catch {}

            Platform.Logging.Logger.LogError("Serializer", "Failed to parse generic type (" + a_Type.Name + ") from value (" + a_Value + ").");
            return null;
        }
        else if (a_Type.IsEnum)
        {
            try
            {
                // Enum.Parse also accepts comma-separated flag names and numeric strings, but it
                // is case-sensitive; an unknown name gives null instead of an exception.
                return Enum.Parse(a_Type, a_Value);
            }
            catch (ArgumentException)
            {
            }

            return null;
        }
        else if (a_Type == typeof(Color))
        {
            // Splitting on the "RGBA(" prefix, commas, spaces and ")" turns "RGBA(1.000, 0.500,
            // 0.000, 1.000)" into exactly four numbers for r, g, b and a.
            string[] tokens = a_Value.Split(new [] { "RGBA(", ",", " ", ")" }, StringSplitOptions.RemoveEmptyEntries);

            if (tokens.Length != 4) throw new Exception("Color string missing parts.");
            return new Color(
              float.Parse(tokens[0]),
              float.Parse(tokens[1]),
              float.Parse(tokens[2]),
              float.Parse(tokens[3]));
        }
        else if (a_Type == typeof(Rect))
        {
            // The labels are delimiters, so "(x:1.00, y:2.00, width:3.00, height:4.00)" yields
            // four numbers in x, y, width, height order.
            string[] tokens = a_Value.Split(new [] { "(x:", "y:", "width:", "height:", ",", " ", ")"  }, StringSplitOptions.RemoveEmptyEntries);

            if (tokens.Length != 4) throw new Exception("Rect string missing parts.");

            return new Rect(
              float.Parse(tokens[0]),
              float.Parse(tokens[1]),
              float.Parse(tokens[2]),
              float.Parse(tokens[3]));
        }
        else if (a_Type == typeof(Vector2))
        {
            string[] tokens = a_Value.Split(new [] { ' ', ',', '(', ')' }, StringSplitOptions.RemoveEmptyEntries);
            // Missing trailing components default to 0, so "3" gives (3, 0); Vector3, Vector4 and
            // Quaternion below follow the same rule, for example "1, 2" as a Vector3 is (1, 2, 0).
            if (tokens.Length >= 2)
            {
                return new Vector2(
                  float.Parse(tokens[0]),
                  float.Parse(tokens[1]));
            }
            else
            {
                return new Vector2(
                  float.Parse(tokens[0]), 0);
            }
        }
        else if (a_Type == typeof(Vector3))
        {
            string[] tokens = a_Value.Split(new [] { ' ', ',', '(', ')' }, StringSplitOptions.RemoveEmptyEntries);

            if (tokens.Length >= 3)
            {
                return new Vector3(
                  float.Parse(tokens[0]),
                  float.Parse(tokens[1]),
                  float.Parse(tokens[2]));
            }
            else if (tokens.Length == 2)
            {
                return new Vector3(
                  float.Parse(tokens[0]),
                  float.Parse(tokens[1]),
                  0);
            }
            else
            {
                return new Vector3(
                  float.Parse(tokens[0]),
                  0,
                  0);
            }
        }
        else if (a_Type == typeof(Vector4))
        {
            string[] tokens = a_Value.Split(new [] { ' ', ',', '(', ')' }, StringSplitOptions.RemoveEmptyEntries);

            if (tokens.Length >= 4)
            {
                return new Vector4(
                  float.Parse(tokens[0]),
                  float.Parse(tokens[1]),
                  float.Parse(tokens[2]),
                  float.Parse(tokens[3]));
            }
            else if (tokens.Length == 3)
            {
                return new Vector4(
                  float.Parse(tokens[0]),
                  float.Parse(tokens[1]),
                  float.Parse(tokens[2]),
                  0);
            }
            else if (tokens.Length == 2)
            {
                return new Vector4(
                  float.Parse(tokens[0]),
                  float.Parse(tokens[1]),
                  0,
                  0);
            }
            else
            {
                return new Vector4(
                  float.Parse(tokens[0]),
                  0,
                  0,
                  0);
            }
        }
        else if (a_Type == typeof(Quaternion))
        {
            string[] tokens = a_Value.Split(new [] { ' ', ',', '(', ')' }, StringSplitOptions.RemoveEmptyEntries);

            // As with vectors, absent components are 0, so a three-number string gives a
            // Quaternion with w equal to 0.
            if (tokens.Length >= 4)
            {
                return new Quaternion(
                  float.Parse(tokens[0]),
                  float.Parse(tokens[1]),
                  float.Parse(tokens[2]),
                  float.Parse(tokens[3]));
            }
            else if (tokens.Length == 3)
            {
                return new Quaternion(
                  float.Parse(tokens[0]),
                  float.Parse(tokens[1]),
                  float.Parse(tokens[2]),
                  0);
            }
            else if (tokens.Length == 2)
            {
                return new Quaternion(
                  float.Parse(tokens[0]),
                  float.Parse(tokens[1]),
                  0,
                  0);
            }
            else
            {
                return new Quaternion(
                  float.Parse(tokens[0]),
                  0,
                  0,
                  0);
            }
        }
        else if (a_Type == typeof(Bounds))
        {
            // Six numbers are read: a centre, then the extents, which are doubled into a size.
            // CastPropertyToString writes the centre and the extents.
            string[] tokens = a_Value.Split(new [] { ' ', ',', '(', ')' }, StringSplitOptions.RemoveEmptyEntries);

            if (tokens.Length != 6) throw new Exception("Bounds string missing parts.");

            // Example: "1, 2, 3, 0.5, 0.5, 0.5" gives centre (1, 2, 3) and extents 0.5 doubled to
            // size (1, 1, 1), so the extents survive a round trip.
            return new Bounds(
                new Vector3(
                    float.Parse(tokens[0]),
                    float.Parse(tokens[1]),
                    float.Parse(tokens[2])),
                2f * new Vector3(
                    float.Parse(tokens[3]),
                    float.Parse(tokens[4]),
                    float.Parse(tokens[5])));
        }
        else if (a_Type == typeof(Matrix4x4))
        {
            // The 16 values fill the matrix row by row, in the order they appear.
            string[] tokens = a_Value.Split(new [] { "\t", "\n", ",", " " }, StringSplitOptions.RemoveEmptyEntries);

            if (tokens.Length != 16) throw new Exception("Matrix4x4 string missing parts.");

            Matrix4x4 mat = new Matrix4x4();
            for(int i = 0; i < 16; i++)
            {
                // Token i goes to row i / 4, column i % 4; for example token 6 fills row 1, column
                // 2.
                mat[i / 4, i % 4] = float.Parse(tokens[i]);
            }

            return mat;
        }
        else if (a_Type == BasicReflectionTypes.BoolType)
        {
            bool b;
            // bool.TryParse accepts "true" and "false" in any case; failing that, any integer
            // counts, with 0 giving false and "5" giving true.
            if (bool.TryParse(a_Value, out b))
            {
                return b;
            }

            int i;
            if (int.TryParse(a_Value, out i))
            {
                return (i != 0);
            }

            Platform.Logging.Logger.LogError("Serializer", "Failed to parse boolean value (" + a_Value + ").");
            return false;
        }
        else if (a_Type == typeof(Uri))
        {
            return new Uri(Convert.ToString(a_Value));
        }

        try
        {
            // Only InvalidCastException moves on to the constructor attempt; other exceptions from
            // ChangeType, such as a FormatException for bad numeric text, reach the caller.
            return Convert.ChangeType(a_Value, a_Type);
        }
        catch (InvalidCastException)
        {
        }

        try
        {
            // Last attempt: a constructor taking one string. Any failure there ends in null.
            return Activator.CreateInstance(a_Type, a_Value);
        }
        catch
        {}

        return null;
    }

    /// <summary>
    /// Inverse of CastPropertyToType for the formats it reads: null becomes an empty string, Bounds
    /// becomes six numbers, and vectors lose their parentheses; everything else uses its own
    /// ToString.
    /// </summary>
    static public string CastPropertyToString(object a_pData)
    {
        if (a_pData == null)
        {
            return string.Empty;
        }

        if (a_pData.GetType() == typeof(Bounds))
        {
            Bounds b = (Bounds)a_pData;
            // Both halves go through the recursive call, so their Vector3 parentheses are trimmed
            // and the result is six comma-separated numbers, centre first, then extents.
            return CastPropertyToString(b.center) + ", " + CastPropertyToString(((Bounds)a_pData).extents);
        }

        string strValue = a_pData.ToString();
        if (a_pData.GetType() == typeof(Vector2) ||
            a_pData.GetType() == typeof(Vector3) ||
            a_pData.GetType() == typeof(Vector4))
        {
            // A Vector3 string such as "(1.0, 2.0, 3.0)" becomes "1.0, 2.0, 3.0"; Quaternion and
            // Color keep their usual ToString text.
            strValue = strValue.Trim('(', ')');
        }

        return strValue;
    }

    /// <summary>
    /// ORs together every PropertyFlagsAttribute on the type, including those inherited from base
    /// classes; it returns PF_NONE when there are none.
    /// </summary>
    static public PropertyFlags GetPropertyFlags(System.Type a_Type)
    {
        PropertyFlags flags = PropertyFlags.PF_NONE;

        object[] attributes = a_Type.GetCustomAttributes(typeof(PropertyFlagsAttribute), inherit: true);

        for (int nAttribute = 0; nAttribute < attributes.Length; nAttribute++)
        {
            flags |= ((PropertyFlagsAttribute)attributes[nAttribute]).m_nFlags;
        }

        return flags;
    }

    /// <summary>
    /// A field's own PropertyFlagsAttribute values replace the type's flags rather than adding to
    /// them. Only a field with no such attribute inherits its declaring type's flags, so a
    /// class-level attribute marks all of its unmarked fields.
    /// </summary>
    static public PropertyFlags GetPropertyFlags(System.Reflection.MemberInfo a_Info)
    {
        object[] attributes = a_Info.GetCustomAttributes(typeof(PropertyFlagsAttribute), inherit: true);
        if (attributes.Length == 0)
        {
            // Default to parent type's property flags.
            return GetPropertyFlags(a_Info.DeclaringType);
        }

        PropertyFlags flags = PropertyFlags.PF_NONE;

        for (int nAttribute = 0; nAttribute < attributes.Length; nAttribute++)
        {
            flags |= ((PropertyFlagsAttribute)attributes[nAttribute]).m_nFlags;
        }

        return flags;
    }

    /// <summary>
    /// Copies each field of a_pSrc whose flags contain every bit of a_nFlags onto a_pDst with
    /// reflection. a_pDst must be of a type that declares those fields, or SetValue throws.
    /// </summary>
    static public void CopyInto(PropertyFlags a_nFlags, object a_pSrc, object a_pDst)
    {
        List<FieldInfo> fields = new List<FieldInfo>();
        // DeclaredOnly on each level of the chain lists every field once by its declaring class,
        // including private base-class fields.
        for (Type pType = a_pSrc.GetType(); pType != null; pType = pType.BaseType)
        {
            fields.AddRange(pType.GetFields(
                (BindingFlags.Instance |
                BindingFlags.Public |
                BindingFlags.NonPublic |
                BindingFlags.DeclaredOnly)));
        }

        // Copy elements with a matching flag to the target object.
        foreach (FieldInfo pField in fields)
        {
            PropertyFlags nFlags = GetPropertyFlags(pField);
            if ((nFlags & a_nFlags) == a_nFlags)
            {
                pField.SetValue(a_pDst, pField.GetValue(a_pSrc));
            }
        }
    }

    /// <summary>
    /// Calls a parameterless instance method by name, public or not, and does nothing if the method
    /// doesn't exist. A null object throws, and overloads sharing the name make GetMethod throw.
    /// </summary>
    static public void InvokeObjectFunction(object a_pObject, string a_sFunction)
    {
        if (a_pObject == null)
        {
            throw new Exception("NULL object");
        }

        MethodInfo method = a_pObject.GetType().GetMethod(a_sFunction, (BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic));
        if (method != null)
        {
            method.Invoke(a_pObject, null);
        }
    }

    /// <summary>
    /// Writes a Unity linker file that marks each type in the PropertyList cache as fully
    /// preserved. Types whose PropertyList hasn't been built in this run aren't listed, despite the
    /// InitializeTypes call.
    /// </summary>
    static public void SaveLinkXml()
    {
        InitializeTypes();

        XmlDocument pDoc = new XmlDocument();

        XmlNode pLinker = pDoc.CreateNode("element", "linker", string.Empty);

        Assembly assembly = Assembly.GetExecutingAssembly();
        {
            XmlNode pAssembly = pDoc.CreateNode("element", "assembly", string.Empty);

            XmlAttribute pName = pDoc.CreateAttribute("fullname");
            pName.Value = assembly.FullName;
            // Keeps only the simple assembly name before the first comma of FullName.
            pName.Value = pName.Value.Substring(0, pName.Value.IndexOf(','));
            pAssembly.Attributes.Append(pName);

            foreach (KeyValuePair<Type, PropertyList> pPropertyListPair in sm_PropertyLists)
            {
                XmlNode pType = pDoc.CreateNode("element", "type", string.Empty);

                pName = pDoc.CreateAttribute("fullname");
                pName.Value = pPropertyListPair.Key.FullName;
                pType.Attributes.Append(pName);

                XmlAttribute pSave = pDoc.CreateAttribute("preserve");
                pSave.Value = "all";
                pType.Attributes.Append(pSave);

                pAssembly.AppendChild(pType);
            }

            pLinker.AppendChild(pAssembly);
        }

        pDoc.AppendChild(pLinker);
        // The path is relative to the process's current directory, so this is expected to run from
        // the Unity project root.
        pDoc.Save("Assets/link.xml");
    }


    /// <summary>
    /// These wrappers put all file access in one place; they pass through File's exceptions
    /// unchanged.
    /// </summary>
    public static byte[] ReadAllBytes(string a_File)
    {
        return File.ReadAllBytes(a_File);
    }

    public static void WriteAllBytes(string a_File, byte[] a_Data)
    {
        File.WriteAllBytes(a_File, a_Data);
    }

    public static string ReadAllText(string a_File)
    {
        return File.ReadAllText(a_File);
    }

    public static void WriteAllText(string a_File, string a_Data)
    {
        File.WriteAllText(a_File, a_Data);
    }

    /// <summary>
    /// Reads "&lt;stable files dir&gt;/&lt;name&gt;.&lt;format&gt;" (for example "save.XML") and
    /// forwards it to the byte overload with no GameObject. A missing file gives a warning,
    /// exceptions are logged, and both cases return null.
    /// </summary>
    static public object Load(string a_sFilename, string a_sDataFormat = "XML", bool a_bCompress = false, bool a_bEncrypt = false)
    {
        try
        {
            // The format string is used unchanged as the extension, so "xml" and "XML" name
            // different files on case-sensitive file systems even though both parse as XML.
            string filepath = OS.GetStableFilesDirectory() + "/" + a_sFilename + "." + a_sDataFormat;

            if (!File.Exists(filepath))
            {
                Platform.Logging.Logger.LogWarning("Serializer", string.Format("Load() - File doesn't exist: \"{0}\"", filepath));
                return null;
            }

            byte[] data = ReadAllBytes(filepath);
            if (data != null)
            {
                return Load(data, a_sDataFormat, a_bCompress, a_bEncrypt);
            }
        }
        catch (Exception e)
        {
            Platform.Logging.Logger.LogError("Serializer", "Load() - Exception: " + e.ToString());
        }

        return null;
    }

    /// <summary>
    /// Undoes Save in reverse order: decrypt, then decompress, then parse with the serializer
    /// chosen by format. Every failure is logged and gives null, so null doesn't say which step
    /// failed.
    /// </summary>
    static public object Load(byte[] a_Data, string a_sDataFormat, bool a_bCompress = false, bool a_bEncrypt = false, GameObject a_pGameObject = null)
    {
        if (a_Data == null)
        {
            return null;
        }

        if (a_bEncrypt)
        {
            // Encryption needs a persist path; it is set to the stable files directory only when
            // it is still empty, so a path set earlier elsewhere is kept.
            if (string.IsNullOrEmpty(Platform.Security.Encryption.PersistDataPath))
            {
                Platform.Security.Encryption.PersistDataPath = OS.GetStableFilesDirectory();
            }

            a_Data = Platform.Security.Encryption.Decode(a_Data);
            if (a_Data == null)
            {
                Platform.Logging.Logger.LogError("Serializer", "Failed to decode data.");
                return null;
            }
        }

        // Compressed data is a 4-byte uncompressed length followed by the zlib stream. For
        // example, 120 bytes of input means 116 bytes of zlib data and a buffer the size of the
        // prefix.
        if (a_bCompress)
        {
            if (a_Data.Length < sizeof(int))
            {
                Platform.Logging.Logger.LogError("Serializer", "Input data is too small to be compressed data.");
                return null;
            }

            try
            {
                int CompressedSize = a_Data.Length - sizeof(int);
                // BitConverter reads the prefix in this machine's byte order, matching how Save
                // wrote it.
                int UncompressedSize = System.BitConverter.ToInt32(a_Data, 0);
                MemoryStream pStream = new MemoryStream();
                pStream.Write(a_Data, sizeof(int), CompressedSize);
                pStream.Seek(0, SeekOrigin.Begin);
                Ionic.Zlib.ZlibStream pZlibStream = new Ionic.Zlib.ZlibStream(pStream, Ionic.Zlib.CompressionMode.Decompress, true);
                a_Data = new byte[UncompressedSize];
                int nSize = pZlibStream.Read(a_Data, 0, UncompressedSize);
                pZlibStream.Close();
                pStream.Close();

                // A single Read that returns fewer bytes than the prefix promised is treated as
                // corrupt data.
                if (nSize != UncompressedSize)
                {
                    Platform.Logging.Logger.LogError("Serializer", string.Format("Failed to decompress data, expected {0} bytes, decoded {1} bytes.", UncompressedSize, nSize));
                    return null;
                }
            }
            catch (Exception e)
            {
                Platform.Logging.Logger.LogError("Serializer", "Caught exception while decompressing data: " + e.ToString());
                return null;
            }
        }

        Serializer pSerializer = null;
        {
            // Upper-casing lets "xml" or "sar" select a serializer; any other name is rejected
            // below.
            a_sDataFormat = a_sDataFormat.ToUpper();

            if (a_sDataFormat == "XML")
            {
                pSerializer = new SerializerXML();
            }
            else if (a_sDataFormat == "SAR")
            {
                pSerializer = new SerializerArray();
            }
        }
        if (pSerializer == null)
        {
            Platform.Logging.Logger.LogError("Serializer", "Unsupported data format (" + a_sDataFormat + ")");
            return null;
        }

        // SetData has to come before Load, since the instance Load works on the stored bytes and
        // the optional GameObject.
        pSerializer.SetData(a_Data);
        pSerializer.SetGameObject(a_pGameObject);

        try
        {
            return pSerializer.Load();
        }
        catch (Exception e)
        {
            Platform.Logging.Logger.LogError("Serializer", "Exception occurred during Load: " + e.ToString());
        }

        return null;
    }

    /// <summary>
    /// Serializes with the byte overload and writes "&lt;stable files
    /// dir&gt;/&lt;name&gt;.&lt;format&gt;". Returns false if serializing gave null or writing
    /// threw.
    /// </summary>
    static public bool Save(string a_sFilename, object a_pObject, string a_sDataFormat, bool a_bCompress = false, bool a_bEncrypt = false, UInt32 a_maxBinarySize = MAX_BINARY_SIZE)
    {
        string filepath = OS.GetStableFilesDirectory() + "/" + a_sFilename + "." + a_sDataFormat;
        byte[] data = Save(a_pObject, a_sDataFormat, a_bCompress, a_bEncrypt, a_maxBinarySize);
        if (data == null)
        {
            return false;
        }

        try
        {
            WriteAllBytes(filepath, data);
            return true;
        }
        catch (Exception e)
        {
            Platform.Logging.Logger.LogError("Serializer", "Save() - Exception:" + e.ToString());
        }

        return false;
    }

    /// <summary>
    /// Serializes with the subclass chosen by format, then compresses, then encrypts, the reverse
    /// of the byte Load. Exceptions from the subclass are logged and give null.
    /// </summary>
    static public byte[] Save(object a_pObject, string a_sDataFormat, bool a_bCompress = false, bool a_bEncrypt = false, UInt32 a_maxBinarySize = MAX_BINARY_SIZE)
    {
        Serializer pSerializer = null;
        {
            a_sDataFormat = a_sDataFormat.ToUpper();

            if (a_sDataFormat == "XML")
            {
                pSerializer = new SerializerXML();
            }
            else if (a_sDataFormat == "SAR")
            {
                pSerializer = new SerializerArray();
            }
        }
        if (pSerializer == null)
        {
            Platform.Logging.Logger.LogError("Serializer", "Unsupported data format (" + a_sDataFormat + ")");
            return null;
        }

        byte[] data = null;
        try
        {
            pSerializer.Save(a_pObject);
            data = pSerializer.GetData();
        }
        catch (Exception e)
        {
            Platform.Logging.Logger.LogError("Serializer", "Exception occurred during save: " + e.ToString());
            return null;
        }

        if (a_bCompress)
        {
            int OriginalSize = data.Length;

            MemoryStream pStream = new MemoryStream();
            // The last argument keeps pStream open when the zlib stream closes, so the compressed
            // bytes can still be read back.
            Ionic.Zlib.ZlibStream pZlibStream = new Ionic.Zlib.ZlibStream(pStream, Ionic.Zlib.CompressionMode.Compress, true);
            pZlibStream.Write(data, 0, OriginalSize);
            // Closing flushes the final zlib block; only then does pStream.Length cover the whole
            // compressed output.
            pZlibStream.Close();

            int CompressedSize = (int)pStream.Length;

            pStream.Seek(0, SeekOrigin.Begin);
            // Layout read by Load: the original length as 4 bytes from BitConverter, then the
            // compressed bytes.
            data = new byte[CompressedSize + sizeof(int)];
            Array.Copy(BitConverter.GetBytes(OriginalSize), 0, data, 0, sizeof(int));
            pStream.Read(data, sizeof(int), CompressedSize);
            pStream.Close();

        }

        // Encryption runs last, on the compressed bytes when compression is on, which is why Load
        // decrypts before it decompresses.
        if (a_bEncrypt)
        {
            if (string.IsNullOrEmpty(Platform.Security.Encryption.PersistDataPath))
            {
                Platform.Security.Encryption.PersistDataPath = OS.GetStableFilesDirectory();
            }

            data = Platform.Security.Encryption.Encode(data);
            if (data == null)
            {
                Platform.Logging.Logger.LogError("Serializer", "Failed to encode data.");
                return null;
            }
        }

        return data;
    }
}
