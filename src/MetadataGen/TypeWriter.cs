/*
 * Builds a .NET assembly on disk from a list of type templates. It recreates each type's shape:
 * enums with their values, classes and structs with public fields, generic parameters, nesting,
 * base types, interfaces and custom attributes. Write runs fixed passes over one shared State:
 * every type is declared first so later passes can refer to any other, then generic parents and
 * closed generics are resolved, inheritance and arrays hooked up, fields and attributes bound, and
 * each builder completed with CreateType before the assembly is saved. A template's DynamicType
 * moves from null to a builder or existing type, then to the created type, and failures are logged
 * to the console while the pass goes on.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Reflection.Emit;
using System.Reflection.Metadata;
using System.Reflection.Metadata.Ecma335;
using System.IO;

namespace MetadataGen
{
    public static class TypeWriter
    {
        public static void Write(string dllName, TypeGraph graph, List<TypeTemplate> types)
        {
			State s = new State();
			// Everything after the last '.' is dropped, so the name must contain one; with none,
			// LastIndexOf gives -1 and Remove throws.
			s.BaseName = dllName.Remove(dllName.LastIndexOf('.'));
			string directory = "./";
			if (s.BaseName.Contains("/") || s.BaseName.Contains("\\"))
			{
				// For "out/My-Lib.dll" the base name "out/My-Lib" splits into directory "out/" and
				// base name "My-Lib"; the directory is created if it does not exist yet.
				int index = s.BaseName.LastIndexOfAny(new char[] { '/', '\\' });
				directory = s.BaseName.Substring(0, index + 1);
				Directory.CreateDirectory(directory);
				s.BaseName = s.BaseName.Substring(index + 1);
			}
			// Hyphens are removed and a dot appended, so "My-Lib" gives the prefix "MyLib." that
			// GetRelativeName puts before every type name.
			s.Namespace = s.BaseName.Replace("-", String.Empty) + ".";
            s.Graph = graph;
            s.Types = types;

			// The output file name is rebuilt from the bare base name, so "My-Lib.dll" is saved
			// inside the directory split off above.
			dllName = s.BaseName + ".dll";

            AssemblyName name = new AssemblyName();
			name.Name = s.BaseName;
			name.Name = s.BaseName;
            // A persisted assembly can be saved once built; it is written into directory.
            PersistedAssemblyBuilder assemblyBuilder = new PersistedAssemblyBuilder(name, typeof(object).Assembly);
            ModuleBuilder moduleBuilder = assemblyBuilder.DefineDynamicModule(s.BaseName);

			// The passes must run in this order: ImplementGenerics needs the generic parameter
			// builders AddType stores, BindAllMembers needs array and closed generic types to
			// exist as field types, and Finalize must come last because a created type can no
			// longer take members or attributes.
			CreateAllTypes(s, moduleBuilder);
			ImplementGenerics(s);
			HookupInheritance(s);
			HookupArrays(s);
			BindAllMembers(s);
			BindClassAttributes(s);

			Finalize(s);
			
			assemblyBuilder.Save(Path.Combine(directory, dllName));
        }

		/// <summary>
		/// Declares a top-level builder for each template that still needs one; external
		/// non-generic templates reuse their OriginalType, while generic implementations, arrays
		/// and nested types are left to later passes or to AddType on their declaring type.
		/// </summary>
		static void CreateAllTypes(State s, ModuleBuilder moduleBuilder)
		{
			//First create all types so that if a type references another type in later code it already exists
			foreach(TypeTemplate template in s.Types)
			{
				// A template that already has a type is not declared again.
				if (template.DynamicType != null) continue;

				if (template.IsExternal && !template.IsGenericImpl && !template.IsGenericImplPartial)
				{
					template.DynamicType = template.OriginalType;
					continue;
				}
					
				if (template.IsGenericImplPartial || template.IsGenericImpl || template.IsArray) continue;
				if (template.IsNested) continue;

				if (template.IsEnum)
				{                    
					// Enums are always defined with int as the underlying type.
					EnumBuilder enumBuilder = moduleBuilder.DefineEnum(GetRelativeName(s, template), TypeAttributes.Public, typeof(int));
                    AddEnum(s, enumBuilder, template);
				}
                else 
				{
					// A type that cannot be defined is logged and keeps a null DynamicType, which
					// later passes skip.
					try
					{
						TypeBuilder typeBuilder = moduleBuilder.DefineType(GetRelativeName(s, template), template.Attributes);
						AddType(s, typeBuilder, template);
					}
					catch(Exception e)
					{
						LogError(e, "Failed to create type " + template.FullName);
					}
				}
			}
		}

        /// <summary>
        /// Builds the name a builder is defined with: the namespace prefix plus the template's full
        /// name, shortened for nested types and rewritten to the CLR generic form. With prefix
        /// "MyLib." and one argument, "Box~&lt;T&gt;" becomes "MyLib.Box&lt;T&gt;" and then
        /// "MyLib.Box`1".
        /// </summary>
        static string GetRelativeName(State s, TypeTemplate tempalte)
        {            
            string name = s.Namespace + tempalte.FullName;

            // Nested types are defined through their declaring builder, so the declaring name and
            // the separator after it are stripped: "Lib.Outer+Inner" with declaring "Outer" gives
            // "Inner". This comes first, so a type nested in a generic one, "Outer~<T>.Inner~<T>",
            // is cut to "Inner~<T>" before the generic form below.
            if (tempalte.IsNested && !String.IsNullOrEmpty(tempalte.DeclaringTypeName))
            {
                string declaringTypeName = s.Namespace + tempalte.DeclaringTypeName;
                if (name.StartsWith(declaringTypeName))
                {
                    name = name.Remove(0, declaringTypeName.Length + 1);
                }
            }

            if (tempalte.IsGenericImpl || tempalte.IsGenericImplPartial || tempalte.IsGenericType)
            {
                name = name.Replace("~", String.Empty);
                int index = name.IndexOf('<');
                if (index >= 0)
                {
                    // Everything from the first '<' is cut and replaced by a backtick and the
                    // argument count, the arity suffix the CLR uses in generic type names.
                    name = name.Remove(index);
                    name += "`";
                    name += tempalte.GenericArguments.Count;
                }
            }

            return name;
        }

        /// <summary>
        /// The first loop sets the parent of each generic type definition built here; the second
        /// closes generic definitions over concrete arguments for each generic implementation that
        /// has no type yet.
        /// </summary>
        static void ImplementGenerics(State s)
        {
			//first do types that have no implementations (ex List<string>. stringList is a generic type but has no template)
			foreach(TypeTemplate template in s.Types)
			{
				if (template.DynamicType == null) continue;
				if (!template.IsGenericType) continue; 
                TypeBuilder builder = template.DynamicType as TypeBuilder;
				if (builder == null) continue;

                //make sure our base exists and is also setup as much as we can
                TypeTemplate baseTemplate = s.FindType(template.BaseTypeName);
                // When the direct base is a partial implementation, its argument list is used
                // because it maps this type's parameters onto the base definition's; the loop then
                // walks past any chain of partial implementations to the definition.
                TypeTemplate argSource = (baseTemplate != null && baseTemplate.IsGenericImplPartial) ? baseTemplate : template;
                while (baseTemplate != null  && baseTemplate.IsGenericImplPartial)
                {
                    baseTemplate = s.FindType(baseTemplate.BaseTypeName);
                }

				if (baseTemplate != null)
                {
					if (baseTemplate.IsGenericType)
					{
						List<Type> args = new List<Type>();
						// Each argument is resolved in turn: this type's own parameter whose name
						// equals the argument's alias, then a graph type named by the argument,
						// else the argument's own DynamicType. For Derived<U> over a partial base
						// whose argument is aliased "U", the entry is Derived's parameter builder
						// U.
						foreach (GenericArgTemplate arg in argSource.GenericArguments)
						{
							GenericArgTemplate ownArg = template.GenericArguments.Find(x => x.ArgName == arg.AliasName);
							if (arg.DynamicType == null && ownArg != null)
							{
								args.Add(ownArg.DynamicType);
							}
							else if (arg.DynamicType == null && !string.IsNullOrEmpty(arg.TypeName) && s.FindType(arg.TypeName) != null)
							{
								args.Add(s.FindType(arg.TypeName).DynamicType);
							}
							else
							{
								args.Add(arg.DynamicType);
							}
						}

						// Parent is only set when the argument count matches the base definition;
						// a failure to build the parent is logged.
						try
						{
							if (baseTemplate.DynamicType.GetGenericArguments().Length == args.Count)
							{
								builder.SetParent(baseTemplate.DynamicType.MakeGenericType(args.ToArray()));
							}
						}
						catch (Exception e)
						{
							LogError(e, "Failed to set type " + template.FullName + " parent to " + baseTemplate.FullName);
						}
					}
					else
					{
						builder.SetParent(baseTemplate.DynamicType);
					}
                }                
			}

			//now make all the remaining types. These are later impls of Test<T> -> Test<string>. By this point the definition has to be built as we can't built it ourselves
			foreach(TypeTemplate template in s.Types)
			{
				// Only implementations still without a type are handled; their definition must
				// already be a builder or existing type from CreateAllTypes.
				if (template.DynamicType != null) continue;
				if (!template.IsGenericImpl) continue; 

				TypeTemplate baseTemplate = s.FindType(template.BaseTypeName);
				while (baseTemplate != null && baseTemplate.IsGenericImplPartial)
				{
					baseTemplate = s.FindType(baseTemplate.BaseTypeName);
				}

				if (baseTemplate != null)
				{
					List<Type> args = new List<Type>();
					foreach(GenericArgTemplate arg in template.GenericArguments)
					{
						// An unresolved argument is looked up by name and the result cached on the
						// argument; if it still has no type the loop stops early, args ends
						// shorter than the argument list, and the count check below leaves the
						// implementation without a type.
						if (arg.DynamicType == null)
						{
                            TypeTemplate argTemplate = s.FindType(arg.TypeName);
							if (argTemplate == null || argTemplate.DynamicType == null)
							{
								break;
							}
							arg.DynamicType = argTemplate.DynamicType;
						}
                        args.Add(arg.DynamicType);
					}

					if (template.GenericArguments.Count == args.Count)
					{                        
						template.DynamicType = baseTemplate.DynamicType.MakeGenericType(args.ToArray());
					}
				}
			}
        }


        /// <summary>
        /// Sets the base type and interfaces of each type built here that is not flagged IsGeneric;
        /// existing and constructed types are skipped because only a TypeBuilder accepts a parent.
        /// </summary>
        static void HookupInheritance(State s)
        {
            foreach (TypeTemplate template in s.Types)
            {
                if (template.DynamicType == null || template.IsGeneric) continue;
                TypeBuilder typeBuilder = template.DynamicType as TypeBuilder;
                if (typeBuilder == null) continue;

                TypeTemplate baseTemplate = s.FindType(template.BaseTypeName);
                if (baseTemplate != null)
                {
                    try
                    {
                        typeBuilder.SetParent(baseTemplate.DynamicType);
                    }
                    catch (Exception e)
                    {
                        LogError(e, "Failed to set type " + template.FullName + " parent to " + baseTemplate.FullName);
                    }
                }

                // Interface names not found in the graph are skipped without a log entry.
                foreach (string name in template.Interfaces)
                {
                    TypeTemplate interfaceTemplate = s.FindType(name);
                    if (interfaceTemplate != null)
                    {
                        typeBuilder.AddInterfaceImplementation(interfaceTemplate.DynamicType);
                    }
                }
            }
        }

		/// <summary>
		/// For an array template BaseTypeName names the element type; the array type is made only
		/// when that element is a builder from this assembly, otherwise the array template keeps a
		/// null DynamicType.
		/// </summary>
		static void HookupArrays(State s)
		{
			foreach(TypeTemplate template in s.Types)
			{
				if (!template.IsArray) continue;
				TypeTemplate baseTemplate = s.FindType(template.BaseTypeName);
				if (baseTemplate == null) continue;
				TypeBuilder builder = baseTemplate.DynamicType as TypeBuilder;
				if (builder == null) continue;
				template.DynamicType = builder.MakeArrayType();
			}
		}
        

		/// <summary>
		/// Records the builder, defines generic parameters, defines nested types recursively
		/// through this builder, and gives each non-interface a public parameterless constructor.
		/// </summary>
		static void AddType(State s, TypeBuilder typeBuilder, TypeTemplate template)
		{
			template.DynamicType = typeBuilder;

			if (template.IsGenericType)
			{
				List<string> argNames = new List<string>();
				foreach(GenericArgTemplate arg in template.GenericArguments)
				{
					argNames.Add(arg.ArgName);
				}
				// Parameters are defined in the template's argument order, so genericBuilders[i]
				// belongs to GenericArguments[i]; ImplementGenerics and BindMembers later reach
				// them through each argument's DynamicType.
				GenericTypeParameterBuilder[] genericBuilders = typeBuilder.DefineGenericParameters(argNames.ToArray());
				for(int i = 0; i < template.GenericArguments.Count; i++)
				{
					template.GenericArguments[i].DynamicType = genericBuilders[i];
				}
			}

			foreach(string name in template.NestedTypes)
			{
				TypeTemplate nestedTemplate = s.FindType(name);
				if (nestedTemplate == null) continue; 
				if (nestedTemplate.IsGenericImpl || nestedTemplate.IsGenericImplPartial)
				{
					continue;
				}
				else if (nestedTemplate.IsEnum)
                {
					// A nested enum is made through DefineNestedType as a sealed type deriving
					// from Enum; the TypeBuilder overload of AddEnum then adds the fields that
					// make it an enum.
					TypeBuilder enumBuidler = typeBuilder.DefineNestedType(GetRelativeName(s, nestedTemplate), TypeAttributes.NestedPublic|TypeAttributes.Sealed, typeof(Enum));
                    AddEnum(s, enumBuidler, nestedTemplate);
                }
				else
				{
					// The visibility bits are cleared and NestedPublic set, so every nested
					// type becomes public.
					TypeBuilder nestedBuilder = typeBuilder.DefineNestedType(GetRelativeName(s, nestedTemplate), (nestedTemplate.Attributes & ~TypeAttributes.VisibilityMask)|TypeAttributes.NestedPublic);
					AddType(s, nestedBuilder, nestedTemplate);
				}
			}

			// Interfaces cannot have instance constructors, so they get none and their DynamicCTor
			// stays null.
			if (!template.IsInterface)
			{
				// PrivateScope is zero, so the constructor is just public and its body a lone ret;
				// it is stored as DynamicCTor, the constructor BuildAttribs uses for attribute
				// types built here.
				ConstructorBuilder ctorBuilder = typeBuilder.DefineConstructor(MethodAttributes.PrivateScope|MethodAttributes.Public, CallingConventions.Standard, new Type[0]);
				ILGenerator il = ctorBuilder.GetILGenerator();
				il.Emit(OpCodes.Ret);

				template.DynamicCTor = ctorBuilder;
			}
		}

		/// <summary>
		/// Each name and int value of the template becomes a literal of the enum.
		/// </summary>
		static void AddEnum(State s, EnumBuilder enumBuilder, TypeTemplate template)
		{
			template.DynamicType = enumBuilder;
			foreach(KeyValuePair<string, int> pair in template.EnumValues)
			{
				enumBuilder.DefineLiteral(pair.Key, pair.Value);
			}
		}

		static void AddEnum(State s, TypeBuilder enumBuilder, TypeTemplate template)
		{
			template.DynamicType = enumBuilder;
			// The instance field value__ marked SpecialName gives the enum its int underlying
			// type; each value then becomes a public static literal field of the enum's own type
			// carrying its constant.
			enumBuilder.DefineField("value__", typeof(int), FieldAttributes.Private|FieldAttributes.SpecialName);
			foreach(KeyValuePair<string, int> pair in template.EnumValues)
			{
				FieldBuilder field = enumBuilder.DefineField(pair.Key, enumBuilder, FieldAttributes.Public|FieldAttributes.Static|FieldAttributes.Literal);
				field.SetConstant(pair.Value);
			}
		}

		/// <summary>
		/// Applies type-level attributes for every template; BindCustomAttributes skips those that
		/// are not builders from this assembly.
		/// </summary>
		static void BindClassAttributes(State s)
		{
			foreach(TypeTemplate template in s.Types)
			{
				BindCustomAttributes(s, template);
			}
		}

		//binds type attributes
		static void BindCustomAttributes(State s, TypeTemplate template)
		{
			if (template.CustomAttributes.Count == 0) return;
			if (template.IsGenericImpl || template.IsGenericImplPartial) return;
			TypeBuilder typeBuilder = template.DynamicType as TypeBuilder;
			if (typeBuilder == null) return;

			// typeBuilder.SetCustomAttribute is passed as the blob setter, so attributes encoded
			// by hand are applied inside BuildAttribs and only the returned builders are applied
			// here.
			foreach (CustomAttributeBuilder builder in BuildAttribs(s, template.FullName, template.CustomAttributes, typeBuilder.SetCustomAttribute))
			{                
				try
				{
					typeBuilder.SetCustomAttribute(builder);
				}
				catch (Exception e)
				{
					LogError(e, "Failed to add attribute of type " + builder.ToString() + " to " + template.FullName);
				}
			}
		}

        // a_setBlob sets an attribute given as its encoded blob, for the attributes BuildAttribs cannot put into a builder.
        static List<CustomAttributeBuilder> BuildAttribs(State s, string parentName, List<AttributeTemplate> customAttributes, Action<ConstructorInfo, byte[]> a_setBlob)
        {
            List<CustomAttributeBuilder> result = new List<CustomAttributeBuilder>();
            foreach (AttributeTemplate attrib in customAttributes)
            {
                TypeTemplate attribTemplate = s.FindType(attrib.TypeName);
                if (attribTemplate == null || attribTemplate.DynamicType == null) continue; //this is purposeful. Some files reference Unity attributes which never get backed up.
                // Fields of an attribute type built here are bound first so named arguments
                // resolve regardless of type order.
                if (attribTemplate.DynamicType is TypeBuilder) BindMembers(s, attribTemplate);

                List<FieldInfo> fieldInfos = new List<FieldInfo>();
                List<object> fieldConstructorArgs = new List<object>();
                // Named values are matched by name against the attribute type's members; a value
                // whose member is missing or never got a field is dropped silently.
                foreach (KeyValuePair<string, object> field in attrib.MemberValues)
                {
                    MemberTemplate member = attribTemplate.Members.Find(x => x.Name == field.Key);
                    if (member != null && member.DynamicInfo != null)
                    {
                        fieldInfos.Add(member.DynamicInfo);
                        fieldConstructorArgs.Add(field.Value);
                    }
                }

                try
                {
                    ConstructorInfo cTor = null;
                    // External attributes use their recorded constructor; attribute types built
                    // here use the parameterless constructor from AddType, and when cTor is null
                    // the attribute is not built at all.
                    if (attrib.IsExternal)
                    {
                        cTor = attrib.CTorInfo;
                    }
                    else
                    {
                        cTor = attribTemplate.DynamicCTor;
                    }

                    // A persisted assembly's enum builder has no type code, so CustomAttributeBuilder takes no value
                    // for a field of an enum built here (PropertyFlagsAttribute.m_nFlags): such an attribute is encoded here.
                    if (cTor != null && fieldInfos.Exists(x => x.FieldType.IsEnum && Type.GetTypeCode(x.FieldType) == TypeCode.Object))
                    {
                        // The blob carries only the named fields, so CTorArgs are not encoded on
                        // this path.
                        a_setBlob(cTor, EncodeNamedFields(fieldInfos, fieldConstructorArgs));
                    }
                    else if (cTor != null)
                    {
                        // A mismatch between constructor, arguments and fields throws here and is
                        // logged below, leaving the attribute out.
                        CustomAttributeBuilder builder = new CustomAttributeBuilder(cTor, attrib.CTorArgs.ToArray(), fieldInfos.ToArray(), fieldConstructorArgs.ToArray());
                        result.Add(builder);
                    }
                }
                catch (Exception e)
                {
                    LogError(e, "Failed to create attribute of type " + attribTemplate.FullName + " for " + parentName);
                }
            }
            return result;
        }

		// The blob of an attribute built with no constructor arguments: each named field with its enum or primitive value.
		static byte[] EncodeNamedFields(List<FieldInfo> a_fields, List<object> a_values)
		{
			// CustomAttributeSignature writes the blob prolog and hands out encoders for fixed and
			// named arguments; no fixed argument is written, only the count of named ones.
			BlobBuilder blob = new BlobBuilder();
			new BlobEncoder(blob).CustomAttributeSignature(out FixedArgumentsEncoder fixedArgs, out CustomAttributeNamedArgumentsEncoder namedArgs);
			NamedArgumentsEncoder args = namedArgs.Count(a_fields.Count);
			for (int i = 0; i < a_fields.Count; i++)
			{
				// Passing true marks each named argument as a field rather than a property.
				args.AddArgument(true, out NamedArgumentTypeEncoder type, out NameEncoder name, out LiteralEncoder literal);
				Type fieldType = a_fields[i].FieldType;
				// Enums are written by full type name and strings as strings; for primitives
				// TypeCode is one above the serialization code, so Int32 with TypeCode 9 is
				// written as code 8 and Boolean 3 as 2.
				if (fieldType.IsEnum)
					type.ScalarType().Enum(fieldType.FullName);
				else if (fieldType == typeof(string))
					type.ScalarType().String();
				else
					type.ScalarType().PrimitiveType((PrimitiveSerializationTypeCode)(Type.GetTypeCode(fieldType) - 1));
				name.Name(a_fields[i].Name);
				literal.Scalar().Constant(a_values[i]);
			}
			return blob.ToArray();
		}

		/// <summary>
		/// Runs after inheritance and arrays are in place so that array and generic field types
		/// resolve.
		/// </summary>
		static void BindAllMembers(State s)
		{
			foreach(TypeTemplate template in s.Types)
			{
				BindMembers(s, template);
			}
		}

        /// <summary>
        /// Defines each member of a builder from this assembly as a public field; members already
        /// bound are skipped, so calls from BuildAttribs and BindAllMembers on the same type never
        /// define a field twice.
        /// </summary>
        static void BindMembers(State s, TypeTemplate template)
        {            
            if (template.DynamicType == null) return;
			if (template.IsEnum) return;
            TypeBuilder typeBuilder = template.DynamicType as TypeBuilder;
            if (typeBuilder == null) return;

            foreach (MemberTemplate member in template.Members)
            {
                if (member.DynamicInfo != null) continue;
                //add to fields
                GenericArgTemplate memberArg = template.GenericArguments.Find(x => x.ArgName == member.TypeName);
                FieldBuilder fieldBuilder = null;
                if (memberArg != null) //generic type
                {
                    if (memberArg.DynamicType != null) //it's possible we are calling a parent generic which does not have a typeBuilder
                    {
                        fieldBuilder = typeBuilder.DefineField(member.Name, memberArg.DynamicType, FieldAttributes.Public);
                    }
                }
                else
                {
                    TypeTemplate memberTemplate = s.FindType(member.TypeName);
                    if (memberTemplate != null && memberTemplate.DynamicType != null)
                    {
                        fieldBuilder = typeBuilder.DefineField(member.Name, memberTemplate.DynamicType, FieldAttributes.Public);
                    }
                    else if (memberTemplate != null && memberTemplate.IsGenericImplPartial) //generic implementation (ex List<string>)
                    {
                        TypeTemplate memberBaseTemplate = s.FindType(memberTemplate.BaseTypeName);
                        if (memberBaseTemplate != null && memberBaseTemplate.DynamicType != null)
                        {
                            List<Type> argTypes = new List<Type>();
                            foreach (GenericArgTemplate arg in memberTemplate.GenericArguments)
                            {
                                if (arg.DynamicType != null) //we're the ones creating the type, generally caused by us including a base class we don't own
                                {
                                    argTypes.Add(arg.DynamicType);
                                }
                                else //this type we own, and so should be initialized. 
                                {
                                    GenericArgTemplate potentialArg = template.GenericArguments.Find(x => x.ArgName == arg.AliasName);
                                    if (potentialArg != null && potentialArg.DynamicType != null)
                                    {
                                        argTypes.Add(potentialArg.DynamicType);
                                    }
                                }
                            }

                            // If any argument could not be mapped the counts differ and no field
                            // is defined.
                            if (memberTemplate.GenericArguments.Count == argTypes.Count)
                            {
                                Type impl = memberBaseTemplate.DynamicType.MakeGenericType(argTypes.ToArray());
                                if (impl != null)
                                {
                                    fieldBuilder = typeBuilder.DefineField(member.Name, impl, FieldAttributes.Public);
                                }
                            }
                        }
                    }
                }
                
                // A member whose type cannot be resolved gets no field and stays unbound, so
                // attribute values naming it are later dropped.
                if (fieldBuilder != null)
                {
                    member.DynamicInfo = fieldBuilder;
                    if (member.DefaultValue != null)
                    {
                        fieldBuilder.SetConstant(member.DefaultValue);
                    }

                    // Qualified name used in log messages for this field's attributes.
                    string name = template.FullName + "." + member.Name;
                    foreach (CustomAttributeBuilder builder in BuildAttribs(s, name, member.CustomAttributes, fieldBuilder.SetCustomAttribute))
                    {
                        try
                        {
                            fieldBuilder.SetCustomAttribute(builder);
                        }
                        catch (Exception e)
                        {
                            LogError(e, "Failed to add attribute of type " + builder.ToString() + " to " + name);
                        }
                    }
                }
            }
        }

		static void Finalize(State s)
		{
			foreach(TypeTemplate template in s.Types)
			{
				Finalize(s, template);
			}
		}

		/// <summary>
		/// Partial implementations are skipped; builders and enum builders are replaced by their
		/// created types, while existing, constructed and array types stay as they are. A failure
		/// is logged and the builder stays in DynamicType.
		/// </summary>
		static void Finalize(State s, TypeTemplate template)
		{
			if (template.IsGenericImplPartial) return;

			try
			{
                TypeBuilder typeBuilder = template.DynamicType as TypeBuilder;
                if (typeBuilder != null)
                {
                    template.DynamicType = typeBuilder.CreateType();
                }
                else
                {
                    EnumBuilder enumBuilder = template.DynamicType as EnumBuilder;
                    if (enumBuilder != null)
                    {
                        template.DynamicType = enumBuilder.CreateType();
                    }
                }
			}
			catch(Exception e)
			{
				LogError(e, "Failed to create type " + template.FullName);
			}
        }
		
        /// <summary>
        /// Prints the message, then the exception text when one is given; e may be null.
        /// </summary>
        static void LogError(Exception e, string error)
        {
            Console.WriteLine(error);
			if (e != null)
			{
				Console.WriteLine(e.ToString());
			}
        }

        /// <summary>
        /// Shared by every pass: the name parts from Write, the graph used for lookups and the
        /// templates each pass walks in list order.
        /// </summary>
        class State
        {
            public string BaseName;
			public string Namespace;

            public TypeGraph Graph;
            public List<TypeTemplate> Types;

            /// <summary>
            /// Callers treat a null result as a type that is not in the graph.
            /// </summary>
            public TypeTemplate FindType(string a_name)
            {
                return Graph.Find(a_name);
            }
        }
    }
}
