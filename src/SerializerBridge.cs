/*
 * Static entry point that converts objects to and from JSON, XML and string-array text, used by
 * SerializedListBridge for its embedded forms. JSON goes through Json.NET with shared settings
 * that embed type names and bind them through a binder able to search loaded assemblies by type
 * name alone. XML and array work are handed to SerializerXML and SerializerArray, with an optional
 * GameObject passed along to them. Load detects the format from the text itself.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

using Newtonsoft.Json;
using System.Runtime.Serialization;
using System.Reflection;

using Platform.Logging;

public static class SerializerBridge
{
    /// <summary>
    /// Binds a type by exact name and assembly first; on a miss it searches the assemblies from
    /// GetCachedAssemblies by type name only, skipping those whose name starts with System or
    /// Unity. Hits are cached under a lock, misses are not, so an unknown name is searched again
    /// each time and null is returned.
    /// </summary>
    private class TypeAbstractor : SerializationBinder
    {
        private object m_typeLock = new object();
        private Dictionary<string, System.Type> m_typeCache = new Dictionary<string, System.Type>();

        public override System.Type BindToType(string assemblyName, string typeName)
        {
            System.Type type = System.Type.GetType(typeName + ", " + assemblyName);

            if(type == null)
            {
                lock(m_typeLock)
                {
                    if (m_typeCache.ContainsKey(typeName) == true)
                    {
                        type = m_typeCache[typeName];
                    }
                    else
                    {
                        foreach(Assembly assembly in AppDomain.CurrentDomain.GetCachedAssemblies())
                        {
                            if(assembly.FullName.StartsWith("System") || assembly.FullName.StartsWith("Unity")) continue;

                            type = assembly.GetType(typeName);

                            if(type != null)
                            {
                                m_typeCache[typeName] = type;
                                break;
                            }
                        }
                    }
                }
            }

            return type;
        }
    }

    /// <summary>
    /// Because Obj is declared as object, TypeNameHandling.Auto writes a type name for the value,
    /// which lets FromJson restore its concrete type.
    /// </summary>
    [Serializable]
    private class TypeTaggedObject
    {
        public object Obj { get; set; }
    }

    /// <summary>
    /// The Simple assembly style omits version details from type names, so the binder receives
    /// names without versions.
    /// </summary>
    private static JsonSerializerSettings m_jsonSettings = new JsonSerializerSettings
    {
        TypeNameHandling = TypeNameHandling.Auto,
        Binder = new TypeAbstractor(),
        TypeNameAssemblyFormat = System.Runtime.Serialization.Formatters.FormatterAssemblyStyle.Simple,
        Converters = new[]{new Serializer.TemplateIDConverter()}
    };

    /// <summary>
    /// This function detects whether we are calling from an editor script or game play and reacts accordingly.
    /// We need this so we don't modify serialized custom scriptable objects in editor scripts since those scripts
    /// can't have any side effects (and they won't properly save by SerializerBridge as if they did).
    /// </summary>
    public static bool IsPlaying()
    {
        return Application.isPlaying;
    }

    public static object Load(byte[] a_data)
    {
        // Bytes are decoded as UTF-8 before format detection.
        return Load(System.Text.Encoding.UTF8.GetString(a_data));
    }

    public static object Load(string a_data)
    {
        if (string.IsNullOrEmpty(a_data))
        {
            return null;
        }

        // Only the first 128 characters are searched, e.g. the whole of a 40-character string but
        // only the head of a long one.
        if (a_data.IndexOf("<Objects>", 0, Math.Min(a_data.Length, 128)) >= 0)
        {
            return FromXML(a_data, null);
        }

        // Text with anything before the opening brace, such as leading whitespace, is not treated
        // as JSON and Load returns null.
        if (a_data[0] == '{')
        {
            return FromJson(a_data);
        }

        return null;
    }

    public static string ToJson(object a_obj, Newtonsoft.Json.Formatting a_format = Newtonsoft.Json.Formatting.None)
    {
        var typeTagObj = new TypeTaggedObject();
        typeTagObj.Obj = a_obj;
        return JsonConvert.SerializeObject(typeTagObj, a_format, m_jsonSettings);
    }

    /// <summary>
    /// Logs and returns null on any failure, including text that deserializes to nothing.
    /// </summary>
    public static object FromJson(string a_jsonText)
    {
        TypeTaggedObject typeTagObj;
        try
        {
            typeTagObj = JsonConvert.DeserializeObject<TypeTaggedObject>(a_jsonText, m_jsonSettings);
            return typeTagObj.Obj;
        }
        catch (Exception e)
        {
            Logger.LogError("SerializerBridge", "Failed to deserialize some json text: " + e.ToString());
            return null;
        }
    }

    /// <summary>
    /// The parent, when given, is handed to the serializer as its GameObject.
    /// </summary>
    public static string ToXML(object a_obj, GameObject a_parent = null)
    {
        SerializerXML serializer = new SerializerXML();
        if (a_parent != null)
        {
            serializer.SetGameObject(a_parent);
        }
        serializer.Save( a_obj );
        string xmlText = string.Empty;
        serializer.GetXML( ref xmlText );
        return xmlText;
    }

    public static object FromXML(string a_xmlText, object a_listOwner)
    {
        SerializerXML serializer = new SerializerXML();
        serializer.ParseXML( a_xmlText );
        // The owner is used only when it is a GameObject; it lets Transform fields be found by
        // name among its children.
        GameObject listOwner = a_listOwner as GameObject;
        if( listOwner != null )
        {
            serializer.SetGameObject(listOwner);
        }
        return serializer.Load();
    }

    public static string[] ToArray(object a_obj)
    {
        string[] result = null;
        SerializerArray.Save( a_obj, ref result );
        return result;
    }

    public static object FromArray(string[] a_arrayText, System.Type a_type, object a_listOwner)
    {
        // Any owner that is not a GameObject becomes null here.
        GameObject listOwner = a_listOwner as GameObject;

        return SerializerArray.Instantiate(listOwner, a_type, null, a_arrayText);
    }
} // class SerializerBridge
