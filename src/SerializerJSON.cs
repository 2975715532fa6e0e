/*
 * Converts objects to and from a Json.NET JObject whose Objects property holds the root object's
 * fields plus a _Type entry naming its runtime type. SaveObject passes each PF_SAVE field to
 * SaveProperty. SaveProperty nests classes as child objects, arrays and lists as JSON arrays,
 * Unity assets as prefixed ids and Transforms as names. Load reverses this through LoadObject and
 * LoadProperty, which pick a branch from the field's declared type. Each class object gets its
 * pre/post save or load hooks, and the tree in m_JSON is shared by the byte, string and file entry
 * points.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text;
using UnityEngine;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Platform.Security;

public class SerializerJSON : Serializer
{
	private JObject m_JSON;

	/// <summary>
	/// Yields empty bytes when nothing has been saved or parsed.
	/// </summary>
	public override byte[] GetData()
	{
		string js = string.Empty;
		GetJSON(ref js);
		return Encoding.UTF8.GetBytes(js);
	}

	public override void SetData(byte[] a_Data)
	{
		if (SecureFile.IsEncrypted(a_Data)) a_Data = SecureFile.Decode(a_Data);
		ParseJSON(a_Data);
	}

	public override object Load()
	{
		// Returns null instead of throwing when nothing is loaded or the tree lacks an Objects
		// property.
		if (m_JSON == null) return null;
		JToken objectNode = m_JSON["Objects"];
		if (objectNode == null) return null;
		return LoadObject(objectNode);
	}

	public override void Save(object a_Object)
	{
		if (a_Object == null) throw new Exception("null object");

		// Each call replaces the whole tree. The root object's fields are written straight into
		// the Objects node, not into a child of it.
		m_JSON = new JObject();
		JObject objects = new JObject();
		m_JSON.Add(new JProperty("Objects", objects));
		
		SaveObject(objects, a_Object);
	}

	public void LoadJSON(string a_sFileName)
	{
		var reader = new StreamReader(a_sFileName);
		var jsRead = new JsonTextReader(reader);
		m_JSON = JObject.Load(jsRead);
		jsRead.Close();
		reader.Close();
	}

	public void SaveJSON(string a_sFileName)
	{
		var writer = new StreamWriter(a_sFileName);
		var jsWrite = new JsonTextWriter(writer);
		m_JSON.WriteTo(jsWrite);
		jsWrite.Close();
		writer.Close();
	}

	public void ParseJSON(string a_sJSON) { m_JSON = JObject.Parse(a_sJSON); }
	public void ParseJSON(byte[] a_sJSON) { ParseJSON(Encoding.UTF8.GetString(a_sJSON)); }
	public void GetJSON(ref string a_sJSON) { if (m_JSON != null) a_sJSON = m_JSON.ToString(); else a_sJSON = string.Empty; }

	/// <summary>
	/// These helpers never assign m_pGameObject, which MonoBehaviour creation and Transform lookup
	/// depend on.
	/// </summary>
	public static object LoadJObject(JObject a_Object)
	{
		SerializerJSON serializer = new SerializerJSON();
		serializer.m_JSON = a_Object;
		return serializer.Load();
	}

	public static JObject SaveJObject(object a_Object)
	{
		SerializerJSON serializer = new SerializerJSON();
		serializer.Save(a_Object);
		return serializer.m_JSON;
	}

	//read JSON properties
	private object LoadObject(JToken a_pObject)
	{
		// A missing or unresolvable _Type, or a null result from MakeObject, returns null instead
		// of throwing.
		if (a_pObject == null) throw new Exception("Element node is null.");

		var className = a_pObject.Value<string>("_Type");
		if (string.IsNullOrEmpty(className)) return null;

		Type classType = Serializer.GetTypeFromName(className);
		if (classType == null) return null;

		object classObject = Serializer.MakeObject(classType, m_pGameObject);
		if (classObject == null) return null;

		InvokeObjectFunction(classObject, "OnPreLoad");
		PropertyList properties = PropertyList.GetOrCreate(classType);

		// Only properties present in the JSON are applied, so absent fields keep what MakeObject
		// and OnPreLoad left. Unknown names and fields not flagged PF_SAVE are ignored.
		foreach (JProperty child in a_pObject.Children<JProperty>())
		{
			string name = child.Name;
			if (string.IsNullOrEmpty(name) || name == "_Type") continue;

			var prop = GetPropertyByName(properties, name);
			if ((prop != null) && (prop.m_eFlags == PropertyFlags.PF_SAVE))
			{
				// The rethrown message carries the class name, the field name and the inner
				// exception text, but not the exception object itself.
				try { prop.m_pField.SetValue(classObject, LoadProperty(child.Value, prop.m_pField.FieldType)); }
				catch (Exception ex) { throw new Exception(string.Format("Error loading field {0}::{1}: {2}", className, name, ex.ToString())); }
			}
		}

		InvokeObjectFunction(classObject, "OnPostLoad");
		return classObject;
	}

	/// <summary>
	/// Branches are tested in a fixed order: arrays, IList types, Transform, other Unity objects,
	/// string-convertible values, then classes. A list or component type therefore never reaches
	/// the generic class branch.
	/// </summary>
	private object LoadProperty(JToken a_PropertyNode, Type a_pType)
	{
		object result = null;
		if (a_pType.IsArray) //if the current data is an array, create the array instance and add the children to it.
		{
			JArray arrayData = a_PropertyNode as JArray;
			if (arrayData == null) throw new Exception($"SerializerJSON -- Expected ArrayList type for type:{ a_pType.Name}");

			// Null elements are never saved, so an array reloads shorter than the original, with
			// no gaps.
			result = Array.CreateInstance(a_pType.GetElementType(), arrayData.Count);
			Array myAry = (Array)result;
			for (int I = 0; I < arrayData.Count; ++I) myAry.SetValue(LoadProperty(arrayData[I], a_pType.GetElementType()), I);

		}
		else if (typeof(IList).IsAssignableFrom(a_pType))
		{
            result = Activator.CreateInstance(a_pType);
            IList ary = (IList)result;
            JArray arrayData = a_PropertyNode as JArray;
			if (arrayData != null)
			{
                Type ct = GetContainedType(a_pType);
                for (int i = 0; i < arrayData.Count; ++i) ary.Add(LoadProperty(arrayData[i], ct));
            }
			else throw new Exception($"SerializerJSON -- Expected ArrayList type for type:{ a_pType.Name}");
		}
		else if (a_pType == typeof(Transform)) //if we are a transform, find the transform by name.
		{
			// With no GameObject, a Transform field stays null. Otherwise the first child whose
			// name matches is used, inactive ones included.
			if (m_pGameObject)
			{
				JValue nameValue = a_PropertyNode as JValue;
				if (nameValue != null)
				{
					string strName = nameValue.Convert<JValue, string>();
					Transform[] trans = m_pGameObject.GetComponentsInChildren<Transform>(true);
					foreach (var item in trans)
					{
						if (item.name == strName)
						{
							result = item;
							break;
						}
					}
				}
				else throw new Exception($"SerializerJSON -- Expected Value type for type:{ a_pType.Name}");
			}
		}
		else if (typeof(UnityEngine.Object).IsAssignableFrom(a_pType))
		{
			JValue tidValue = a_PropertyNode as JValue;
			// A missing value, or one that is not a JValue, counts as 0. Only a nonzero numeric
			// id, after TID_PREFIX is stripped, is loaded through AssetFactory.
			string tid = tidValue == null ? "0": tidValue.Convert<JValue, string>();
			if (tid.StartsWith(TID_PREFIX)) tid = tid.Remove(0, TID_PREFIX.Length);
			int _id = 0;
			if (int.TryParse(tid, out _id) && _id != 0)
				result = AssetFactory.Instance().LoadAsset<UnityEngine.Object>(_id);
		}
		else if (Serializer.CanCastToString(a_pType))
		{
			JValue stringValue = (a_PropertyNode as JValue);
			if (stringValue == null) throw new Exception($"SerializerJSON -- Expected Value type for type:{a_pType.Name}");
			result = CastPropertyToType(a_pType, stringValue.Convert<JValue, string>());
		}
		else if (a_pType.IsClass) //otherwise, if we are a class, such as a connected Serializer.Object, read this property the same as an object, and add it to this property.
		{
			// A nested object is read like the root, from its own _Type, so it may be a subclass
			// of the field type.
			result = LoadObject(a_PropertyNode);
		}
		else throw new Exception($"SerializerJSON -- LoadProperty() - Unsupported type:{a_pType.Name}");

		return result;
	}

	private void SaveObject(JObject a_pParent, object a_pObject)
	{
		if (a_pObject == null) return; //do not save out null objects; you should set the property to null instead!

		// OnPreSave runs before any field value is read, so it can prepare those values.
		InvokeObjectFunction(a_pObject, "OnPreSave");
		Type objType = a_pObject.GetType();
		a_pParent.Add(new JProperty("_Type", GetSerializedName(objType, false)));
		PropertyList properties = PropertyList.GetOrCreate(objType);

		if (properties != null)
		{
			foreach (Property property in properties.m_Properties)
			{
				if (property.m_eFlags == PropertyFlags.PF_SAVE)
				{
					FieldInfo field = property.m_pField;
					SaveProperty(a_pParent, field.Name, field.FieldType, field.GetValue(a_pObject));
				}
			}
		}
		InvokeObjectFunction(a_pObject, "OnPostSave");
	}

	private void SaveProperty(JToken a_Parent, string a_sPropertyName, Type a_pType, object a_pData)
	{
		// A null value writes nothing, so on load the field keeps its constructed default rather
		// than being set to null.
		if (a_pData == null) return;

		// This branch is picked from the declared type, while the list and class branches test the
		// value itself. Elements recurse with their runtime types.
		if (a_pType.IsArray) //write the arraydata to a new arraynode, and add that node to the parent. Expects Containers to be correct type.
		{
			Array ary = a_pData as Array;
			JArray arrayData = new JArray();
			// Inside an array the new array is added bare; inside an object it becomes a named
			// property.
			if (a_Parent is JArray) { JArray _parent = (a_Parent as JArray); _parent.Add(arrayData); }
			else if (a_Parent is JContainer) { JContainer _parent = a_Parent as JContainer; _parent.Add(new JProperty(a_sPropertyName, arrayData)); }
			else throw new Exception("SerializerJSON - Unsupported parent object type.");

			if (ary != null) foreach (var item in ary) { if (item != null) SaveProperty(arrayData, a_sPropertyName, item.GetType(), item); }
		}
		else if (a_pData is IList)
		{
			IList list = (IList)a_pData;
			JArray listData = new JArray();
			if (a_Parent is JArray) { JArray _parent = (a_Parent as JArray); _parent.Add(listData); }
			else if (a_Parent is JContainer) { JContainer _parent = a_Parent as JContainer; _parent.Add(new JProperty(a_sPropertyName, listData)); }
			else throw new Exception("SerializerJSON - Unsupported parent object type.");

			foreach (var item in list) { if (item != null) SaveProperty(listData, a_sPropertyName, item.GetType(), item); }
		}
		else if (a_pType == typeof(Transform)) //if it's a transform, store the transform's name.
		{
			// The name goes through the string branch, so it is stored as a plain string value.
			if (a_pData != null) { Transform trans = (Transform)a_pData; SaveProperty(a_Parent, a_sPropertyName, trans.name.GetType(), trans.name); }

		}
		else if (typeof(UnityEngine.Object).IsAssignableFrom(a_pType))
		{
            int id = GetUnityObjectID(a_pData as UnityEngine.Object);
            // An id of 0 writes nothing, so the field loads as null.
            if (id != 0)
			{
				if (a_Parent is JArray) { JArray _parent = (a_Parent as JArray); _parent.Add(new JValue(TID_PREFIX + id)); }
				else if (a_Parent is JContainer) { JContainer _parent = a_Parent as JContainer; _parent.Add(new JProperty(a_sPropertyName, TID_PREFIX + id)); }
				else throw new Exception("SerializerJSON - Unsupported parent object type.");
			}
		}
		else if (Serializer.CanCastToString(a_pType))
		{
			if (a_Parent is JArray) { JArray _parent = (a_Parent as JArray); _parent.Add(new JValue(Serializer.CastPropertyToString(a_pData))); }
			else if (a_Parent is JContainer) { JContainer _parent = a_Parent as JContainer; _parent.Add(new JProperty(a_sPropertyName, Serializer.CastPropertyToString(a_pData))); }
			else throw new Exception("SerializerJSON - Unsupported parent object type.");
		}
		else if (a_pType.IsClass) //if we are a class, such as a connected Serializer.Object, save this property the same as an object, and add it to this property.
		{
			// The child node is attached to the parent before SaveObject fills it.
			JObject objNode = new JObject();

			if (a_Parent is JArray) { JArray _parent = (a_Parent as JArray); _parent.Add(objNode); }
			else if (a_Parent is JContainer) { JContainer _parent = a_Parent as JContainer; _parent.Add(new JProperty(a_sPropertyName, objNode)); }
			else throw new Exception("SerializerJSON - Unsupported parent object type.");

			SaveObject(objNode, a_pData);
		}
		else throw new Exception($"SerializerJSON -- SaveProperty() - Unsupported type:{a_pType.Name}");
	}
}
