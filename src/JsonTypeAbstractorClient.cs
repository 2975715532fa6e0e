/*
 * Resolves Json.Net type names that Type.GetType cannot find from the plain name and assembly.
 * BindToType tries that first, then a cache guarded by a reader/writer lock. If both miss, it
 * rewrites generic names through DecodeTypeName, which uses DecodeGenericTypeList and calls
 * BindToType again for each argument. Last, it searches the cached assemblies.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Threading;
using Newtonsoft.Json;
using Platform.Logging;

public class JsonTypeAbstractorClient : System.Runtime.Serialization.SerializationBinder
{
	private const string SUBSYSTEM = "JsonTypeAbstractor";
	ReaderWriterLockSlim m_typeLock = new ReaderWriterLockSlim();
	/// <summary>
	/// Keyed by the incoming type name without its assembly. A null value records a failed lookup,
	/// so later calls return null without searching or logging again.
	/// </summary>
	Dictionary<string, Type> m_typeCache = new Dictionary<string, Type>();
	
	public JsonTypeAbstractorClient()
	{
	}

	public override Type BindToType(string assemblyName, string typeName)
	{
		Type t = Type.GetType(typeName + ", " + assemblyName);
		if (null != t)
		{
			return t;
		}
	
		m_typeLock.EnterReadLock();
		if (m_typeCache.TryGetValue(typeName, out t))
		{
			m_typeLock.ExitReadLock();
			return t;
		}
		m_typeLock.ExitReadLock();

		// We didn't find the type, it's gonna be a hard walk
		string fixedTypeName = DecodeTypeName(typeName);
		
		// DecodeTypeName runs before this lock because it calls back into BindToType, which would
		// re-enter the lock. The cache is checked again because another thread may have stored
		// this name between the two locks.
		m_typeLock.EnterWriteLock();
		if (m_typeCache.TryGetValue(typeName, out t))
		{
			m_typeLock.ExitWriteLock();
			return t;
		}
		
		foreach (Assembly asm in Reflection_Extension.GetCachedAssemblies(AppDomain.CurrentDomain))
		{
			if (asm.FullName.StartsWith("System") || asm.FullName.StartsWith("Unity"))
			{
				continue;
			}
			t = asm.GetType(fixedTypeName);
			if (null != t)			
			{
				break;
			}
		}
		if (null == t && fixedTypeName.StartsWith("ClientMeta."))
		{
			// Strips the 11-character "ClientMeta." prefix, so "ClientMeta.Foo" is looked up as
			// "Foo, Assembly-CSharp".
			t = Type.GetType(fixedTypeName.Remove(0, 11) + ", Assembly-CSharp");
			if (null == t)
			{
				Logger.LogError(SUBSYSTEM, "Failed to find the type \"" + typeName + ", " + assemblyName + "\"");
			}
		}

		m_typeCache[typeName] = t;
		m_typeLock.ExitWriteLock();

		return t;
	} 
	
	/// <summary>
	/// Rebuilds "Ns.Box`1[[Ns.Foo, Asm, Culture=neutral]]" as "Ns.Box`1[[Ns.Foo, Asm]]", using each
	/// resolved type's FullName and its assembly's simple name. On any failure it returns the input
	/// unchanged, including a parse exception when there is no backtick count or a count mismatch.
	/// </summary>
	private string DecodeTypeName(string a_originalTypeName)
	{
		int idx = a_originalTypeName.IndexOf("[[");
		if (idx < 0)
		{
			return a_originalTypeName;
		}
		
		string workingTypeName = a_originalTypeName;
		try
		{
			string baseName = workingTypeName.Substring(0, idx);
			int backTickIdx = baseName.LastIndexOf('`');
			int genericArgCount = Int32.Parse(baseName.Substring(backTickIdx + 1));
			int end = workingTypeName.LastIndexOf("]");
			string genericArgStr = workingTypeName.Substring(idx + 1, end - (idx + 1));

			List<Type> types = DecodeGenericTypeList(genericArgStr);
			if (null == types)
			{
				Logger.LogError(SUBSYSTEM, "Failed to parse the generic type list of: \"" + a_originalTypeName + "\"");
				return a_originalTypeName;
			}
			if (types.Count != genericArgCount)
			{
				string foundTypes = string.Empty;
				foreach (Type t in types)
				{
					foundTypes += "\n    " + t.FullName;
				}
				Logger.LogError(SUBSYSTEM, "Type \"" + a_originalTypeName + "\" expected " + genericArgCount + " types but we found " + types.Count + ":" + foundTypes);
				return a_originalTypeName;
			}
			
			workingTypeName = baseName + "[";
			for (int i = 0; i < types.Count; ++i)
			{
				if (i > 0)
				{
					workingTypeName += ",";
				}
				Type t = types[i];
				workingTypeName += "[" + t.FullName + ", " + t.Assembly.GetName().Name + "]";
			}
			workingTypeName += "]";
		}
		catch (Exception ex)
		{
			Logger.LogError(SUBSYSTEM, "Failed to decode the generic type: \"" + a_originalTypeName + "\"\n" + ex.ToString());
			return a_originalTypeName;
		}
		
		return workingTypeName;
	}
	
	/// <summary>
	/// Splits "[A, X],[B`1[[C, Y]], Z]" by scanning from each '[' to the ']' that brings the depth
	/// back to zero. The first comma after the argument's last ']' separates the type from the
	/// assembly text, so commas inside nested arguments are skipped. Returns null if a bracket is
	/// unclosed, the assembly part is missing or an argument does not resolve.
	/// </summary>
	private List<Type> DecodeGenericTypeList(string a_genericArgs)
	{
		List<Type> types = new List<Type>();
		for (int start = 0, end = 0, bracketDepth = 0; start < a_genericArgs.Length; )
		{
			end = start + 1;
			while (true)
			{
				if (end >= a_genericArgs.Length)
				{
					Logger.LogError(SUBSYSTEM, "Generic type segment is malformed: \"" + a_genericArgs.Substring(start) + "\"");
					return null;
				}
				if (']' == a_genericArgs[end])
				{
					if (bracketDepth == 0)
					{
						break;
					}
					--bracketDepth;
				}
				if ('[' == a_genericArgs[end])
				{
					++bracketDepth;
				}
				++end;
			}
			
			string genericArg = a_genericArgs.Substring(start + 1, end - start - 1);
			int lastBrace = genericArg.LastIndexOf(']');
			int comma = genericArg.IndexOf(',', lastBrace + 1);
			if (-1 == comma)
			{
				Logger.LogError(SUBSYSTEM, "Generic type argument \"" + genericArg + "\" does not have an assembly defined");
				return null;
			}
			
			string assemblyName = genericArg.Substring(0, comma).Trim();
			int comma2 = Math.Max(genericArg.IndexOf(',', comma + 1), genericArg.Length);
			string typeNameOrVersion = genericArg.Substring(comma + 1, comma2 - comma - 1).Trim();
			
			Type t = BindToType(typeNameOrVersion, assemblyName);
			if (null == t)
			{
				return null;
			}
			types.Add(t);
			
			start = end + 1;
			while (start < a_genericArgs.Length && a_genericArgs[start] != '[')
			{
				++start;
			}
		}
		return types;
	}
}
