using System;
using System.Linq;
using System.Reflection;

/// <summary>
/// Type lookups used to find the game's own implementation of a base type at run time.
/// </summary>
public static class TypeExtension
{
	public static Assembly[] GetAssemblies()
	{
		return AppDomain.CurrentDomain.GetAssemblies();
	}

	/// <summary>
	/// The assembly's types; those that fail to load are left out.
	/// </summary>
	public static Type[] GetTypes(Assembly a_assembly)
	{
		try
		{
			return a_assembly.GetTypes();
		}
		catch (ReflectionTypeLoadException e)
		{
			return e.Types.Where(a_type => a_type != null).ToArray();
		}
	}

	/// <summary>
	/// The most derived concrete type of the type's own assembly that inherits from it (for two
	/// equally deep, the first by full name); the type itself when none does.
	/// </summary>
	public static Type FindDerivedType(this Type a_type)
	{
		Type found = a_type;
		int foundDepth = 0;
		foreach (Type type in GetTypes(a_type.Assembly).OrderBy(a_candidate => a_candidate.FullName, StringComparer.Ordinal))
		{
			if (type.IsAbstract || !type.IsSubclassOf(a_type))
			{
				continue;
			}
			int depth = 0;
			for (Type parent = type; parent != a_type; parent = parent.BaseType)
			{
				++depth;
			}
			if (depth > foundDepth)
			{
				found = type;
				foundDepth = depth;
			}
		}
		return found;
	}

	/// <summary>
	/// Like Type.GetMethod, but also finds private methods of base types.
	/// </summary>
	public static MethodInfo FindMethod(this Type a_type, string a_name, BindingFlags a_flags)
	{
		for (Type type = a_type; type != null; type = type.BaseType)
		{
			MethodInfo method = type.GetMethod(a_name, a_flags | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
			if (method != null)
			{
				return method;
			}
		}
		return null;
	}
}
