/*
 * Finds classes marked with CreateOnLoadAttribute in the loaded assemblies and creates one
 * instance of each for the requested load type. GetLoadTypes collects the matching types.
 * CreateObjectsOnLoad builds them all at once and returns them. CreateObjectsOnLoadAsync builds
 * one per coroutine step and keeps none of the instances.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Collections;
using System.Reflection;

[AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited=false)]
public class CreateOnLoadAttribute : Attribute
{
	[Flags]
	public enum LoadType
	{
		CLIENT = 1 << 0,
		SERVER = 1 << 1,
		COMMON = CLIENT | SERVER
	};

	public CreateOnLoadAttribute(LoadType a_eType)
	{
		m_eType = a_eType;
	}

	public LoadType m_eType;

	/// <summary>
	/// Called before each instance is created, so with 4 types it gets 0, 0.25, 0.5 and 0.75, and
	/// never 1.
	/// </summary>
	public delegate void ProgressDelegate(float a_percentComplete);

	public static object[] CreateObjectsOnLoad(LoadType a_eType = LoadType.CLIENT, ProgressDelegate a_progress = null)
	{

		List<object> objects = new List<object>();
		Type[] types = GetLoadTypes(a_eType);
		int numProcessed = 0;
		foreach(Type pType in types)
		{
			if (a_progress != null)
			{
				// No division happens when there are no types, because the loop body never runs.
				a_progress((float)numProcessed/types.Length);
			}

			// Activator.CreateInstance needs a parameterless constructor, and any exception it
			// throws ends the whole load.
			objects.Add(Activator.CreateInstance(pType));
			++numProcessed;			
		}
		return objects.ToArray();		
	}

	public static IEnumerator CreateObjectsOnLoadAsync(LoadType a_eType = LoadType.CLIENT, ProgressDelegate a_progress = null)
	{
		Type[] types = GetLoadTypes(a_eType);
		int numProcessed = 0;
		foreach(Type pType in types)
		{
			if (a_progress != null)
			{
				a_progress((float)numProcessed/types.Length);
			}
			Activator.CreateInstance(pType);
			++numProcessed;
			// Yielding after each instance spreads the creation over frames when run as a Unity
			// coroutine.
			yield return null;
		}		
	}

	private static Type[] GetLoadTypes(LoadType a_eType = LoadType.CLIENT)
	{
		List<System.Type> types = new List<System.Type>();
		System.Reflection.Assembly[] assemblies = System.AppDomain.CurrentDomain.GetCachedAssemblies();
		foreach(System.Reflection.Assembly assembly in assemblies)
		{
			// Only assemblies whose full name starts with "Assembly-" are searched.
			if (!assembly.FullName.StartsWith("Assembly-"))
			{
				continue;
			}
			Type[] assemblyTypes = assembly.GetCachedTypes();
			foreach(Type type in assemblyTypes)
			{
				if (!type.IsClass && !type.IsValueType)
				{
					continue;
				}
				if (type.IsEnum)
				{
					continue;
				}
				CreateOnLoadAttribute[] attributes = type.GetCustomAttributes(typeof(CreateOnLoadAttribute), true) as CreateOnLoadAttribute[];
				// Matching is a bitwise overlap. A CLIENT (1) request matches COMMON (3), since 1
				// & 3 = 1, but skips SERVER (2), since 1 & 2 = 0.
				if (attributes != null && attributes.Length == 1 && (attributes[0].m_eType & a_eType) != 0)
				{
					types.Add(type);
				}
			}
		}	
		return types.ToArray();
	}
}
