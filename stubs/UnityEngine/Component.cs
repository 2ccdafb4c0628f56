// Part of the engine stand-in: components and behaviours that hang on a game object.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Component : Object
    {
        GameObject _gameObject;

        internal void Attach(GameObject go) { _gameObject = go; }

        public GameObject gameObject { get { return _gameObject; } }

        public Transform transform { get { return _gameObject != null ? _gameObject.transform : null; } }

        public override string name { get { return _gameObject != null ? _gameObject.name : objectName; } set { if (_gameObject != null) _gameObject.name = value; else objectName = value; } }

        public string tag { get { return _gameObject.tag; } set { _gameObject.tag = value; } }

        public Component GetComponent(Type type) { return _gameObject.GetComponent(type); }

        public T GetComponent<T>() { return _gameObject.GetComponent<T>(); }

        public Component[] GetComponents(Type type) { return _gameObject.GetComponents(type); }

        public T[] GetComponents<T>() { return _gameObject.GetComponents<T>(); }

        public void GetComponents<T>(List<T> results) { _gameObject.GetComponents(results); }

        public T GetComponentInChildren<T>(bool includeInactive = false) { return _gameObject.GetComponentInChildren<T>(includeInactive); }

        public Component GetComponentInChildren(Type type) { return _gameObject.GetComponentInChildren(type); }

        public T[] GetComponentsInChildren<T>(bool includeInactive = false) { return _gameObject.GetComponentsInChildren<T>(includeInactive); }

        public Component[] GetComponentsInChildren(Type type, bool includeInactive = false) { return _gameObject.GetComponentsInChildren(type, includeInactive); }

        public T GetComponentInParent<T>() { return _gameObject.GetComponentInParent<T>(); }

        public T[] GetComponentsInParent<T>(bool includeInactive = false) { return _gameObject.GetComponentsInParent<T>(includeInactive); }

        public void SendMessage(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver) { _gameObject.SendMessage(methodName, value, options); }

        public void SendMessage(string methodName, SendMessageOptions options) { _gameObject.SendMessage(methodName, options); }

    }

    public class Behaviour : Component
    {
        bool _enabled = true;

        internal bool enabledRaw { set { _enabled = value; } }

        public bool enabled
        {
            get { return _enabled; }
            set
            {
                if (_enabled == value) return;
                _enabled = value;
                Engine.EnabledChanged(this);
            }
        }

        public bool isActiveAndEnabled { get { return _enabled && gameObject != null && gameObject.activeInHierarchy; } }
    }
}
