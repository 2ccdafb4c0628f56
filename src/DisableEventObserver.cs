/*
 * Toggles lists of components and game objects as a group. An active signal enables the "enable"
 * lists and disables the "disable" lists, an inactive signal does the opposite, and _invert swaps
 * the two. Activation passes its own value, fire always passes true, and reset passes false when
 * _updateOnStart is set. Null entries are skipped.
 */
using UnityEngine;

[AddComponentMenu("Ittle 2/Room/Event observers/Disable observer")]
public class DisableEventObserver : RoomEventObserver
{
// Member Fields

	[SerializeField] MonoBehaviour[] _compsToDisable = null;
	[SerializeField] MonoBehaviour[] _compsToEnable = null;
	[SerializeField] GameObject[] _objectsToDisable = null;
	[SerializeField] GameObject[] _objectsToEnable = null;
	[SerializeField] bool _invert;
	[SerializeField] bool _updateOnStart = true;
	[SerializeField] bool _fireOnFire = true;
	[SerializeField] bool _fireOnActivate = true;
	private bool gotSignal = false;

// RoomEventObserver Methods

	protected override void Awake()
	{
		base.Awake();
	}

	private void Start()
	{
		// The inactive state is applied at start only if no signal arrived first, so an earlier
		// activation or fire is not overwritten.
		if (Application.isPlaying && !gotSignal && _updateOnStart)
			SetCompsActive(false);
	}

	protected override void OnActivate(bool activate)
	{
		if (!_fireOnActivate)
			return;

		SetCompsActive(activate);
	}

	protected override void OnFire(bool fast)
	{
		if (!_fireOnFire)
			return;

		SetCompsActive(true);
	}

	protected override void OnReset()
	{
		if (_updateOnStart) SetCompsActive(false);
	}

	private void SetCompsActive(bool activate)
	{
		// Recorded before any change so that Start knows a signal was already applied.
		gotSignal = true;
		if (_invert) activate = !activate;

		if (_compsToDisable != null)
		{
			for (int i = 0; i < _compsToDisable.Length; i++)
				if (_compsToDisable[i] != null)
					_compsToDisable[i].enabled = !activate;
		}

		if (_compsToEnable != null)
		{
			for (int i = 0; i < _compsToEnable.Length; i++)
				if (_compsToEnable[i] != null)
					_compsToEnable[i].enabled = activate;
		}

		if (_objectsToDisable != null)
		{
			for (int i = 0; i < _objectsToDisable.Length; i++)
				if (_objectsToDisable[i] != null)
					_objectsToDisable[i].SetActive(!activate);
		}

		if (_objectsToEnable != null)
		{
			for (int i = 0; i < _objectsToEnable.Length; i++)
				if (_objectsToEnable[i] != null)
					_objectsToEnable[i].SetActive(activate);
		}
	}
}
