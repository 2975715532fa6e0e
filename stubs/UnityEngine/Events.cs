// Stand-in for the Unity engine: UnityEngine.Events, UnityEvents holding the persistent calls of an asset (see AssetLoader) and runtime listeners.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine.Events
{
	public delegate void UnityAction();
	public delegate void UnityAction<T0>(T0 arg0);
	public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);

	[Serializable]
	public abstract partial class UnityEventBase
	{
		internal readonly List<Delegate> m_calls = new List<Delegate>();
		internal readonly List<PersistentCall> m_persistentCalls = new List<PersistentCall>();
		internal void Add(Delegate d) { m_calls.Add(d); }
		internal void Remove(Delegate d) { int i = m_calls.LastIndexOf(d); if (i >= 0) m_calls.RemoveAt(i); }
		internal Delegate[] Calls { get { return m_calls.ToArray(); } }

		/// <summary>Runs the persistent calls, before the runtime listeners; a call with no argument of its own gets the event's one.</summary>
		internal void InvokePersistent(object[] eventArgs)
		{
			foreach (PersistentCall pc in m_persistentCalls.ToArray()) pc.Invoke(eventArgs);
		}
	}

	/// <summary>A call stored in an asset: the named public method of a target object, with an optional argument.</summary>
	internal sealed class PersistentCall
	{
		internal Object m_target;
		internal string m_methodName;
		internal object m_argument;
		internal bool m_hasArgument;

		internal void Invoke(object[] eventArgs)
		{
			if (!Object.IsAlive(m_target)) return;
			object[] args = m_hasArgument ? new[] { m_argument } : eventArgs;
			object target = m_target;
			MethodInfo m = Find(target.GetType(), args.Length);
			// Unity calls the method recorded for the stored target, while this stub looks the
			// method up by name, tries the components of a GameObject target next, and then falls
			// back to an overload with no parameters.
			if (m == null && m_target is GameObject go)
				foreach (Component c in go.m_components)
					if (Object.IsAlive(c) && (m = Find(c.GetType(), args.Length)) != null) { target = c; break; }
			if (m == null) m = Find(target.GetType(), 0);
			if (m == null)
			{
				Debug.LogError("Persistent call: " + m_target.name + " has no public method " + m_methodName);
				return;
			}
			ParameterInfo[] ps = m.GetParameters();
			object[] pass = new object[ps.Length];
			for (int i = 0; i < ps.Length; i++) pass[i] = ConvertArg(args[i], ps[i].ParameterType);
			try { m.Invoke(target, pass); }
			catch (TargetInvocationException e) { Debug.LogException(e.InnerException); }
		}

		private MethodInfo Find(Type t, int paramCount)
		{
			foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public))
				if (m.Name == m_methodName && !m.IsGenericMethodDefinition && m.GetParameters().Length == paramCount) return m;
			return null;
		}

		private static object ConvertArg(object v, Type t)
		{
			if (v == null || t.IsInstanceOfType(v)) return v;
			if (t.IsEnum) return v is string s ? Enum.Parse(t, s) : Enum.ToObject(t, v);
			return Convert.ChangeType(v, t, System.Globalization.CultureInfo.InvariantCulture);
		}

		internal PersistentCall CopyFor(Object target) { return new PersistentCall { m_target = target, m_methodName = m_methodName, m_argument = m_argument, m_hasArgument = m_hasArgument }; }
	}

	[Serializable]
	public partial class UnityEvent : UnityEventBase
	{
		public void AddListener(UnityAction call) { Add(call); }
		public void RemoveListener(UnityAction call) { Remove(call); }
		public void Invoke() { InvokePersistent(new object[0]); foreach (UnityAction a in Calls) a(); }
	}

	[Serializable]
	public abstract partial class UnityEvent<T0> : UnityEventBase
	{
		public void AddListener(UnityAction<T0> call) { Add(call); }
		public void RemoveListener(UnityAction<T0> call) { Remove(call); }
		public void Invoke(T0 arg0) { InvokePersistent(new object[] { arg0 }); foreach (UnityAction<T0> a in Calls) a(arg0); }
	}
}
