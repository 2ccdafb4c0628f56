/*
 * Marker attribute for classes; it holds no data, so only its presence on a class matters.
 */
using System;
using UnityEngine;

[AttributeUsage(AttributeTargets.Class)]
public sealed class PersistentScriptableObjectAttribute : Attribute {
	// Constructors
	public PersistentScriptableObjectAttribute () { }
}
