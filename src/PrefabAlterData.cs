/*
 * Stores per-target overrides in typed arrays and replays them onto a hierarchy. Each entry's
 * target string is split at its last '/' into a link name and a field name. ApplyData gathers the
 * PrefabAlterLink components under a root. Links whose Target is a Transform get a prefab child
 * instanced and placed from reserved object and vector entries, and links whose Target is a
 * GameObject can be renamed. All other links receive each typed store's values, written into their
 * fields by reflection. Instanced children are recorded in _instData so a later ApplyData can
 * reuse, replace or destroy them.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Reflection;

// data store for all prefab alter modifications

public class PrefabAlterData: MonoBehaviour {
	#pragma warning disable 169 // value never used
	/// <summary>
	/// Each store holds at most one entry per target string, which SetData enforces; entry order
	/// carries no meaning because RemoveData moves the last entry into the freed slot.
	/// </summary>
	[SerializeField]
	private	IntData[]      _intData = null;
	[SerializeField]
	private	FloatData[]    _floatData = null;
	[SerializeField]
	private	BoolData[]     _boolData = null;
	[SerializeField]
	private	VectorData[]   _vectorData = null;
	[SerializeField]
	private	StringData[]   _stringData = null;
	[SerializeField]
	private	ObjectData[]   _objectData = null;
	[SerializeField]
	private	ObjectArrayData[]   _objectArrayData = null;
	[SerializeField]
	private	StringArrayData[]   _stringArrayData = null;
	#pragma warning restore
	[SerializeField]
	private string		_idTag = null;

	/// <summary>
	/// One record per target Transform, pairing the prefab used with its live instance; it is
	/// serialized but hidden, so it is saved with the component.
	/// </summary>
	[HideInInspector]
	[SerializeField]
	private	List<InstData>	_instData = null; // instantiated prefabs

	//===================

	[Serializable]
	public abstract class Data {
		public string		target = null; // linkname.property
		/// <summary>
		/// Called by DoApplyData only after a link with the matching name was found and its Target
		/// is non-null; prop is the part of target after the last '/'.
		/// </summary>
		public abstract void Apply(PrefabAlterLink link, GameObject ownerRoot, string prop);

		public Data(string target) {
			this.target = target;
		}

		/// <summary>
		/// Shared by every instance and keyed by the target's type name plus the field name; null
		/// results are cached too, so a missing field is searched only once.
		/// </summary>
		private	static Dictionary<string,FieldInfo>	FieldLookup = new Dictionary<string, FieldInfo>();

		public void GetTarget(out string link, out string prop) {
			// Example: "Door/Hinge/angle" gives link "Door/Hinge" and prop "angle", so link names
			// may themselves contain slashes.
			int	idx = target.LastIndexOf('/');
			if (idx == -1) {
				Debug.LogWarning("not a valid path: "+ target);
				link = prop = string.Empty;
			} else {
				link = target.Substring(0, idx);
				prop = target.Substring(idx+1);
			}
		}

		// search for named field in type and all base classes
		protected static FieldInfo DoGetField(Type type, string prop) {
			// Type.GetField with NonPublic does not return private fields declared on base
			// classes, so each base type is tried in turn until the base of System.Object, null,
			// ends the walk.
			while (type != null) {
				FieldInfo	fi = type.GetField(prop, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
				if (fi != null)
					return fi;

				type = type.BaseType;
			}
			return null;
		}

		private static FieldInfo GetField(UnityEngine.Object tgt, string prop) {
			Type type = tgt.GetType();
			string	lookup = type.Name + "." + prop;

			FieldInfo	fi;
			if (FieldLookup.TryGetValue(lookup, out fi) == false) {
				fi = DoGetField(type, prop);
				FieldLookup.Add(lookup, fi);
			}
			return fi;
		}

		protected static void SetField<T>(UnityEngine.Object tgt, string prop, T value) {
			FieldInfo		field = GetField(tgt, prop);
			if (field != null) {
				// A field name not found on the target is skipped without a warning; a value whose
				// type cannot go into the field makes FieldInfo.SetValue throw.
				field.SetValue(tgt, value);
			}
		}
	}

	/// <summary>
	/// The int, float, bool, vector, string and string-array entries differ only in the value type;
	/// each Apply writes value as it stands into the field named prop on link.Target.
	/// </summary>
	[Serializable]
	public class IntData: Data {
		public int	value;

		public IntData(string target, int value) : base(target) {
			this.value = value;
		}

		public override void Apply(PrefabAlterLink link, GameObject ownerRoot, string prop) {
			SetField(link.Target, prop, value);
		}
	}

	[Serializable]
	public class FloatData: Data {
		public float	value;

		public FloatData(string target, float value) : base(target) {
			this.value = value;
		}

		public override void Apply(PrefabAlterLink link, GameObject ownerRoot, string prop) {
			SetField(link.Target, prop, value);
		}
	}

	[Serializable]
	public class BoolData: Data {
		public bool	value;

		public BoolData(string target, bool value) : base(target) {
			this.value = value;
		}

		public override void Apply(PrefabAlterLink link, GameObject ownerRoot, string prop) {
			SetField(link.Target, prop, value);
		}
	}

	[Serializable]
	public class VectorData: Data {
		public Vector3	value;

		public VectorData(string target, Vector3 value) : base(target) {
			this.value = value;
		}

		public override void Apply(PrefabAlterLink link, GameObject ownerRoot, string prop) {
			SetField(link.Target, prop, value);
		}
	}

	[Serializable]
	public class StringData: Data {
		public string	value;

		public StringData(string target, string value) : base(target) {
			this.value = value;
		}

		public override void Apply(PrefabAlterLink link, GameObject ownerRoot, string prop) {
			SetField(link.Target, prop, value);
		}
	}

	[Serializable]
	public class ObjectData: Data {
		public UnityEngine.Object	value;
		public bool					instance;

		public ObjectData(string target, UnityEngine.Object value, bool inst) : base(target) {
			this.value = value;
			this.instance = inst;
		}

		public static UnityEngine.Object GetRealObject(UnityEngine.Object value, GameObject ownerRoot, bool instance) {
			return value;
		}

		public override void Apply(PrefabAlterLink link, GameObject ownerRoot, string prop) {
			UnityEngine.Object	real = GetRealObject(value, ownerRoot, instance);
			if (real != null) {
				SetField(link.Target, prop, real);
			} else {
				// I don't know the type, but nobody should look at the type anyway
				// null is somewhat dangerous, but the alternative would be to unassign the value...
				SetField(link.Target, prop, (object)null);
			}
		}
	}

	[Serializable]
	public class ObjectArrayItem {
		public UnityEngine.Object	value;
		public bool					instance; // if true create an instance

		public ObjectArrayItem(UnityEngine.Object value, bool instance) {
			this.value = value;
			this.instance = instance;
		}
	}
	[Serializable]
	public class ObjectArrayData: Data {
		public ObjectArrayItem[]	value;

		public ObjectArrayData(string target, ObjectArrayItem[] value) : base(target) {
			this.value = value;
		}

		private bool HasInstance() {
			for (int i = value.Length-1;i >= 0; --i) {
				if (value[i].instance)
					return true;
			}
			return false;
		}

		/// <summary>
		/// An ObjectArrayItem[] is returned as the same array. Any other array becomes new items
		/// with instance false, and elements that are not UnityEngine.Object become null values;
		/// for example, a Material[] of three gives three items.
		/// </summary>
		public static ObjectArrayItem[] ConvertArray(object obj) {
			Array	arr = (Array)obj;
			if (arr is ObjectArrayItem[])
				return (ObjectArrayItem[])arr;
			ObjectArrayItem[]	conv = new ObjectArrayItem[arr.Length];
			for (int i = 0; i < arr.Length; ++i) {
				conv[i] = new ObjectArrayItem(arr.GetValue(i) as UnityEngine.Object, false);
			}
			return conv;
		}

		public override void Apply(PrefabAlterLink link, GameObject ownerRoot, string prop) {
			// The field is read uncached only to learn its declared array type, so the new array
			// is built with that element type, for example Transform[], instead of Object[], which
			// the field would refuse.
			FieldInfo	info = DoGetField(link.Target.GetType(), prop);
			if (info != null) {
				Type	elementType = info.FieldType.GetElementType();
				Array	items = Array.CreateInstance(elementType, value.Length);
				for (int i = 0; i < value.Length; ++i) {
					// Each stored object must fit the element type, since Array.SetValue rejects
					// anything else.
					items.SetValue(ObjectData.GetRealObject(value[i].value, ownerRoot, value[i].instance), i);
				}
				SetField(link.Target, prop, items);
			} else {
				Debug.LogWarning(link.Target + " has no array field " + prop, ownerRoot);
			}
		}
	}

	[Serializable]
	public class StringArrayData: Data {
		public string[]	value;

		public StringArrayData(string target, string[] value) : base(target) {
			this.value = value;
		}

		public override void Apply(PrefabAlterLink link, GameObject ownerRoot, string prop) {
			SetField(link.Target, prop, value);
		}
	}

	[Serializable]
	public class InstData {
		/// <summary>
		/// tgt is the Transform the child hangs under, childPrefab the prefab it came from, and
		/// child the live instance.
		/// </summary>
		public Transform	tgt;
		public GameObject	childPrefab;
		public GameObject	child;

		public InstData(Transform tgt, GameObject childPrefab, GameObject child) {
			this.tgt = tgt;
			this.childPrefab = childPrefab;
			this.child = child;
		}
	}

	//===================
	public string IdTag {
		get { return _idTag; }
		set {
			_idTag = value;
			SetThisDirty();
		}
	}

	// find the index of the data for target
	private static int IndexOf<T>(T[] store, string name) where T: Data {
		// Linear scan with ordinal string equality; the first match wins, and it is the only match
		// while SetData keeps targets unique.
		for (int i = 0; i < store.Length; ++i) {
			if (store[i].target == name)
				return i;
		}
		return -1;
	}

	// assign data to the store, if target doesn't exist it will be allocated. if it does exist
	// the corresponding value will be set.
	private static void SetData<T>(ref T[] store, T data) where T: Data {
		// A null store is created holding just this entry.
		if (store == null) {
			store = new T[1];
			store[0] = data;
			return;
		} else {
			int		idx = IndexOf(store, data.target);
			if (idx != -1) {
				// The whole entry object is replaced, so a target never appears twice.
				store[idx] = data;
			} else {
				// Appending grows the array by one slot each time.
				Array.Resize(ref store, store.Length+1);
				store[store.Length-1] = data;
			}
		}
	}
	
	// remove data for given target. returns true if target existed
	private static bool RemoveData<T>(ref T[] store, string name) where T: Data {
		if (store == null)
			return false;

		int		idx = IndexOf(store, name);
		if (idx != -1) {
			// Swap-remove: removing A from [A,B,C] moves C into slot 0 and leaves [C,B].
			if (idx != store.Length-1)
				store[idx] = store[store.Length-1];
			Array.Resize(ref store, store.Length-1);
			return true;
		} else {
			return false;
		}
	}
	
	// returns data for given name. this is C# so this return null if the element is not in the store
	private static T GetData<T>(T[] store, string name) where T: Data {
		if (store == null)
			return null;

		int		idx = IndexOf(store, name);
		if (idx != -1)
			return store[idx];
		else
			return null;
	}

	// given the name of a property name add / set data

	public void SetIntData(string target, int value) {
		// Every Set call builds a fresh entry and replaces any older one for the same target; the
		// Get methods return false with a default value on a miss.
		SetData(ref _intData, new IntData(target, value));
	}

	public bool GetIntData(string target, out int value) {
		IntData		d = GetData(_intData, target);
		if (d != null) {
			value = d.value;
			return true;
		} else {
			value = 0;
			return false;
		}
	}

	public bool RemoveIntData(string target) {
		return RemoveData(ref _intData, target);
	}

	public void SetFloat(string target, float value) {
		SetData(ref _floatData, new FloatData(target, value));
	}

	public bool GetFloatData(string target, out float value) {
		FloatData		d = GetData(_floatData, target);
		if (d != null) {
			value = d.value;
			return true;
		} else {
			value = 0.0f;
			return false;
		}
	}

	public bool RemoveFloatData(string target) {
		return RemoveData(ref _floatData, target);
	}


	public void SetBoolData(string target, bool value) {
		SetData(ref _boolData, new BoolData(target, value));
	}

	public bool GetBoolData(string target, out bool value) {
		BoolData		d = GetData(_boolData, target);
		if (d != null) {
			value = d.value;
			return true;
		} else {
			value = false;
			return false;
		}
	}

	public bool RemoveBoolData(string target) {
		return RemoveData(ref _boolData, target);
	}


	public void SetVectorData(string target, Vector3 value) {
		SetData(ref _vectorData, new VectorData(target, value));
	}

	public bool GetVectorData(string target, out Vector3 value) {
		VectorData		d = GetData(_vectorData, target);
		if (d != null) {
			value = d.value;
			return true;
		} else {
			value = Vector3.zero;
			return false;
		}
	}

	public bool RemoveVectorData(string target) {
		return RemoveData(ref _vectorData, target);
	}


	public void SetStringData(string target, string value) {
		SetData(ref _stringData, new StringData(target, value));
	}

	public bool GetStringData(string target, out string value) {
		StringData		d = GetData(_stringData, target);
		if (d != null) {
			value = d.value;
			return true;
		} else {
			// A missing string entry yields string.Empty, not null.
			value = string.Empty;
			return false;
		}
	}

	public bool RemoveStringData(string target) {
		return RemoveData(ref _stringData, target);
	}


	public void SetObjectData(string target, UnityEngine.Object value, bool instance) {
		SetData(ref _objectData, new ObjectData(target, value, instance));
	}

	public bool GetObjectData(string target, out UnityEngine.Object value, out bool instance) {
		ObjectData		d = GetData(_objectData, target);
		if (d != null) {
			value = d.value;
			instance = d.instance;
			return true;
		} else {
			value = null;
			instance = false;
			return false;
		}
	}

	public bool RemoveObjectData(string target) {
		return RemoveData(ref _objectData, target);
	}


	public void SetObjectArrayData(string target, ObjectArrayItem[] value) {
		SetData(ref _objectArrayData, new ObjectArrayData(target, value));
	}

	public bool GetObjectArrayData(string target, out ObjectArrayItem[] value) {
		ObjectArrayData		d = GetData(_objectArrayData, target);
		if (d != null) {
			// The stored array itself is handed out, so changes the caller makes to it change the
			// stored entry.
			value = d.value;
			return true;
		} else {
			value = null;
			return false;
		}
	}

	public bool RemoveObjectArrayData(string target) {
		return RemoveData(ref _objectArrayData, target);
	}


	public void SetStringArrayData(string target, string[] value) {
		SetData(ref _stringArrayData, new StringArrayData(target, value));
	}

	public bool GetStringArrayData(string target, out string[] value) {
		StringArrayData		d = GetData(_stringArrayData, target);
		if (d != null) {
			value = d.value;
			return true;
		} else {
			value = null;
			return false;
		}
	}

	public bool RemoveStringArrayData(string target) {
		return RemoveData(ref _stringArrayData, target);
	}

	//===================
	private static PrefabAlterLink GetLink(PrefabAlterLink[] links, string name) {
		// Scans from the end, so when several links share a name the last one in the array wins;
		// entries that ApplyData set to null are skipped.
		for (int i = links.Length-1; i >= 0; --i) {
			PrefabAlterLink	link = links[i];
			if (link != null && link.LinkName == name) {
				return link;
			}
		}
		return null;
	}

	private static void DoApplyData<T>(PrefabAlterData owner, GameObject ownerRoot, PrefabAlterLink[] links, T[] store) where T: Data {
		if (store == null)
			return;

		for (int i = 0; i < store.Length; ++i) {
			T		data = store[i];
			string	link, prop;
			data.GetTarget(out link, out prop);
			PrefabAlterLink		targetLink = GetLink(links, link);
			if (targetLink != null) {
				UnityEngine.Object	targetObj = targetLink.Target;
				// Links whose Target is unassigned or destroyed get nothing from this store.
				if (targetObj != null) {
					data.Apply(targetLink, ownerRoot, prop);
				}
			}
		}
	}

	//===================	
	private InstData GetInstData(Transform t) {
		if (_instData == null)
			return null;

		// Searches newest first, matching by Transform reference.
		for (int i = _instData.Count-1;i >= 0; --i) {
			if (_instData[i].tgt == t)
				return _instData[i];
		}

		return null;
	}

	//===================

	private void SetThisDirty() {
	}

	private void AddInst(InstData inst) {
		if (_instData == null) {
			_instData = new List<InstData>(1);
		}
		// Before adding, records whose target or child has been destroyed are dropped; Unity's ==
		// null also holds for destroyed objects.
		for (int i = _instData.Count-1; i >= 0; --i) {
			InstData		i2 = _instData[i];
			if (i2.tgt == null || i2.child == null) {
				_instData.RemoveAt(i);
			}
		}
		_instData.Add(inst);
		SetThisDirty();
	}

	private void RemInst(InstData inst) {
		if (_instData == null)
			return;

		if (_instData.Remove(inst))
			SetThisDirty();
	}


	// make a copy of prefab and attach it to target
	private static GameObject MakeChild(Transform parent, GameObject prefab, VectorData pos, VectorData rot, VectorData scale) {
		// The clone is parented after creation, then its local position, rotation and scale are
		// overwritten, each from the given entry or else from the prefab's own transform.
		GameObject	child = (GameObject)UnityEngine.Object.Instantiate(prefab);
		Transform	parentTrans = prefab.transform;
		Transform	trans = child.transform;
		trans.parent = parent as Transform;

		// init transformation
		// if any of the props is not assigned take value from prefab
		if (pos != null) {
			trans.localPosition = pos.value;			
		} else {
			trans.localPosition = parentTrans.localPosition;
		}

		if (rot != null) {
			// The rotation entry holds Euler angles in degrees.
			trans.localEulerAngles = rot.value;	
		} else {
			trans.localRotation = parentTrans.localRotation;
		}

		if (scale != null) {
			trans.localScale = scale.value;
		} else {
			trans.localScale = parentTrans.localScale;
		}

		return child;
	}

	// try to link a new child to the target
	// pos, rot or scale can be null for default
	// childprefab is a prefab, it is instantiated
	private void DoApplyTransform(PrefabAlterLink link, Transform trans) {
		// Child instancing is driven by reserved keys on the link name: "<link>/child" in the
		// object store, and "<link>/pos", "/rot" and "/scale" in the vector store.
		ObjectData	childPrefabData = GetData(_objectData, link.LinkName + "/child");
		InstData	existingChild = GetInstData(trans);

		VectorData	posData = GetData(_vectorData, link.LinkName + "/pos");
		VectorData	rotData = GetData(_vectorData, link.LinkName + "/rot");
		VectorData	scaleData = GetData(_vectorData, link.LinkName + "/scale");

		// prefab is specified
		if (childPrefabData != null && childPrefabData.value != null) {	
			if (existingChild != null) {
				// Rebuild when the instance is gone or the prefab changed; the old child is
				// destroyed only on a prefab change, because a missing child leaves nothing to
				// destroy.
				if (existingChild.child == null || existingChild.childPrefab != childPrefabData.value) {
					if (existingChild.childPrefab != childPrefabData.value) {
						DestroyImmediate(existingChild.child);
					}
					existingChild.child = MakeChild(trans, (GameObject)childPrefabData.value, posData, rotData, scaleData);
					existingChild.childPrefab = (GameObject)childPrefabData.value;
					SetThisDirty();
				} else {
					// Same prefab and a live child: only the transform values that have entries
					// are set, and the rest keep their current values.
					Transform	childTrans = existingChild.child.transform;
					if (posData != null)
						childTrans.localPosition = posData.value;
					if (rotData != null)
						childTrans.localEulerAngles = rotData.value;
					if (scaleData != null)
						childTrans.localScale = scaleData.value;
				}
			} else {
				// No record yet for this Transform, so instance the prefab and register it.
				GameObject	child = MakeChild(trans, (GameObject)childPrefabData.value, posData, rotData, scaleData);
				existingChild = new InstData(trans, (GameObject)childPrefabData.value, child);
				AddInst(existingChild);
			}
		} else {
			// prefab is null so remove instance
			if (existingChild != null) {
				if (existingChild.child != null)
					DestroyImmediate(existingChild.child);
				RemInst(existingChild);
			}
		}
	}

	private void DoApplyGameObject(PrefabAlterLink link, GameObject go) {
		// in general support any kind of data
		// some things are special like the name
		StringData	name = GetData(_stringData, link.LinkName + "/name");
		// Only "<link>/name" is handled for GameObject targets.
		if (name != null) {
			go.name = name.value;
		}
	}

	public void ApplyData(GameObject root, GameObject ownerRoot) {
		// Inactive children are included.
		PrefabAlterLink[]		links = root.GetComponentsInChildren<PrefabAlterLink>(true);

		// special case: target transform and gameobject
		for (int i = 0; i < links.Length; ++i) {
			PrefabAlterLink	link = links[i];
			Transform		t = link.Target as Transform;
			if (t != null) {
				// Clearing the slot keeps Transform and GameObject links out of the typed passes
				// below.
				links[i] = null;
				DoApplyTransform(link, t);
			} else {
				GameObject	go = link.Target as GameObject;
				if (go != null) {
					links[i] = null;
					DoApplyGameObject(link, go);
				}
			}
		}

		// Stores are applied in this fixed order, so if two stores name the same field of the same
		// link, the later store's value remains.
		DoApplyData(this, ownerRoot, links, _intData);
		DoApplyData(this, ownerRoot, links, _floatData);
		DoApplyData(this, ownerRoot, links, _boolData);
		DoApplyData(this, ownerRoot, links, _vectorData);
		DoApplyData(this, ownerRoot, links, _stringData);
		DoApplyData(this, ownerRoot, links, _objectData);
		DoApplyData(this, ownerRoot, links, _objectArrayData);
		DoApplyData(this, ownerRoot, links, _stringArrayData);
	}

}
