/*
 * Builds a graph of type descriptions from reflection, starting from whatever types are passed to
 * AddType and pulling in every type they reach. AddType filters a type by the three regex lists,
 * finds or creates its TypeTemplate, registers it in Graph, then loads its declaring type,
 * attributes and a group-specific part (base type, interfaces, members, enum values, generic
 * arguments). Those loaders call AddType again for each referenced type, so loading is recursive.
 * A template is registered in Graph before its parts are loaded, so a type that refers back to
 * itself finds the registered entry and the recursion stops. Graph.Add(template, other) is called
 * whenever one template depends on another.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;

namespace MetadataGen
{
	[Serializable]
	public class TypeIndex
	{
		/// <summary>
		/// Every accepted template, keyed by its GetFullName form; FindType reads from it.
		/// </summary>
		public TypeGraph Graph = new TypeGraph();

		/// <summary>
		/// Each list below is matched against the assembly-qualified name from
		/// GetAssemblyQualifiedName. A pattern starting with ^ therefore tests the namespace-led
		/// type name, and an unanchored pattern can match anywhere, including the assembly part.
		/// </summary>
		public List<Regex> allowExternal = new List<Regex>() { new Regex(@"^System\.") };
		/// <summary>
		/// A type whose qualified name matches here counts as internal: its members are enumerated
		/// and its internal interfaces are kept.
		/// </summary>
		public List<Regex> modules = new List<Regex>() { new Regex(@"\bAssembly-CSharp\b") };
		/// <summary>
		/// Checked after the internal/external test, so a match here rejects a type even if it is
		/// internal or allowed external.
		/// </summary>
		public List<Regex> remove = new List<Regex>()
		{ 
			new Regex(@"^UnityEngine\."),
			new Regex(@"^UnityEditor\."),
			new Regex(@"^TinyPG\."),
			new Regex(@"^Newtonsoft\."),
			new Regex(@"^JsonDontNet\."),
			new Regex(@"Facebook"),
			new Regex(@"^MetadataGen\."),
		};

		public TypeTemplate FindType(string name)
		{
			// Null and empty names return null without searching the graph; AddType relies on this
			// when GetFullName fails and yields an empty string.
			if (string.IsNullOrEmpty(name))
				return null;

			return Graph.Find(name);
		}

		private string GetAssemblyQualifiedName(Type t)
		{
			string qualifiedName = string.Empty;
			// Prefers the runtime's qualified name. Otherwise it builds "FullName, AssemblyName"
			// itself, and without an assembly it uses the bare full name, so the regex lists
			// always get some string.
			if (!string.IsNullOrEmpty(t.AssemblyQualifiedName))
			{
				qualifiedName = t.AssemblyQualifiedName;
			}
			else if (t.Assembly != null && !string.IsNullOrEmpty(t.Assembly.FullName))
			{
				qualifiedName = TypeTemplate.GetFullName(t) + ", " + t.Assembly.FullName;
			}
			else
			{
				qualifiedName = TypeTemplate.GetFullName(t);
			}

			return qualifiedName;
		}

		private bool IsInternal(Type t)
		{
			string qualifiedName = GetAssemblyQualifiedName(t);

			foreach (var module in modules)
			{
				if(module.Match(qualifiedName).Success)
				{
					return true;
				}
			}

			return false;
		}

		private bool IsAllowedExternal(Type t)
		{
			string qualifiedName = GetAssemblyQualifiedName(t);

			foreach (var module in allowExternal)
			{
				if (module.Match(qualifiedName).Success)
				{
					return true;
				}
			}

			return false;
		}

		private bool IsStripped(Type t)
		{
			string qualifiedName = GetAssemblyQualifiedName(t);

			foreach (var module in remove)
			{
				if (module.Match(qualifiedName).Success)
				{
					return true;
				}
			}

			return false;
		}

		/// <summary>
		/// Returns the existing or new template for t, or null when t is rejected. Callers treat
		/// null as "this type is not part of the graph".
		/// </summary>
		public TypeTemplate AddType(Type t)
		{
			if (t == null)
				return null;

			if (typeof(Delegate).IsAssignableFrom(t))
				return null;

			if (IsAnonymousType(t))
				return null;

			// Both flags are computed before the test because isAllowedExternal also becomes
			// template.IsExternal below. An internal type matching an external pattern too is
			// therefore marked external.
			bool isInternal = IsInternal(t);
			bool isAllowedExternal = IsAllowedExternal(t);
			if (!isInternal && !isAllowedExternal)
				return null;

			if (IsStripped(t))
				return null;

			string fullName = TypeTemplate.GetFullName(t);
			if (string.IsNullOrEmpty(fullName))
				return null;

			TypeTemplate template = FindType(fullName);
			if (template != null)
				return template;
			
			template = new TypeTemplate();
			template.TypeName = t.Name;
			template.ModuleName = t.Module.Name;
			template.FullName = fullName;
			template.OriginalType = t;
			template.Attributes = t.Attributes;
			// Static classes appear in metadata as abstract and sealed, so this pair is how a
			// static class is detected.
			template.IsStatic = t.IsAbstract && t.IsSealed;
			template.IsSerializable = t.IsSerializable;
			template.IsVisible = t.IsVisible;
			template.IsInterface = t.IsInterface;

			template.IsExternal = isAllowedExternal;

			template.Group = GetGroup(template);

			// This check may call AddType on the generic definition or element type, and that load
			// can add this same type. For example, Foo<T> with a field of type Foo<int> adds
			// Foo<int> while Foo<int> is still being checked. The lookup below returns that entry
			// instead of adding a duplicate.
			if (!TemplateCanBeLoaded(template))
				return null;

			TypeTemplate loaded = FindType(fullName);
			if (loaded != null)
				return loaded;

			// Registering before loading the parts below lets any recursive AddType for this same
			// type stop at the FindType check above.
			Graph.Add(template);

			LoadDeclaringType(template);
			template.CustomAttributes = LoadCustomAttributes(template);

			switch (template.Group)
			{
				case TypeTemplate.TypeGroup.ARRAY:
					LoadArray(template);
					break;

				case TypeTemplate.TypeGroup.CLASS:
					LoadClass(template);
					break;

				case TypeTemplate.TypeGroup.ENUM:
					LoadEnum(template);
					break;

				case TypeTemplate.TypeGroup.GENERIC_DEF:
					LoadGenericDef(template);
					break;

				case TypeTemplate.TypeGroup.GENERIC_IMPL:
					LoadGenericImpl(template);
					break;

				case TypeTemplate.TypeGroup.GENERIC_IMPL_PARTIAL:
					LoadGenericImplPartial(template);
					break;
			}

			return template;
		}

		private List<AttributeTemplate> LoadCustomAttributes(TypeTemplate template)
		{
			IList<CustomAttributeData> rawData = null;
			try
			{
				// Errors while reading attribute data are logged, and the type then gets an empty
				// attribute list instead of failing the load.
				rawData = CustomAttributeData.GetCustomAttributes(template.OriginalType);
			}
			catch
			{
				LogError(null, "Failed to load custom attributes for " + template.FullName);
				rawData = null;
			}
			
			return LoadCustomAttributes(template, rawData);
		}

		private List<AttributeTemplate> LoadCustomAttributes(TypeTemplate template, MemberInfo member)
		{
			IList<CustomAttributeData> rawData = null;
			try
			{
				rawData = CustomAttributeData.GetCustomAttributes(member);
			} 
			catch
			{
				LogError(null, "Failed to load custom attributes for " + template.FullName + "." + member.Name);
				rawData = null;
			}

			return LoadCustomAttributes(template, rawData);
		}

		/// <summary>
		/// Converts raw attribute data into AttributeTemplates, dropping any attribute whose type
		/// is rejected by AddType or whose arguments cannot be replicated. Named arguments are
		/// stored only when the attribute type has a member template of the same name.
		/// </summary>
		private List<AttributeTemplate> LoadCustomAttributes(TypeTemplate template, IList<CustomAttributeData> rawData)
		{
			var attributes = new List<AttributeTemplate>();
			if (rawData == null)
				return attributes;

			foreach (var rawCustomAttributeData in rawData)
			{
				var constructorInfo = rawCustomAttributeData.Constructor;
				if (constructorInfo == null)
					continue;

				var typeTemplate = AddType(constructorInfo.DeclaringType);
				if (typeTemplate == null)
					continue;

				var attributeTemplate = new AttributeTemplate();
				attributeTemplate.TypeName = typeTemplate.FullName;

				var kvpList = rawCustomAttributeData.NamedArguments;
				foreach (var fieldValue in kvpList)
				{
					string fieldName = fieldValue.MemberInfo.Name;
					var field = typeTemplate.Members.Find(x => x.Name == fieldName);
					if(field != null)
					{
						object value = ReplicateAttributeValue(fieldValue.TypedValue.Value);
						if (value != null)
						{
							attributeTemplate.MemberValues.Add(fieldName, value);
						}
					}
				}

				var argList = rawCustomAttributeData.ConstructorArguments;
				// External attribute types keep their real constructor and argument values for
				// later invocation. Any argument that cannot be replicated discards the whole
				// attribute.
				if (typeTemplate.IsExternal)
				{
					attributeTemplate.IsExternal = true;
					attributeTemplate.CTorInfo = constructorInfo;

					foreach (var ctorArg in argList)
					{
						object value = ReplicateAttributeValue(ctorArg.Value);
						if(value == null)
						{
							attributeTemplate = null;
							break;
						}
						attributeTemplate.CTorArgs.Add(value);
					}					
				}
				else
				{					
					// Internal attribute types have no stored constructor, so each positional
					// argument is assigned to the first member with the same type name that has no
					// value yet. For a constructor (string, int) over members Name:string and
					// Count:int, "a" goes to Name and 5 to Count. Members already filled by named
					// arguments are skipped by the ContainsKey test.
					foreach (var ctorArg in argList)
					{
						var fieldType = AddType(ctorArg.ArgumentType);
						if (fieldType == null)
						{
							attributeTemplate = null;
							break;
						}
						
						object value = ReplicateAttributeValue(ctorArg.Value);
						if(value == null)
						{
							attributeTemplate = null;
							break;
						}
						
						MemberTemplate field = null;
						foreach (var memberTemplate in typeTemplate.Members)
						{
							if(memberTemplate.TypeName == fieldType.FullName && !attributeTemplate.MemberValues.ContainsKey(memberTemplate.Name))
							{
								field = memberTemplate;
								break;
							}
						}
						if (field == null)
						{
							attributeTemplate = null;
							break;
						}

						attributeTemplate.MemberValues.Add(field.Name, value);
					}
				}

				// Each argument value's type was added by ReplicateAttributeValue (enums as int),
				// so these FindType calls resolve to registered templates.
				if(attributeTemplate != null)
				{
					attributes.Add(attributeTemplate);
					foreach (var ctorParam in attributeTemplate.CTorArgs)
					{
						Graph.Add(template, FindType(TypeTemplate.GetFullName(ctorParam.GetType())));
					}
					foreach(var field in attributeTemplate.MemberValues)
					{
						Graph.Add(template, FindType(TypeTemplate.GetFullName(field.Value.GetType())));
					}
					Graph.Add(template, typeTemplate);
				}
			}

			return attributes;
		}
		
		/// <summary>
		/// Returns a value that can be stored in an attribute template, or null if it cannot.
		/// External-typed values are returned unchanged, with a generic type accepted only if all
		/// its arguments are known external templates. Enum values become int, so an enum member
		/// with underlying value 3 is stored as 3. Any other internal type yields null.
		/// </summary>
		private object ReplicateAttributeValue(object value)
		{
			if(value == null)
				return null;
				
			var valueType = AddType(value.GetType());
			if(valueType == null)
				return null;
			
			if(valueType.IsExternal)
			{
				// only works if external component is a primitive
				// or an array/enum of primitive
				if(valueType.IsGeneric)
				{
					// check every generic argument, just in case any of them isn't an external type
					foreach(var genericArg in valueType.GenericArguments)
					{
						var genericType = FindType(genericArg.TypeName);
						if(genericType == null)
							return null;
						if(!genericType.IsExternal)
							return null;
					}
				}
				
				return value;
			}
			
			// enums are stored as int
			if(valueType.IsEnum)
			{
				try
				{
					AddType(typeof(int));
					
					return Convert.ChangeType(value, typeof(int));
				}
				catch
				{
					
				}
			}
			
			return null;
		}
		
		/// <summary>
		/// A type counts as compiler-generated only when its name both contains one of the listed
		/// markers and starts with '&lt;'.
		/// </summary>
		private bool IsAnonymousType(Type t)
		{
			// these are compiler-generated classes, might be another way to check for this
			// but at least it seems to have some pattern to it, so this should suffice

			// compiler generated type names: <>f__AnonymousType0 | <>__AnonType0 | <>c__Iterator0 | <>c__AnonStorey1
			if(!t.Name.Contains("AnonymousType") && 
				!t.Name.Contains("AnonType") && 
				!t.Name.Contains("c__Iterator") &&
				!t.Name.Contains("c__AnonStorey") &&
				!t.Name.Contains("$ArrayType$"))
			{
				return false;
			}
			
			// compiler generated names start with '<'
			if(!t.Name.StartsWith("<"))
			{
				return false;
			}
			
			return true;
		}
		
		/// <summary>
		/// Arrays are tested first, then enums, then generics. List&lt;&gt; gives GENERIC_DEF and
		/// List&lt;int&gt; gives GENERIC_IMPL. List&lt;T&gt;, seen as the base of a class
		/// Foo&lt;T&gt; : List&lt;T&gt;, is not a definition but has a parameter argument, so it
		/// gives GENERIC_IMPL_PARTIAL.
		/// </summary>
		private TypeTemplate.TypeGroup GetGroup(TypeTemplate template)
		{
			Type t = template.OriginalType;

			if (t.IsArray)
				return TypeTemplate.TypeGroup.ARRAY;

			if (t.IsEnum)
				return TypeTemplate.TypeGroup.ENUM;

			if (t.IsGenericType)
			{
				if (t.IsGenericTypeDefinition)
					return TypeTemplate.TypeGroup.GENERIC_DEF;

				foreach (var genericArg in t.GetGenericArguments())
				{
					if (genericArg.IsGenericParameter)
						return TypeTemplate.TypeGroup.GENERIC_IMPL_PARTIAL;
				}

				return TypeTemplate.TypeGroup.GENERIC_IMPL;
			}

			return TypeTemplate.TypeGroup.CLASS;
		}

		/// <summary>
		/// Generic instances and arrays are kept only if their definition or element type can be
		/// added. This is why LoadGenericImpl and LoadArray can use their AddType results without
		/// checking for null.
		/// </summary>
		private bool TemplateCanBeLoaded(TypeTemplate template)
		{
			if(template.IsGenericImpl || template.IsGenericImplPartial)
			{
				// avoid loading generic instantiated type whose definition can't be loaded
				var genericMain = AddType(template.OriginalType.GetGenericTypeDefinition());
				if (genericMain == null)
					return false;
			}

			if(template.IsArray)
			{
				// don't load arrays of types that can't be loaded
				var arrayType = AddType(template.OriginalType.GetElementType());
				if (arrayType == null)
					return false;
			}

			// External interfaces are never stored, even when an allowed external pattern matches
			// them.
			if(template.IsInterface && template.IsExternal)
			{
				return false;
			}

			return true;
		}

		private void LoadArray(TypeTemplate template)
		{
			var targetType = AddType(template.OriginalType.GetElementType());

			template.BaseTypeName = targetType.FullName;
			Graph.Add(template, targetType);
		}

		private void LoadClass(TypeTemplate template)
		{
			LoadBaseType(template);
			LoadInterfaces(template);
			EnumerateMembers(template);
		}

		private void LoadEnum(TypeTemplate template)
		{
			// Only public static fields of an enum are its values; values over int range are
			// logged and skipped.
			var enumerableMembers = template.OriginalType.GetMembers(BindingFlags.Static | BindingFlags.Public);
			// Enum values are read through GetRawConstantValue as constants and converted to int.
			// A value outside int range throws OverflowException, which is logged, and that name
			// is left out.
			foreach (var enumerableMember in enumerableMembers)
			{
				var enumField = enumerableMember as FieldInfo;
				try
				{
					template.EnumValues.Add(enumField.Name, (int)Convert.ChangeType(enumField.GetRawConstantValue(), typeof(int)));
				}
				catch (OverflowException)
				{
					LogError(null, "Enum value out of int range for " + template.FullName + "." + enumField.Name);
				}
			}
		}

		private void LoadGenericDef(TypeTemplate template)
		{
			LoadBaseType(template);
			LoadInterfaces(template);

			// trim backtick and number
			int backtickIndex = template.TypeName.IndexOf('`');
			if (backtickIndex >= 0)
				template.TypeName = template.TypeName.Substring(0, backtickIndex);

			var arguments = template.OriginalType.GetGenericArguments();
			foreach (var arg in arguments)
			{
				GenericArgTemplate argTemplate = new GenericArgTemplate();
				argTemplate.ArgName = arg.Name;
				template.GenericArguments.Add(argTemplate);
			}

			EnumerateMembers(template);
		}

		/// <summary>
		/// Records the definition as the base type and copies its argument names. Each argument is
		/// stored either as an alias (still a generic parameter) or as a concrete type full name.
		/// If the instance has fewer arguments than the definition, the extra entries get an empty
		/// TypeName.
		/// </summary>
		private void LoadGenericImpl(TypeTemplate template)
		{
			var mainTemplate = AddType(template.OriginalType.GetGenericTypeDefinition());

			Graph.Add(template, mainTemplate);

			template.BaseTypeName = mainTemplate.FullName;

			var arguments = template.OriginalType.GetGenericArguments();
			for (int i = 0; i < mainTemplate.GenericArguments.Count; i++)
			{
				var mainTemplateArg = mainTemplate.GenericArguments[i];
				var childTemplateArg = new GenericArgTemplate();
				childTemplateArg.ArgName = mainTemplateArg.ArgName;

				Type argType = i >= arguments.Length ? null : arguments[i];
				if (argType != null && argType.IsGenericParameter)
				{
					childTemplateArg.AliasName = argType.Name;
				}
				else
				{
					childTemplateArg.TypeName = argType != null ? TypeTemplate.GetFullName(argType) : string.Empty;
				}

				template.GenericArguments.Add(childTemplateArg);
			}
		}

		private void LoadGenericImplPartial(TypeTemplate template)
		{
			LoadGenericImpl(template);
		}

		/// <summary>
		/// Reports whether a class has an abstract instance method, public or not. Non-classes and
		/// null report false.
		/// </summary>
		private bool HasAbstractMethod(Type t)
		{
			if (t == null)
				return false;

			if (!t.IsClass)
				return false;

			var members = t.GetMethods(
				BindingFlags.NonPublic | 
				BindingFlags.Public | 
				BindingFlags.Instance | 
				BindingFlags.FlattenHierarchy);

			foreach (var method in members)
			{
				if (method.IsAbstract)
					return true;
			}

			return false;
		}

		private void LoadBaseType(TypeTemplate template)
		{
			if(template.OriginalType.BaseType != null)
			{
				var baseType = template.OriginalType.BaseType;
				// An internal type does not get a base type that is outside the internal modules,
				// abstract and has abstract methods. In that case BaseTypeName stays empty.
				if (!template.IsExternal && !IsInternal(baseType) && (baseType.IsAbstract && HasAbstractMethod(baseType)))
				{
					// don't load object if it's an abstract and has abstract functions
					return;
				}

				var baseTemplate = AddType(baseType);
				if (baseTemplate != null)
				{
					template.BaseTypeName = baseTemplate.FullName;
					Graph.Add(template, baseTemplate);
				}
			}
		}

		private void LoadInterfaces(TypeTemplate template)
		{
			// Interfaces outside the internal modules are skipped, and so are any that AddType
			// rejects.
			var interfaces = template.OriginalType.GetInterfaces();
			foreach (var interf in interfaces)
			{
				// only add interfaces relevant to the game scripts
				if (!IsInternal(interf))
					continue;

				var interfaceTemplate = AddType(interf);
				if (interfaceTemplate != null)
				{
					template.Interfaces.Add(interfaceTemplate.FullName);
					Graph.Add(template, interfaceTemplate);
				}
			}
		}

		private void LoadDeclaringType(TypeTemplate template)
		{
			var type = template.OriginalType;

			// A nested type whose declaring type is rejected is not marked nested. The declaring
			// type's full name is used as its namespace instead.
			if (type.DeclaringType != null)
			{
				TypeTemplate declaringType = AddType(type.DeclaringType);
				if(declaringType != null)
				{
					template.IsNested = true;
					template.DeclaringTypeName = declaringType.FullName;
					declaringType.NestedTypes.Add(template.FullName);
				}
				else
				{
					template.Namespace = TypeTemplate.GetFullName(type.DeclaringType);
				}
			}
			else if (string.IsNullOrEmpty(template.DeclaringTypeName))
			{
				template.Namespace = type.Namespace;
			}
		}

		/// <summary>
		/// Builds member templates for internal, non-interface types from the instance fields and
		/// properties the type declares itself. Inherited members are left to the base type's
		/// template.
		/// </summary>
		private void EnumerateMembers(TypeTemplate template)
		{
			if (template.IsExternal)
				return;

			if (template.IsInterface)
				return;

			MemberInfo[] memberInfos = null;
			try
			{
				// BindingFlags.Static is not requested, so static fields reach the static-value
				// check below only when returned by other means.
				memberInfos = template.OriginalType.GetMembers(
					BindingFlags.Instance |
					BindingFlags.Public |
					BindingFlags.NonPublic |
					BindingFlags.GetField |
					BindingFlags.GetProperty);
			}
			catch (System.IO.FileLoadException)
			{
				// fails to load members in some circumstances
				// it can be ignored since that kind of types shouldn't produce any object by any means
				LogError(null, template.FullName + " - Failed to load members");
				memberInfos = new MemberInfo[] { };
			}

			foreach (var member in memberInfos)
			{
				// ignore inherited
				if (member.DeclaringType != template.OriginalType)
					continue;

				MemberTemplate memberTemplate = new MemberTemplate();

				Type fieldType = null;
				if (member.MemberType == MemberTypes.Field)
				{
					FieldInfo fieldInfo = member as FieldInfo;
					if (fieldInfo == null)
						continue;

					// ignore generated backing fields
					if (fieldInfo.Name.Contains("k__BackingField"))
						continue;

					try
					{
						fieldType = fieldInfo.FieldType;
					}
					catch
					{
						fieldType = null;
					}
					if (fieldType == null)
						continue;

					memberTemplate.DefaultValue = GetDefaultValue(fieldInfo);
					memberTemplate.IsField = true;
					memberTemplate.Attributes = fieldInfo.Attributes;
					memberTemplate.IsStatic = fieldInfo.IsStatic;
				}
				else if (member.MemberType == MemberTypes.Property)
				{
					PropertyInfo propInfo = member as PropertyInfo;
					if (propInfo == null)
						continue;

					try
					{
						// Only read-write properties get a type; read-only or write-only ones keep
						// fieldType null and are skipped.
						if (propInfo.CanRead && propInfo.CanWrite)
						{
							fieldType = propInfo.PropertyType;
						}
					}
					catch
					{
						fieldType = null;
					}
					if (fieldType == null)
						continue;
					if (!IsAutoProperty(propInfo, memberInfos))
						continue;

					memberTemplate.IsProperty = true;
				}
				else
					continue;

				memberTemplate.Name = member.Name;

				TypeTemplate fieldTypeTemplate = null;
				// Members typed by a generic parameter keep the parameter name, such as "T",
				// instead of being added as types.
				if (IsGenericArg(template, fieldType))
				{
					memberTemplate.TypeName = fieldType.Name;
				}
				else
				{
					// If the field type is rejected, the member is still kept without a TypeName
					// and no graph dependency is recorded for it.
					fieldTypeTemplate = AddType(fieldType);
					if (fieldTypeTemplate != null)
					{
						memberTemplate.TypeName = fieldTypeTemplate.FullName;
					}
				}

				// discard static fields with no value, since we can't generate it anyway
				// initialized static fields will still be generated though, but we don't know how
				// the value was initialized, hopefully there's no player defined statics out there
				if(memberTemplate.IsStatic && memberTemplate.DefaultValue == null)
					continue;

				if (fieldTypeTemplate != null)
					Graph.Add(template, fieldTypeTemplate);

				memberTemplate.CustomAttributes = LoadCustomAttributes(template, member);
				template.Members.Add(memberTemplate);
			}
		}

		/// <summary>
		/// Treats a property as automatic when any member name contains "&lt;Name&gt;", e.g.
		/// "&lt;Health&gt;k__BackingField" for Health. The list includes non-public fields, so the
		/// backing field is present to be found.
		/// </summary>
		private bool IsAutoProperty(PropertyInfo prop, MemberInfo[] memberList)
		{
			// check if there's a backing field, and if there is, that means it's an auto prop
			string autoPropName = "<" + prop.Name + ">";
			foreach (var member in memberList)
			{
				if(member.Name.Contains(autoPropName))
				{
					return true;
				}
			}

			return false;
		}

		/// <summary>
		/// Tries the field's constant value first, then for static fields its current value. The
		/// value is kept only if its type is a non-generic type whose full name starts with
		/// "System."; everything else, and every instance field, gives null.
		/// </summary>
		private object GetDefaultValue(FieldInfo field)
		{
			object defaultValue = null;

			try
			{
				object value = null;
				try
				{
					value = field.GetRawConstantValue();
				}
				catch
				{
					// can't get const - but might be declared static readonly
					if (field.IsStatic)
					{
						value = field.GetValue(null);
					}
				}

				Type valueType = value == null ? null : value.GetType();

				if (valueType != null && TypeTemplate.GetFullName(valueType).StartsWith("System.") && !valueType.IsGenericType)
				{
					defaultValue = value;
				}
			}
			catch
			{
				defaultValue = null;
			}

			return defaultValue;
		}

		/// <summary>
		/// True for actual generic parameters, and also for any type whose name matches an argument
		/// name or alias of baseT.
		/// </summary>
		private bool IsGenericArg(TypeTemplate baseT, Type argType)
		{
			if (argType.IsGenericParameter)
				return true;

			var genericArgTemplate = baseT.GenericArguments.Find(x => x.ArgName == argType.Name || x.AliasName == argType.Name);
			return genericArgTemplate != null;
		}

		/// <summary>
		/// Writes to the console only; the exception text is printed when one is given.
		/// </summary>
		private static void LogError(Exception e, string error)
		{
			Console.WriteLine(error);
			if(e != null)
			{
				Console.WriteLine(e.ToString());
			}
		}
	}
}
