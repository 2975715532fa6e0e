/*
 * Rebuilds .NET objects from XML whose root "Objects" element holds a "Class" element naming a
 * type in a "class A::B<class C>" form. ParseXML loads the text, and DecodeClass resolves the name
 * through TypeNameDemangler, creates the instance, calls OnPreLoad, fills each child element into
 * the field or property of the same name, then calls OnPostLoad. Scalar members go through Decode,
 * while arrays and lists take a run of adjacent sibling elements that share one name.
 * TypeNameDemangler caches resolved names, failures included, in a dictionary guarded by a
 * reader-writer lock. XML that fails to load throws from ParseXML; decoding errors are logged and
 * become null.
 */
using System;
using System.Runtime.CompilerServices;
using System.Text;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Xml;
using Platform.Logging;

public class SerializerXMLServer
{
	private const string SUBSYSTEM = "XMLBridge";
	public static object ParseXML(byte[] a_rawXML)
	{
		// The bytes are read as UTF-8 whatever encoding the XML declaration names.
		return ParseXML(Encoding.UTF8.GetString(a_rawXML));
	}
	public static object ParseXML(string a_xml)
	{
		XmlDocument xmlDoc = new XmlDocument();
		// With no resolver, external DTDs and entities are not fetched while loading.
		xmlDoc.XmlResolver = null;
		xmlDoc.LoadXml(a_xml);
		XmlElement eleObject = xmlDoc["Objects"];
		if (null == eleObject)
		{
			return null;
		}
		
		try
		{
			// Any exception thrown while decoding, including one from a member setter or
			// OnPostLoad, is logged here and yields null.
			return DecodeClass(eleObject["Class"]);
		}
		catch(Exception ex)
		{
			Logger.LogError(SUBSYSTEM, ex.ToString());
			return null;
		}
	}
	/// <summary>
	/// A nested Class element is decoded recursively and must be assignable to a_t; otherwise
	/// InnerText is parsed. Any failure returns null, which callers treat as leaving the member
	/// unset.
	/// </summary>
	private static object Decode(XmlElement a_element, Type a_t)
	{
		if (null == a_element)
		{
			return null;
		}

		XmlElement eleClass = a_element["Class"];
		if (null != eleClass)
		{
			object obj = DecodeClass(eleClass);
			if (null != obj && !a_t.IsAssignableFrom(obj.GetType()))
			{
				Logger.LogError(SUBSYSTEM, "Type " + obj.GetType().Name + " cannot be converted to type " + a_t.Name);
				obj = null;
			}
			return obj;
		}
		
		string value = a_element.InnerText;
		if (a_t.IsEnum)
		{
			try
			{
				return Enum.Parse(a_t, value);
			}
			catch { }
		}
		else if (a_t == typeof(bool))
		{
			bool b;
			if (Boolean.TryParse(value, out b))
			{
				return b;
			}
			// Booleans also accept integers: "0" gives false, while "5" or "-1" gives true.
			int i;
			if(Int32.TryParse(value, out i))
			{
				return i != 0 ? true : false;
			}
		}
		else
		{
			try
			{
				// Convert.ChangeType formats by the current thread culture, so a value such as
				// "1.5" parses differently under a culture that uses a comma for decimals.
				return Convert.ChangeType(value, a_t);
			}
			catch { }
		}
		return null;
	}
	private static object DecodeClass(XmlElement a_element)
	{
		string typeName = a_element.GetAttribute("Name");
		Type type = TypeNameDemangler.Get(typeName);
		if (null == type)
		{
			return null;
		}

		object retVal = null;
		try
		{
			retVal = Activator.CreateInstance(type);

			if (retVal == null)
			{
				Logger.LogError(SUBSYSTEM, "Failed to create an instance of type " + type.Name);
				return null;
			}

			Invoke(retVal, "OnPreLoad");
		}
		catch (Exception ex)
		{
			Logger.LogError(SUBSYSTEM, ex.ToString());
			return null;
		}

		// The children are walked by hand because DecodeArray and DecodeList move xmlMember by ref
		// to the last sibling of the run they consume. The NextSibling step at the loop's end then
		// skips the whole run.
		XmlNode xmlMember = a_element.FirstChild;
		while (null != xmlMember)
		{
			XmlElement eleMember = xmlMember as XmlElement;
			if (null == eleMember)
			{
				xmlMember = xmlMember.NextSibling;
				continue;
			}
			MemberInfo[] miList = type.GetMember(eleMember.Name, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
			// Element names that match no member, or more than one, are skipped without logging.
			if (0 == miList.Length || miList.Length > 1)
			{
				xmlMember = xmlMember.NextSibling;
				continue;
			}
			MemberInfo mi = miList[0];
			object value = null;
			FieldInfo fi = null;
			PropertyInfo pi = null;
			Type valueType = null;
			switch (mi.MemberType)
			{
				case MemberTypes.Field:
					fi = mi as FieldInfo;
					valueType = fi.FieldType;
					break;
				case MemberTypes.Property:
					pi = mi as PropertyInfo;
					valueType = pi.PropertyType;
					break;
			}
			if (valueType.IsArray)
			{
				value = DecodeArray(ref xmlMember, valueType);
			}
			else if (typeof(IList).IsAssignableFrom(valueType))
			{
				value = DecodeList(ref xmlMember, valueType);
			}
			else
			{
				value = Decode(xmlMember as XmlElement, valueType);
			}

			// A null result leaves the member as the constructor or OnPreLoad set it. An error is
			// logged only when the element had text or children, so an empty element such as
			// <Count/> is silently ignored.
			if (null != value)
			{
				if (null != fi)
				{
					fi.SetValue(retVal, value);
				}
				if (null != pi)
				{
					pi.SetValue(retVal, value, null);
				}
			}
			else if (!string.IsNullOrEmpty(xmlMember.InnerText) || xmlMember.ChildNodes.Count > 0)
			{
				Logger.LogError(SUBSYSTEM, "Failed to set set member " + eleMember.Name + " on type " + type.Name);
			}
		
			xmlMember = xmlMember.NextSibling;
		}

		Invoke(retVal, "OnPostLoad");

		return retVal;
	}
	private static void Invoke(object a_obj, string a_methodName)
	{
		Type type = a_obj.GetType();
		MethodInfo methodInfo = type.GetMethod(a_methodName, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
		if (methodInfo != null)
		{
			methodInfo.Invoke(a_obj, null);
		}
	}
	private static System.Array DecodeArray(ref XmlNode a_start, Type a_arrayType)
	{
		Type elementType = a_arrayType.GetElementType();
		// The items are first collected into a List<T> because their number is known only after
		// the siblings are walked. They are then copied into an array of exactly that length.
		IList lst = DecodeList(ref a_start, typeof(System.Collections.Generic.List<>).MakeGenericType(new Type[] { elementType }));
		System.Array retVal = System.Array.CreateInstance(elementType, lst.Count);
		for (int i = 0; i < lst.Count; ++i)
		{
			retVal.SetValue(lst[i], i);
		}
		return retVal;
	}
	/// <summary>
	/// Example: for List&lt;int&gt;, the siblings
	/// &lt;Ids&gt;1&lt;/Ids&gt;&lt;Ids&gt;x&lt;/Ids&gt;&lt;Ids&gt;3&lt;/Ids&gt;&lt;Name/&gt; yield
	/// [1, 3]. The "x" decodes to null and is dropped, and a_node is left on the third Ids.
	/// </summary>
	private static IList DecodeList(ref XmlNode a_node, Type a_listType)
	{
		IList retVal = Activator.CreateInstance(a_listType) as IList;
		string name = a_node.Name;
		
		Type elementType;
		if (a_listType.IsGenericType && a_listType.GetGenericTypeDefinition() == typeof(List<>))
		{
			elementType = a_listType.GetGenericArguments()[0];
		}
		else
		{
			// For a non-generic IList, each element's text goes through Convert.ChangeType to
			// object and so stays a string.
			elementType = typeof(System.Object);
		}

		while (true)
		{
			object o = Decode(a_node as XmlElement, elementType);
			if (null != o)
			{
				retVal.Add(o);
			}
			if (null == a_node.NextSibling || a_node.NextSibling.Name != name)
			{
				break;
			}
			a_node = a_node.NextSibling;
		}
		return retVal;
	}
}
 
public static class TypeNameDemangler
{
	private const string CLASS_TAG = "class ";
	private static System.Threading.ReaderWriterLockSlim sm_typeLock = new System.Threading.ReaderWriterLockSlim();
	private static Dictionary<string, Type> sm_typeMap = new Dictionary<string, Type>();
	public static Type Get(string a_cppClassName)
	{
		// Names without the "class " prefix, such as "struct X" or "int", are rejected and never
		// cached.
		if (string.IsNullOrEmpty(a_cppClassName) || !a_cppClassName.StartsWith(CLASS_TAG))
		{
			return null;
		}

		Type t = null;
		// Two threads can miss the cache and resolve the same name at once. The ContainsKey check
		// under the write lock keeps the second from failing on Add.
		sm_typeLock.EnterReadLock();
		if (sm_typeMap.ContainsKey(a_cppClassName))
		{
			t = sm_typeMap[a_cppClassName];
			sm_typeLock.ExitReadLock();
			return t;
		}
		sm_typeLock.ExitReadLock();

		string tstr = a_cppClassName;
		Type[] genericArgs = null;
		int idx = tstr.IndexOf('<');
		if (idx > 0)
		{
			int endIdx = tstr.LastIndexOf('>');
			// For "class A::Pair<class B,class C>", the argument text is "class B,class C" and
			// tstr becomes "class A::Pair". Each of the two arguments is then resolved on its own.
			string genericArgStr = tstr.Substring(idx + 1, endIdx - (idx + 1));
			tstr = tstr.Remove(idx);
			string[] genericArgSplit = genericArgStr.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
			genericArgs = new Type[genericArgSplit.Length];
			for (int i = 0; i < genericArgSplit.Length; ++i)
			{
				Type genericArgType = Get(genericArgSplit[i]); // this is recursive
				if (null == genericArgType)
				{
					// we failed to find a part of the generic, fail 
					return null;
				}
				genericArgs[i] = genericArgType;
			}
		}

		// Class names come as "class A::B<class C>"; one holding ',' or '[' here would name an assembly
		// or generic arguments in .NET's form, which no class name is, so it is not looked up.
		if (tstr.IndexOfAny(new char[] { ',', '[' }) >= 0)
		{
			return null;
		}

		string[] subClasses = tstr.Substring(CLASS_TAG.Length).Split(new string[] { "::" }, StringSplitOptions.RemoveEmptyEntries);
		if (0 == subClasses.Length)
		{
			// there's nothing there
			return null;
		}

		// Compound both namespaces and sub classes while removing a namespace each time
		for (int i = subClasses.Length; i > 0; --i)
		{
			// With subClasses A, B, C this tries A.B.C, then A.B+C, then A+B+C, stopping at the
			// first match. An arity suffix such as `2 is appended to the end of each candidate.
			string typeStr = subClasses[0];
			for (int j = 1; j < i; ++j)
			{
				typeStr = typeStr + "." + subClasses[j];
			}
			for (int j = i; j < subClasses.Length; ++j)
			{
				typeStr = typeStr + "+" + subClasses[j];
			}
			if (null != genericArgs)
			{
				typeStr += "`" + genericArgs.Length;
			}
			// Only the game's own classes, then those of ClientMeta, are looked up; not the runtime's.
			t = typeof(TypeNameDemangler).Assembly.GetType(typeStr);
			if (null == t)
			{
				// Give it one more chance in the ClientMeta assembly
				t = Type.GetType("ClientMeta." + typeStr + ", ClientMeta");
			}
			if (null != t)
			{
				if (t.IsGenericTypeDefinition && null != genericArgs)
				{
					// GetType gave us a generic *definition*, so we need to create the generic
					t = t.MakeGenericType(genericArgs);
					if (null == t)
					{
						return null;
					}
				}
				break;
			}
		}

		// Only lookups that reach this point are cached, and misses are stored as null so the
		// error is logged once. The earlier returns, for unresolved generic arguments or malformed
		// names, redo their work on every call.
		sm_typeLock.EnterWriteLock();
		if (!sm_typeMap.ContainsKey(a_cppClassName))
		{
			if (null == t)
			{
				Platform.Logging.Logger.LogError("TypeNameDemangler", "Failed to find the type " + a_cppClassName);
			}
			sm_typeMap.Add(a_cppClassName, t);
		}
		sm_typeLock.ExitWriteLock();

		return t;
	}
}
