using UnityEngine;

/// <summary>
/// Var listener that changes the active state of game objects and components.
/// </summary>
[AddComponentMenu("Ittle 2/Entity/Var listeners/Var listener disable")]
public class VarListenerDisable : EntityVarListener {
	[SerializeField] MonoBehaviour[]	_compsToDisable;
	[SerializeField] MonoBehaviour[]	_compsToEnable;
	[SerializeField] GameObject[]		_objectsToDisable;
	[SerializeField] GameObject[]		_objectsToEnable;
	[SerializeField] string[]			_objRefsToDisable;
	[SerializeField] string[]			_objRefsToEnable;
	[SerializeField] bool				_updateOnActivate;
	[SerializeField] bool				_updateOnSpawn;

	private static void DoSetEnabled(MonoBehaviour comp, bool enable) {
		// Null entries are skipped, so empty slots in the inspector lists are harmless.
		if (comp != null)
			comp.enabled = enable;
	}

	private static void DoSetEnabled(GameObject obj, bool enable) {
		if (obj != null)
			obj.SetActive(enable);
	}

	/// <summary>
	/// Named references are resolved through the owner's ComponentMap, so this needs an owner and
	/// cannot be static.
	/// </summary>
	private void DoSetEnabled(string obj, bool enable) {
		owner.ComponentMap.SetDataEnabled(obj, enable);
	}

	/// <summary>
	/// Sets the enabled states of registered components and objects.
	/// </summary>
	/// <param name="enable">Provide <c>true</c> to enable, and <c>false</c> to disable.</param>
	private void SetEnabled(bool enable) {
		// Disable lists take the opposite state and run first. An item in both a disable and an
		// enable list therefore ends in the enable list's state. Every array must be non-null
		// because its Length is read.
		int i;
		for (i = _compsToDisable.Length - 1; i >= 0; i--) {
			DoSetEnabled(_compsToDisable[i], ! enable);
		}
		for (i = _objectsToDisable.Length - 1; i >= 0; i--) {
			DoSetEnabled(_objectsToDisable[i], ! enable);
		}
		for (i = _objRefsToDisable.Length - 1; i >= 0; i--) {
			DoSetEnabled(_objRefsToDisable[i], ! enable);
		}
		for (i = _compsToEnable.Length - 1; i >= 0; i--) {
			DoSetEnabled(_compsToEnable[i], enable);
		}
		for (i = _objectsToEnable.Length - 1; i >= 0; i--) {
			DoSetEnabled(_objectsToEnable[i], enable);
		}
		for (i = _objRefsToEnable.Length - 1; i >= 0; i--) {
			DoSetEnabled(_objRefsToEnable[i], enable);
		}
	}

	/// <summary>
	/// Called whenever this listener has become activated.
	/// </summary>
	protected override void DoActivate() {
		base.DoActivate();
		// Brings the targets to the variable's current state as soon as the listener activates,
		// rather than waiting for a change.
		if (_updateOnSpawn)
			SendUpdate();
	}

	/// <summary>
	/// Called at level load after save data has been read to check the state of the monitored variable.
	/// </summary>
	/// <param name="local">The level's local save data handler.</param>
	/// <param name="level">The campaign's level data save data handler.</param>
	protected override void DoReadSaveData(IDataSaver local, IDataSaver level) {
		if (_updateOnActivate)
			SendUpdate();
	}

	/// <summary>
	/// Update to the current state of the variable.
	/// </summary>
	/// <param name="ent">Variable owner.</param>
	/// <param name="name">Name of the variable.</param>
	/// <param name="match">The variable's current true/false state.</param>
	protected override void MatchUpdate(Entity ent, string name, bool match) {
		SetEnabled(match);
	}
}
