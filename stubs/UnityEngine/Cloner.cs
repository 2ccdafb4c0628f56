// Part of the engine stand-in: copies objects for Instantiate. A game object tree is copied with its
// components and their serialized fields; references inside the tree point at the copies.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    internal static class Cloner
    {
        /// <summary>The copy is placed (parent, then place) before it wakes, as the engine places it.</summary>
        internal static Object Clone(Object original, Transform parent, Action<Transform> place = null)
        {
            if (ReferenceEquals(original, null)) throw new ArgumentException("The Object you want to instantiate is null.");
            GameObject source = original as GameObject ?? (original as Component)?.gameObject;
            if (source == null) return CloneAsset(original);
            Dictionary<object, object> map = new Dictionary<object, object>();
            GameObject copy;
            Engine.suspendLifecycle++;
            try
            {
                copy = CopyTree(source, map);
                foreach (var pair in new List<KeyValuePair<object, object>>(map))
                    if (pair.Key is Component c && !(c is Transform)) CopyFields(c, pair.Value, map, typeof(Component));
            }
            finally { Engine.suspendLifecycle--; }
            copy.name = source.name + "(Clone)";
            if (parent != null) copy.transform.SetParent(parent, false);
            place?.Invoke(copy.transform);
            Engine.Introduce(copy);
            return (Object)map[original];
        }

        static GameObject CopyTree(GameObject source, Dictionary<object, object> map)
        {
            GameObject go = new GameObject(source.name);
            map[source] = go;
            map[source.transform] = go.transform;
            go.layer = source.layer;
            go.tag = source.tag;
            if (!source.activeSelf) go.SetActive(false);
            Transform st = source.transform, t = go.transform;
            t.localPosition = st.localPosition;
            t.localRotation = st.localRotation;
            t.localScale = st.localScale;
            foreach (Component c in source.components)
            {
                if (c is Transform || c.destroyed) continue;
                Component nc = (Component)Activator.CreateInstance(c.GetType(), true);
                nc.Attach(go);
                go.components.Add(nc);
                if (c is Behaviour b) ((Behaviour)nc).enabledRaw = b.enabled;
                map[c] = nc;
            }
            for (int i = 0; i < st.childCount; i++)
                CopyTree(st.GetChild(i).gameObject, map).transform.SetParent(t, false);
            return go;
        }

        static Object CloneAsset(Object original)
        {
            Object copy;
            if (original is ScriptableObject)
            {
                copy = (Object)Activator.CreateInstance(original.GetType(), true);
                CopyFields(original, copy, new Dictionary<object, object>(), typeof(ScriptableObject));
                Engine.Call(copy, "Awake", null);
                Engine.Call(copy, "OnEnable", null);
            }
            else copy = original is ICopyable c ? (Object)c.Copy() : original.ShallowCopy();
            copy.name = original.name + "(Clone)";
            return copy;
        }

        /// <summary>True for the fields the engine serializes: public or [SerializeField], not static, readonly or [NonSerialized].</summary>
        internal static bool IsSerialized(FieldInfo f)
        {
            if (f.IsStatic || f.IsInitOnly || f.IsNotSerialized || f.IsLiteral) return false;
            if (typeof(Delegate).IsAssignableFrom(f.FieldType)) return false;
            return f.IsPublic || f.IsDefined(typeof(SerializeField), true);
        }

        internal static IEnumerable<FieldInfo> SerializedFields(Type type, Type stopAt)
        {
            for (Type t = type; t != null && t != stopAt && t != typeof(object); t = t.BaseType)
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    // A script's lifecycle flags stay with the original: a copy wakes and starts anew.
                    if (IsSerialized(f) || (t.Namespace == "UnityEngine" && t != typeof(MonoBehaviour) && !f.IsStatic && !f.IsInitOnly)) yield return f;
        }

        static void CopyFields(object from, object to, Dictionary<object, object> map, Type stopAt)
        {
            foreach (FieldInfo f in SerializedFields(from.GetType(), stopAt))
                f.SetValue(to, CopyValue(f.GetValue(from), map));
        }

        static object CopyValue(object value, Dictionary<object, object> map)
        {
            if (value == null) return null;
            if (value is Object o) return map.TryGetValue(o, out object mapped) ? mapped : o;
            Type type = value.GetType();
            if (type.IsPrimitive || type.IsEnum || value is string || value is Delegate) return value;
            if (value is Array array)
            {
                Array copy = Array.CreateInstance(type.GetElementType(), array.Length);
                for (int i = 0; i < array.Length; i++) copy.SetValue(CopyValue(array.GetValue(i), map), i);
                return copy;
            }
            if (value is IList list && type.IsGenericType)
            {
                IList copy = (IList)Activator.CreateInstance(type);
                foreach (object item in list) copy.Add(CopyValue(item, map));
                return copy;
            }
            if (type.IsValueType && type.Namespace == "UnityEngine") return value;
            // A public or [SerializeField] field holding an object of a class without
            // [Serializable] gets that same object, so the original and the copy share it. Unity
            // does not serialize such a field, so in Unity the copy keeps whatever value its own
            // construction gave.
            if (!type.IsValueType && !type.IsSerializable) return value;
            object result = type.IsValueType ? value : Serialized.NewInstance(type);
            foreach (FieldInfo f in SerializedFields(type, null)) f.SetValue(result, CopyValue(f.GetValue(value), map));
            return result;
        }
    }

    /// <summary>An engine asset that copies itself for Instantiate.</summary>
    internal interface ICopyable { Object Copy(); }
}
