/*
 * Extension method comparing a Unity object against null.
 */
using System;
using UnityEngine;

public static class UnityEngineObjectExtension{
	public static bool IsNull(this UnityEngine.Object target){
		return target == null;
	}
}
