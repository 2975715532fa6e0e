/*
 * Extension form of Object.DontDestroyOnLoad, called only when a gate check passes, which here
 * always does.
 */
using UnityEngine;
using System;

public static class UnityObject_Extension {
	private static bool CanModifyDestroyOnLoad() {
		return true;
	}

	public static void DontDestroyOnLoad(this UnityEngine.Object a_object) {
		if (CanModifyDestroyOnLoad()) {
			UnityEngine.Object.DontDestroyOnLoad(a_object);
		}
	}
}
