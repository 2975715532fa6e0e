// Stand-in for the Unity engine: the Android Java bridge. A Java class is the .NET class of the same full name that
// the loaded assemblies (or those they reference) hold, as plug-ins bring their Java side along; calls go to its public
// methods by name (raw JNI calls through handles to the class, its methods and the strings), GetStatic reads its public
// static field, and the Java side calls back into an AndroidJavaProxy through Invoke. A class that nothing holds is
// inert, as on a desktop player (calls do nothing and give default values).
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.InteropServices;

namespace UnityEngine
{
	public partial struct jvalue
	{
		public bool z; public byte b; public char c; public short s; public int i; public long j; public float f; public double d; public IntPtr l;
	}

	public partial class AndroidJavaObject : IDisposable
	{
		/// <summary>The Java-side object (or, for a class, null with m_javaType set).</summary>
		internal object m_java;
		internal Type m_javaType;

		internal AndroidJavaObject() { }
		public void Call(string methodName, params object[] args) { Invoke(m_java, methodName, args); }
		public T Call<T>(string methodName, params object[] args) { return Result<T>(Invoke(m_java, methodName, args)); }
		public void CallStatic(string methodName, params object[] args) { Invoke(null, methodName, args); }
		public T CallStatic<T>(string methodName, params object[] args) { return Result<T>(Invoke(null, methodName, args)); }
		public T Get<T>(string fieldName) { return default(T); }
		public T GetStatic<T>(string fieldName)
		{
			FieldInfo field = m_javaType != null ? m_javaType.GetField(fieldName, BindingFlags.Public | BindingFlags.Static) : null;
			return field != null ? Result<T>(field.GetValue(null)) : default(T);
		}
		public IntPtr GetRawClass() { return AndroidJNI.NewRef(m_javaType); }
		public void Dispose() { }

		private object Invoke(object a_target, string a_method, object[] a_args)
		{
			Type type = a_target != null ? a_target.GetType() : m_javaType;
			if (type == null) return null;
			BindingFlags flags = BindingFlags.Public | (a_target != null ? BindingFlags.Instance : BindingFlags.Static);
			a_args = a_args ?? new object[0];
			foreach (MethodInfo method in type.GetMethods(flags))
				if (method.Name == a_method && method.GetParameters().Length == a_args.Length)
					return method.Invoke(a_target, a_args);
			throw new MissingMethodException(type.FullName, a_method);
		}

		private static T Result<T>(object a_result)
		{
			if (a_result == null) return default(T);
			if (typeof(T) == typeof(AndroidJavaObject) && !(a_result is AndroidJavaObject))
				return (T)(object)new AndroidJavaObject { m_java = a_result };
			return (T)a_result;
		}

		private static readonly Dictionary<string, Type> s_javaClasses = new Dictionary<string, Type>();

		/// <summary>The .NET class standing for the Java class, or null.</summary>
		internal static Type FindJavaClass(string a_className)
		{
			lock (s_javaClasses)
			{
				Type found;
				if (!s_javaClasses.TryGetValue(a_className, out found))
				{
					HashSet<string> seen = new HashSet<string>();
					Queue<Assembly> pending = new Queue<Assembly>(AppDomain.CurrentDomain.GetAssemblies());
					while (found == null && pending.Count > 0)
					{
						Assembly assembly = pending.Dequeue();
						if (!seen.Add(assembly.FullName)) continue;
						found = assembly.GetType(a_className, false);
						foreach (AssemblyName reference in assembly.GetReferencedAssemblies())
						{
							if (seen.Contains(reference.FullName) || reference.Name.StartsWith("System") || reference.Name.StartsWith("Microsoft")) continue;
							try { pending.Enqueue(Assembly.Load(reference)); }
							catch (Exception) { seen.Add(reference.FullName); }
						}
					}
					s_javaClasses[a_className] = found;
				}
				return found;
			}
		}
	}

	public partial class AndroidJavaClass : AndroidJavaObject
	{
		public AndroidJavaClass(string className) { m_javaType = FindJavaClass(className); }
	}

	public partial class AndroidJavaProxy
	{
		public AndroidJavaProxy(string javaInterface) { }

		/// <summary>The Java side calls the interface method of this name on the proxy.</summary>
		public virtual AndroidJavaObject Invoke(string methodName, object[] args)
		{
			args = args ?? new object[0];
			foreach (MethodInfo method in GetType().GetMethods(BindingFlags.Public | BindingFlags.Instance))
				if (method.Name == methodName && method.GetParameters().Length == args.Length)
				{
					object result = method.Invoke(this, args);
					return result == null ? null : result as AndroidJavaObject ?? new AndroidJavaObject { m_java = result };
				}
			throw new MissingMethodException(GetType().FullName, methodName);
		}
	}

	/// <summary>
	/// Raw JNI: a reference (class, method id, string) is a handle to the .NET object, and a static
	/// void call goes to the stand-in's method with the references' objects as arguments.
	/// </summary>
	public static partial class AndroidJNI
	{
		public static int AttachCurrentThread() { return 0; }
		public static int DetachCurrentThread() { return 0; }
		public static int PushLocalFrame(int capacity) { return 0; }
		public static IntPtr PopLocalFrame(IntPtr ptr) { return IntPtr.Zero; }
		public static IntPtr NewStringUTF(string bytes) { return NewRef(bytes); }
		public static IntPtr NewGlobalRef(IntPtr obj) { return NewRef(Target(obj)); }
		public static void DeleteGlobalRef(IntPtr obj) { if (obj != IntPtr.Zero) GCHandle.FromIntPtr(obj).Free(); }
		public static void DeleteLocalRef(IntPtr obj) { DeleteGlobalRef(obj); }

		public static void CallStaticVoidMethod(IntPtr clazz, IntPtr methodID, jvalue[] args)
		{
			MethodInfo method = Target(methodID) as MethodInfo;
			if (method == null) return;
			object[] values = new object[method.GetParameters().Length];
			for (int i = 0; i < values.Length; ++i) values[i] = Target(args[i].l);
			method.Invoke(null, values);
		}

		internal static IntPtr NewRef(object a_target) { return a_target == null ? IntPtr.Zero : GCHandle.ToIntPtr(GCHandle.Alloc(a_target)); }
		internal static object Target(IntPtr a_ref) { return a_ref == IntPtr.Zero ? null : GCHandle.FromIntPtr(a_ref).Target; }
	}

	public static partial class AndroidJNIHelper
	{
		/// <summary>The class's public method of that name and kind (static or not).</summary>
		public static IntPtr GetMethodID(IntPtr javaClass, string methodName, string signature, bool isStatic)
		{
			Type type = AndroidJNI.Target(javaClass) as Type;
			return type == null ? IntPtr.Zero : AndroidJNI.NewRef(type.GetMethod(methodName, BindingFlags.Public | (isStatic ? BindingFlags.Static : BindingFlags.Instance)));
		}
	}
}
