/*
 * Holds an object of type T alongside its serialized text, which the SerializeField fields store.
 * SetObject keeps the object and serializes it with SerializerBridge as XML or JSON, depending on
 * m_format. GetObject deserializes only when no object is held. Implicit conversions let T and the
 * bridge stand in for each other.
 */
using System;
using System.Xml;
using System.Xml.Serialization;
using UnityEngine;
using Newtonsoft.Json;

[Serializable]
public class SerializedObjectBridge<T> : ISerializedObject where T : class 
{
	[NonSerialized]
	[PropertyFlagsAttribute(PropertyFlags.PF_SAVE)]
	[JsonProperty]
	private T m_pObject;
	[NonSerialized]
	private GameObject m_pObjectOwner;
	[HideInInspector]
	[SerializeField]
	protected string m_sObjectData;
	[HideInInspector]
	[SerializeField]
	protected string m_sJsonData;
	/// <summary>
	/// Not serialized; the initializer and both constructors set it to JSON.
	/// </summary>
	[HideInInspector]
	[NonSerialized]
	SerializerBridgeFormat m_format = SerializerBridgeFormat.JSON;
	public SerializedObjectBridge()
	{
		m_format = SerializerBridgeFormat.JSON;
	}
	public SerializedObjectBridge(T a_pObject)
	{
		m_format = SerializerBridgeFormat.JSON;
		SetObject(a_pObject);
	}
	public Type GetObjectType()
	{
		return typeof(T);
	}
	public GameObject GetObjectOwner()
	{
		return m_pObjectOwner;
	}
	public void SetObjectOwner(GameObject a_pObject)
	{
		m_pObjectOwner = a_pObject;
	}
	public void SetObject(object a_pObject)
	{
		if (a_pObject is T || a_pObject == null)
		{
			m_pObject = a_pObject as T;
			SaveObject();
		}
		else
		{
			throw new Exception("SetObject() called with the incorrect type of object.");
		}
	}
	public object GetObject()
	{
		LoadObject();
		return m_pObject;
	}
	public void SaveObject()
	{
		// Nothing is written while SerializerBridge.IsPlaying() is true, so the strings keep their
		// earlier contents. Both strings are cleared first, so a null object saves as empty.
		if(!SerializerBridge.IsPlaying())
		{
			m_sObjectData = string.Empty;
			m_sJsonData = string.Empty;
			if(m_pObject != null)
			{
				switch(m_format)
				{
					case SerializerBridgeFormat.SERIALIZER_XML:
						m_sObjectData = SerializerBridge.ToXML(m_pObject, m_pObjectOwner);
						break;
					case SerializerBridgeFormat.JSON:
						m_sJsonData = SerializerBridge.ToJson(m_pObject, Newtonsoft.Json.Formatting.None);
						break;
				}
			}
		}
	}
	public void LoadObject()
	{
		// Loads only when no object is held. If both strings are set, the JSON result replaces the
		// XML one.
		if (m_pObject == null)
		{
			if (!string.IsNullOrEmpty(m_sObjectData))
			{
				m_pObject = SerializerBridge.FromXML(m_sObjectData, m_pObjectOwner) as T;
			}
			if (!string.IsNullOrEmpty(m_sJsonData))
			{
				m_pObject = SerializerBridge.FromJson(m_sJsonData) as T;
			}
		}
	}
	public override string ToString()
	{
		return m_pObject == null ? string.Empty : m_pObject.ToString();
	}
	public static implicit operator T(SerializedObjectBridge<T> a_pObject)
	{
		// A null bridge converts to null; otherwise GetObject may deserialize first.
		return a_pObject == null ? null : a_pObject.GetObject() as T;
	}
	public static implicit operator SerializedObjectBridge<T>(T a_pObject)
	{
		return new SerializedObjectBridge<T>(a_pObject);
	}
}
