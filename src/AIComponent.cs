/*
 * Declares two marker attributes, one for classes and one for fields, and an abstract
 * MonoBehaviour base that exposes its serialized name read-only.
 */
using System;
using UnityEngine;

[AttributeUsage(AttributeTargets.Class)]
public sealed class AICompData : Attribute {
    public AICompData() {
    }
}

[AttributeUsage(AttributeTargets.Field)]
public sealed class AICompField : Attribute {
    public AICompField() {
    }
}

public abstract class AIComponent : MonoBehaviour {
    [SerializeField]
    private string _name;

    public string Name { get { return _name; } }
}
