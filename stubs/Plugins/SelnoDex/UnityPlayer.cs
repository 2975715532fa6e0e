// Stands in for the engine's Android Java class com.unity3d.player.UnityPlayer, whose static currentActivity is the running
// activity. The activity keeps the memory listeners registered with it (android.content.ComponentCallbacks2); this machine
// sends them no memory warnings.
using System.Collections.Generic;
using UnityEngine;

namespace com.unity3d.player
{
	public class UnityPlayer
	{
		public static readonly Activity currentActivity = new Activity();

		public class Activity
		{
			private readonly List<AndroidJavaProxy> m_componentCallbacks = new List<AndroidJavaProxy>();

			public void registerComponentCallbacks(AndroidJavaProxy a_callbacks) { m_componentCallbacks.Add(a_callbacks); }
		}
	}
}
