// Stand-in for the Unity engine: the Android Java bridge, inert as on a desktop player (no Java: calls do nothing and give default values).
using System;

namespace UnityEngine
{
	public partial struct jvalue
	{
		public bool z; public byte b; public char c; public short s; public int i; public long j; public float f; public double d; public IntPtr l;
	}

	public partial class AndroidJavaObject : IDisposable
	{
		internal AndroidJavaObject() { }
		public void Call(string methodName, params object[] args) { }
		public T Call<T>(string methodName, params object[] args) { return default(T); }
		public void CallStatic(string methodName, params object[] args) { }
		public T CallStatic<T>(string methodName, params object[] args) { return default(T); }
		public T Get<T>(string fieldName) { return default(T); }
		public T GetStatic<T>(string fieldName) { return default(T); }
		public IntPtr GetRawClass() { return IntPtr.Zero; }
		public void Dispose() { }
	}

	public partial class AndroidJavaClass : AndroidJavaObject
	{
		public AndroidJavaClass(string className) { }
	}

	public partial class AndroidJavaProxy
	{
		public AndroidJavaProxy(string javaInterface) { }
	}

	public static partial class AndroidJNI
	{
		public static int AttachCurrentThread() { return 0; }
		public static int DetachCurrentThread() { return 0; }
		public static int PushLocalFrame(int capacity) { return 0; }
		public static IntPtr PopLocalFrame(IntPtr ptr) { return IntPtr.Zero; }
		public static IntPtr NewStringUTF(string bytes) { return IntPtr.Zero; }
		public static IntPtr NewGlobalRef(IntPtr obj) { return IntPtr.Zero; }
		public static void DeleteGlobalRef(IntPtr obj) { }
		public static void DeleteLocalRef(IntPtr obj) { }
		public static void CallStaticVoidMethod(IntPtr clazz, IntPtr methodID, jvalue[] args) { }
	}

	public static partial class AndroidJNIHelper
	{
		public static IntPtr GetMethodID(IntPtr javaClass, string methodName, string signature, bool isStatic) { return IntPtr.Zero; }
	}
}
