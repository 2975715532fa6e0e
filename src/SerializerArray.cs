/*
 * Converts an object graph to a flat array of strings and back, one value per line. Save writes a
 * version line and then one nested record for the root object. Each record starts with its own
 * line count, then a type code and a payload, so the reader can bound its reads and skip what it
 * does not recognise. Instantiate walks the same records with a CacheFeed cursor and rebuilds
 * classes, arrays, lists, asset references and scene transforms by name. GetData and SetData wrap
 * the array as UTF-8 text headed by the root type's name, and SetData decodes input first when
 * SecureFile reports it as encrypted.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Text;
using Platform.Security;

[System.Serializable]
public class SerializerArray : Serializer
{
	/// <summary>
	/// Read cursor over the cache lines. At is the index of the next line and moves only in Pop,
	/// PopInt and SkipUnusedLines.
	/// </summary>
	public class CacheFeed
	{
		public string[] Data;
		public int At;

		public bool IsEndOfFeed => Data.Length <= At;

		public string Peek(int ahead = 0)
		{
			int at = At + ahead;
			if (at >= Data.Length) return null;
			return Data[at];
		}

		/// <summary>
		/// Returns the next line only while At is still inside the record that starts at start and
		/// spans length lines. Past that end it returns an empty string without advancing, so a
		/// short record cannot consume the next record's lines.
		/// </summary>
		public string Pop(int start, int length)
		{
			if (At >= start + length) return string.Empty;
			return Data[At++];
		}

		/// <summary>
		/// At the end of the data this returns 0 without advancing. A line that does not parse is
		/// still consumed and also yields 0, which Instantiate treats as a null record.
		/// </summary>
		public int PopInt()
		{
			if (At >= Data.Length) return 0;
			int.TryParse(Data[At++], out int value);
			return value;
		}

		/// <summary>
		/// Never moves backwards, so a record that has already been read to its end is left alone.
		/// </summary>
		public void SkipUnusedLines(int start, int length)
		{
			if (At < start + length) At = start + length;
		}
	}

	private class ClassInfo
	{
		public bool IsValid;
		public Type ClassType;
		public bool IsMonoBehaviour;
		public bool IsScriptableObject;
		public Serializer.PropertyList Properties;

		private static readonly Dictionary<string, ClassInfo> sm_classLayouts = new Dictionary<string, ClassInfo>();

		/// <summary>
		/// Only resolved names are stored. An unknown name builds a fresh instance with ClassType
		/// null on every lookup, and the caller skips that record.
		/// </summary>
		public static ClassInfo FindOrCreate(string a_sClassName)
		{
			if (sm_classLayouts.TryGetValue(a_sClassName, out ClassInfo result)) return result;

			result = new ClassInfo();
			result.ClassType = Serializer.GetTypeFromName(a_sClassName);
			if (result.ClassType == null) return result;

			result.Properties = PropertyList.GetOrCreate(result.ClassType);
			if (result.ClassType.IsSubclassOf(typeof(MonoBehaviour))) result.IsMonoBehaviour = true;
			else if (result.ClassType.IsSubclassOf(typeof(ScriptableObject))) result.IsScriptableObject = true;

			result.IsValid = true;
			sm_classLayouts[a_sClassName] = result;
			return result;
		}
	}

	public enum CacheType
	{
		Null = 0,
		Class = 201,
		String = 203,
		Template = 204,
		Transform = 205,
		Array = 206,
		List = 207,
	}

	public static readonly string[] EMPTY_CACHE_LIST = new string[] { };

	public const string CURRENT_VERSION = "V1";
	
	private string[] m_pDataArray;
	private Type m_pType;

	public override byte[] GetData()
	{
		if (m_pType == null || m_pDataArray == null) return null;
		StringBuilder builder = new StringBuilder();
		builder.Append(GetSerializedName(m_pType, false) + "\r\n");
		foreach (string value in m_pDataArray) builder.Append(value + "\r\n");
		return Encoding.UTF8.GetBytes(builder.ToString());
	}

	public string[] GetDataArray() => m_pDataArray;

	public override void SetData(byte[] a_Data)
	{
		if (SecureFile.IsEncrypted(a_Data)) a_Data = SecureFile.Decode(a_Data);
		List<string> cacheList = new List<string>();
		cacheList.AddRange(Encoding.UTF8.GetString(a_Data).Replace("\r\n", "\n").Split('\n'));

		Type type = GetTypeFromName(cacheList[0]);
		if (type == null) throw new Exception($"Type not found: {cacheList[0]}");
		cacheList.RemoveAt(0);
		SetDataArray(cacheList.ToArray(), type);
	}

	public void SetDataArray(string[] a_pData, Type a_pType) { m_pDataArray = a_pData; m_pType = a_pType; }
	public override void Save(object a_pObject) { m_pType = a_pObject.GetType(); Save(a_pObject, ref m_pDataArray); }
	/// <summary>
	/// m_pGameObject owns any MonoBehaviour components that are created and is the root for
	/// Transform lookups.
	/// </summary>
	public override object Load() { return Instantiate(m_pGameObject, m_pType, null, m_pDataArray); }

	/// <summary>
	/// The first line must equal CURRENT_VERSION. Any failure is rethrown with the feed position
	/// and the line at that position, and the original exception is kept as the inner one.
	/// </summary>
	public static object Instantiate(GameObject a_pListOwner, Type a_pType, Type a_serializedListType, string[] a_pCacheList)
	{
		CacheFeed feed = new CacheFeed();

		try
		{
			feed.Data = a_pCacheList;
			string version = feed.Pop(0, 1);
			if (version != CURRENT_VERSION) throw new Exception($"SerializedArray cache version {version} not recognized.");
			return Instantiate(a_pListOwner, a_pType, a_serializedListType, feed);
		}
		catch (Exception ex)
		{
			throw new Exception($"{ex.Message} thrown @ line {feed.At} = {feed.Peek(0)}", ex);
		}
	}

	private static object Instantiate(GameObject go, Type type, Type serializedListType, CacheFeed feed)
	{
		int classAt = feed.At;
		int classLength = feed.PopInt();
		if (classLength <= 1) return null;

		CacheType cacheType;
		// The type code may be stored as a number or as a CacheType member name.
		string _tempStr = feed.Pop(classAt, classLength);
		if (int.TryParse(_tempStr, out int intType)) cacheType = (CacheType)intType;
		else cacheType = (CacheType)Enum.Parse(typeof(CacheType), _tempStr);

		switch (cacheType)
		{
			case CacheType.String:
				{
					object returnObject = CastPropertyToType(type, feed.Pop(classAt, classLength));
					feed.SkipUnusedLines(classAt, classLength);
					return returnObject;
				}

			case CacheType.Class:
				{
					ClassInfo classInfo = ClassInfo.FindOrCreate(feed.Pop(classAt, classLength));
					if (classInfo.ClassType == null)
					{
						feed.SkipUnusedLines(classAt, classLength);
						return null;
					}

					object data;
					// An existing component of the type on the owner or its children is reused.
					// One is added only when none is found, so repeated loads into the same
					// GameObject do not stack components.
					if (classInfo.IsMonoBehaviour)
					{
						if (go == null) throw new Exception("No GameObject to add new MonoBehaviour!");
						data = go.GetComponentInChildren(classInfo.ClassType);
						if (data == null) data = go.AddComponent(classInfo.ClassType);
					}
					else if (classInfo.IsScriptableObject) data = ScriptableObject.CreateInstance(classInfo.ClassType);
					else data = Activator.CreateInstance(classInfo.ClassType);
					bool isPrimitive = classInfo.ClassType.IsPrimitive;
					if (!isPrimitive) InvokeObjectFunction(data, "OnPreLoad");

					string _tempLength = feed.Pop(classAt, classLength);
					if (!int.TryParse(_tempLength, out int length)) throw new Exception($"Unexpected {cacheType} count value {_tempLength}");

					for (int C = 0; C < length; ++C)
					{
						string propName = feed.Pop(classAt, classLength);
						// Each property name is followed by a nested record. If the field already
						// holds a SerializedList, that list's element type overrides the declared
						// one in the nested List record.
						Property prop = GetPropertyByName(classInfo.Properties, propName);
						if (prop != null)
						{
							Type serializedListInfo = null;
							object propData = prop.m_pField.GetValue(data);
							if (propData is SerializedList serializedList) serializedListInfo = serializedList.GetListType();
							prop.m_pField.SetValue(data, Instantiate(go, prop.m_pField.FieldType, serializedListInfo, feed));
						}
						else
						{
							Platform.Logging.Logger.LogWarning(nameof(SerializerArray), $"Instantiate: Property {propName} was discarded from {classInfo.Properties.m_sName}");
							// Arguments are evaluated left to right, so At is read before PopInt
							// consumes the length line, and the whole unknown record is skipped. A
							// record at 40 with length 3 moves At to 43.
							feed.SkipUnusedLines(feed.At, feed.PopInt());
						}
					}

					if (!isPrimitive) InvokeObjectFunction(data, "OnPostLoad");
					// Skipping to the record end also passes over any lines beyond the stored
					// property count.
					feed.SkipUnusedLines(classAt, classLength);
					return data;
				}

			case CacheType.Template:
				{
					string tid = feed.Pop(classAt, classLength);
					// An id of 0, or one that does not parse, leaves the reference null.
					if (tid.StartsWith(TID_PREFIX)) tid = tid.Remove(0, TID_PREFIX.Length);
					UnityEngine.Object data = null;
					if (int.TryParse(tid, out int _id) && _id != 0)
						data = AssetFactory.Instance().LoadAsset<UnityEngine.Object>(_id);
					feed.SkipUnusedLines(classAt, classLength);
					return data;
				}

			case CacheType.Array:
				{
					int _count = 0;
					string _countStr = feed.Pop(classAt, classLength);
					if (!int.TryParse(_countStr, out _count)) throw new Exception($"Unexpected {cacheType} count value {_countStr}");

					Type innerType = GetContainedType(type);
					// The element type comes from the target type, not from the file. Null
					// elements keep their slots.
					IList arrayData = Array.CreateInstance(innerType, _count);
					for (int I = 0; I < _count; ++I)
					{
						arrayData[I] = Instantiate(go, innerType, null, feed);
					}

					feed.SkipUnusedLines(classAt, classLength);
					return arrayData;
				}

			case CacheType.List:
				{
					int _count = 0;
					string _countStr = feed.Pop(classAt, classLength);
					if (!int.TryParse(_countStr, out _count)) throw new Exception($"Unexpected {cacheType} count value {_countStr}");

					// A List record can fill an array field; the elements are read the same way
					// into an array of the declared element type.
					if (type.IsArray)
					{
						Type _listType = GetContainedType(type);
						IList _array = Array.CreateInstance(_listType, _count);
						for (int I = 0; I < _count; ++I) _array[I] = Instantiate(go, _listType, null, feed);
						feed.SkipUnusedLines(classAt, classLength);
						return _array;
					}

					IList temp = Activator.CreateInstance(type) as IList;
					Type innerType = GetContainedType(type);
					if (serializedListType != null && temp is SerializedList list)
					{
						innerType = serializedListType;
						list.SetListType(serializedListType);
					}

					for (int I = 0; I < _count; ++I)
					{
						var el = Instantiate(go, innerType, null, feed);
						// Null elements are dropped, so a saved list of three with one null
						// reloads with two.
						if (el != null) temp.Add(el);
					}
					feed.SkipUnusedLines(classAt, classLength);
					return temp;
				}

			case CacheType.Transform:
				{
					// The first child with a matching name wins, inactive ones included; no match
					// gives null. This branch needs a non-null owner.
					Transform[] trans = go.GetComponentsInChildren<Transform>(true);
					string _name = feed.Pop(classAt, classLength);
					object data = null;
					foreach (var item in trans)
					{
						if (item.name == _name)
						{
							data = item;
							break;
						}
					}
					feed.SkipUnusedLines(classAt, classLength);
					return data;
				}

			case CacheType.Null: feed.SkipUnusedLines(classAt, classLength); return null;
		}

		// Reached for a numeric code that matches no CacheType case.
		throw new Exception($"SerializedArray CacheType of {(int)cacheType} {cacheType} not recognized.");
	}

	/// <summary>
	/// A null object leaves the ref array unchanged. Otherwise the array is replaced by the version
	/// line followed by the root record.
	/// </summary>
	public static void Save(object a_pObject, ref string[] a_pCacheList)
	{
		if (a_pObject == null) return;
		List<string> cacheList = new List<string> { CURRENT_VERSION };

		SaveProperty(a_pObject, cacheList, a_pObject.GetType());
		a_pCacheList = cacheList.ToArray();
	}

	/// <summary>
	/// Reserves a placeholder for the length, and the finally block overwrites it with the number
	/// of lines written from there, even on an early return or exception. A string field writes 3,
	/// 203 and its text. False (a null array or Transform) tells the class branch to drop the
	/// field.
	/// </summary>
	private static bool SaveProperty(object data, List<string> cacheList, Type type)
	{
		int headerBegin = cacheList.Count;
		cacheList.Add("??");
		try
		{
			if (type.IsArray)
			{
				if (data == null) return false;
				cacheList.Add(((int)CacheType.Array).ToString());
				Array array = (Array)data;
				cacheList.Add(array.Length.ToString());
				foreach (object item in array)
				{
					if (item != null) SaveProperty(item, cacheList, item.GetType());
					else cacheList.Add("1");
				}
			}
			else if (data is IList)
			{
				cacheList.Add(((int)CacheType.List).ToString());
				IList list = (IList)data;
				cacheList.Add(list.Count.ToString());
				foreach (object item in list)
				{
					if (item != null) SaveProperty(item, cacheList, item.GetType());
					else cacheList.Add("1");
				}
			}
			else if (type == typeof(Transform))
			{
				if (data == null) return false;
				Transform trans = (Transform)data;
				cacheList.Add(((int)CacheType.Transform).ToString());
				cacheList.Add(trans.name);
			}
			else if (typeof(UnityEngine.Object).IsAssignableFrom(type))
			{
				cacheList.Add(((int)CacheType.Template).ToString());
				int _tmID = GetUnityObjectID(data as UnityEngine.Object);
				// An id of 0 is stored as plain 0; any other id gets TID_PREFIX, which the loader
				// strips.
				string _tmIDStr = _tmID == 0 ? "0" : TID_PREFIX + _tmID;
				cacheList.Add(_tmIDStr);
			}
			else if (CanCastToString(type))
			{
				cacheList.Add(((int)CacheType.String).ToString());
				cacheList.Add(CastPropertyToString(data));
			}
			else if (type.IsClass)
			{
				// A null class value still writes a record with type code Null, so the load
				// restores null explicitly.
				if (data == null) cacheList.Add(((int)CacheType.Null).ToString());
				else
				{
					Type classType = data.GetType();
					PropertyList properties = PropertyList.GetOrCreate(classType);
					cacheList.Add(((int)CacheType.Class).ToString());
					// The runtime type name is saved rather than the declared field type, so
					// subclasses reload as themselves.
					cacheList.Add(GetSerializedName(classType, false));

					InvokeObjectFunction(data, "OnPreSave");
					int propertyBegin = cacheList.Count;
					// Placeholder for the property count, filled in after rejected fields are
					// dropped.
					cacheList.Add("??");
					int propCount = 0;
					if (properties != null)
					{
						for (int I = 0; I < properties.m_Properties.Length; ++I)
						{
							var p = properties.m_Properties[I];
							if (p.m_eFlags == PropertyFlags.PF_SAVE)
							{
								FieldInfo field = p.m_pField;
								int fieldBegin = cacheList.Count;
								cacheList.Add(field.Name);
								bool saveProp = SaveProperty(field.GetValue(data), cacheList, field.FieldType);
								// A field that returns false has its name line and partial record
								// removed, leaving the list as it was before that field.
								if (saveProp) propCount++;
								else if (fieldBegin < cacheList.Count) cacheList.RemoveRange(fieldBegin, cacheList.Count - fieldBegin);
							}
						}
					}
					cacheList[propertyBegin] = propCount.ToString();
					InvokeObjectFunction(data, "OnPostSave");
				}
			}
			else throw new Exception("SerializerXML -- SaveProperty() - Unsupported type:" + type.Name);
			return true;
		}
		finally
		{
			cacheList[headerBegin] = (cacheList.Count - headerBegin).ToString();
		}
	}
}
