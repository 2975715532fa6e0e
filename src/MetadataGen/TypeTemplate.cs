/*
 * Holds the serializable description of one reflected type: flags, names, group, nested and
 * interface names, members, enum values, generic arguments and attributes. The runtime Type and
 * constructor fields are excluded from serialization, so a deserialized template has only its
 * names and lists. The Is* properties are derived from Group, and GetFullName builds the key the
 * index uses to look types up.
 */
using System;
using System.Collections.Generic;
using System.Reflection;

namespace MetadataGen
{
	[Serializable]
	public class TypeTemplate
	{
		public enum TypeGroup
		{
			ARRAY,
			CLASS,
			ENUM,
			GENERIC_DEF,
			GENERIC_IMPL,
			GENERIC_IMPL_PARTIAL,
		}

		/// <summary>
		/// Copied from the reflected type when TypeIndex creates the template.
		/// </summary>
		public TypeAttributes Attributes;
		public bool IsStatic;
		public bool IsSerializable;
		public bool IsVisible;
		public bool IsExternal;
		public bool IsInterface;
		/// <summary>
		/// Not assigned in the type index; its meaning depends on whoever reads it.
		/// </summary>
		public int WriteOrder;
		public TypeGroup Group;
		public bool IsNested;

		[NonSerialized]
		public Type OriginalType;
		[NonSerialized]
		public Type DynamicType;
		[NonSerialized]
		public ConstructorInfo DynamicCTor;

		public string TypeName = string.Empty;
		public string ModuleName = string.Empty;
		public string DeclaringTypeName = string.Empty;
		public string Namespace = string.Empty;
		public string FullName = string.Empty;
		public string BaseTypeName = string.Empty;

		public List<string> Interfaces = new List<string>();
		public List<AttributeTemplate> CustomAttributes = new List<AttributeTemplate>();
		public Dictionary<string, int> EnumValues = new Dictionary<string, int>();
		public List<string> NestedTypes = new List<string>();
		public List<GenericArgTemplate> GenericArguments = new List<GenericArgTemplate>();
		public List<MemberTemplate> Members = new List<MemberTemplate>();

		public bool IsArray
		{
			get
			{
				return this.Group == TypeGroup.ARRAY;
			}
		}

		public bool IsEnum
		{
			get
			{
				return this.Group == TypeGroup.ENUM;
			}
		}

		/// <summary>
		/// Covers all three generic groups, while IsGenericType alone means only the definition
		/// group.
		/// </summary>
		public bool IsGeneric
		{
			get
			{
				return IsGenericType || IsGenericImplPartial || IsGenericImpl;
			}
		}

		public bool IsGenericType
		{
			get
			{
				return this.Group == TypeGroup.GENERIC_DEF;
			}
		}

		public bool IsGenericImplPartial
		{
			get
			{
				return this.Group == TypeGroup.GENERIC_IMPL_PARTIAL;
			}
		}

		public bool IsGenericImpl
		{
			get
			{
				return this.Group == TypeGroup.GENERIC_IMPL;
			}
		}

		// returns fullname of any type object
		// e.g:
		// System.Object
		// System.Int32
		// ObjectClass<System.Int32>
		// ObjectClass~<T>
		// NestedClass.Declaration
		public static string GetFullName(Type t)
		{
			string ns = string.Empty;
			string declaringType = string.Empty;
			string typeName = string.Empty;
			string genericParams = string.Empty;

			try
			{
				if (t.DeclaringType != null)
				{
					declaringType = GetFullName(t.DeclaringType);
					if (string.IsNullOrEmpty(declaringType))
					{
						return string.Empty;
					}
				}
				else
				{
					ns = t.Namespace;
				}

				typeName = t.Name;
				if (t.IsGenericType || t.IsGenericTypeDefinition)
				{
					// trim backtick and number
					if (typeName.IndexOf('`') >= 0)
					{
						typeName = typeName.Substring(0, typeName.IndexOf('`'));
					}

					if (t.IsGenericTypeDefinition)
					{
						// generic definition, add '~' after the name
						typeName += "~";
					}
					// Definitions list their parameter names, e.g.
					// "System.Collections.Generic.Dictionary~<TKey, TValue>". Instances list full
					// argument names, e.g. "<System.String, System.Int32>".
					genericParams = GetGenericParams(t.GetGenericArguments());
				}
			}
			catch
			{
				return string.Empty;
			}

			return (!string.IsNullOrEmpty(ns) ? ns + "." : string.Empty) +
				(!string.IsNullOrEmpty(declaringType) ? declaringType + "." : string.Empty) +
				typeName +
				genericParams;
		}

		/// <summary>
		/// A length of 1 means only "&lt;" has been written, so the first entry gets no separator.
		/// Generic parameters have no FullName and are written by their plain name.
		/// </summary>
		private static string GetGenericParams(Type[] typeList)
		{
			string result = string.Empty;
			result += "<";
			foreach (var t in typeList)
			{
				if (string.IsNullOrEmpty(t.FullName))
				{
					result += (result.Length <= 1 ? string.Empty : ", ") + t.Name;
				}
				else
				{
					result += (result.Length <= 1 ? string.Empty : ", ") + ((GetFullName(t)));
				}
			}

			result += ">";

			return result;
		}

		public override string ToString()
		{
			return this.FullName;
		}
	}
}
