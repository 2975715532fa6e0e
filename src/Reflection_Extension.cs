/*
 * Caches the AppDomain's assembly list and each assembly's type list, and drops both once they
 * have gone unused for CACHE_EXPIRE_SECONDS of real time. Every cache read stamps sm_lastActive,
 * and a coroutine run through Runnable polls each frame until that stamp is old enough, then
 * clears. The first timer starts from the first Runnable update; after a clear, sm_canStartTimer
 * lets later cache fills start their own timer.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

public static class Reflection_Extension {
	public const float CACHE_EXPIRE_SECONDS = 10.0f;

	static Assembly[] sm_assemblies;
	static Dictionary<string, System.Type[]> sm_types;
	static float sm_lastActive;
	static bool sm_canStartTimer;

	static Reflection_Extension() {
		Runnable.OnUpdate += RunnableOnOnUpdate;
	}

	public static Assembly[] GetCachedAssemblies(this System.AppDomain a_appDomain) {
		if (sm_assemblies == null) {
			sm_assemblies = a_appDomain.GetAssemblies();
			StartCleanUpTimer(sm_canStartTimer);
		}

		sm_lastActive = Time.realtimeSinceStartup;
		return sm_assemblies;
	}

	public static Type[] GetCachedTypes(this Assembly a_assembly) {
		if (sm_types == null) {
			sm_types = new Dictionary<string, System.Type[]>();
		}

		Type[] types;
		// Types are keyed by assembly full name.
		if (!sm_types.TryGetValue(a_assembly.FullName, out types)) {
			Type[] newTypes = a_assembly.GetTypes();
			sm_types[a_assembly.FullName] = newTypes;
			types = newTypes;
			StartCleanUpTimer(sm_canStartTimer);
		}

		sm_lastActive = Time.realtimeSinceStartup;
		return types;
	}

	static void RunnableOnOnUpdate() {
		Runnable.OnUpdate -= RunnableOnOnUpdate;
		if (!Platform.Utility.MonoSingleton<Runnable>.ShuttingDown) {
			StartCleanUpTimer(true);
		}
	}

	static void StartCleanUpTimer(bool a_okToStart) {
		if (a_okToStart && !Singleton<Runnable>.Initializing) {
			Runnable.Run(TimeOut(), "Reflection_Extension");
		}
	}

	static IEnumerator TimeOut() {
		try {
			do {
				// The loop continues while now minus 10 is below the last access, so with
				// sm_lastActive at 5, clearing happens on the first frame at or after 15 seconds.
				yield return null;
			} while(Time.realtimeSinceStartup - CACHE_EXPIRE_SECONDS < sm_lastActive);
		} finally {
			// Sits in finally so the clear also runs if the iterator is disposed before the loop
			// ends.
			ClearCache();
		}
	}

	static void ClearCache() {
		sm_assemblies = null;
		sm_types = null;
		sm_canStartTimer = true;
	}
}
