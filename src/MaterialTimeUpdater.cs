/*
 * Writes looping time values into float properties of materials. Each Updater keeps its own timer,
 * wrapped to a period and optionally snapped to steps. DoUpdate advances every updater, then
 * writes each value into the instanced material, the shared renderer interface and the combined
 * updater, whichever are set. With _ignorePause the Unity Update drives it; otherwise the pausable
 * UpdateObject path does.
 */
using UnityEngine;

public class MaterialTimeUpdater : UpdateBehaviour, IUpdatable {
	[System.Serializable]
	public class Updater {
		float timer = 0;
		float realTime;

		[SerializeField] float _wrapTime = 5;
		[SerializeField] float _timeScale = 1;
		[SerializeField] bool _stepTime = true;
		[SerializeField] float _stepRate = 16;
		[SerializeField] string _valueName = "_TimeValue";

		public void Update(float dt) {
			// Mathf.Repeat keeps the timer in the range 0 up to _wrapTime, so the value climbs and
			// jumps back to zero.
			timer = Mathf.Repeat(timer + Time.deltaTime*_timeScale, _wrapTime);
			realTime = timer;
			if(_stepTime) {
				// Snaps down to the step grid, e.g. timer 0.37 at rate 16 gives floor(5.92) / 16 =
				// 0.3125.
				realTime = Mathf.Floor(timer * _stepRate) / _stepRate;
			}
		}

		public void Apply(Material mat) {
			mat.SetFloat(_valueName, realTime);
		}

		public void Apply(SharedRendererInterface mat) {
			mat.SetFloat(_valueName, realTime);
		}

		public void Apply(CombinedMaterialUpdater mat) {
			mat.SetFloat(_valueName, realTime);
		}
	}

	[SerializeField] Updater[] _updaters;
	[SerializeField] MeshRenderer _materialOwner;
	[SerializeField] SharedRendererInterface _sharedOwner;
	[SerializeField] CombinedMaterialUpdater _combMat;
	[SerializeField] bool _ignorePause;

	Material mat;

	void IUpdatable.UpdateObject() {
		if(!_ignorePause) {
			DoUpdate();
		}
	}

	void Start() {
		if(_materialOwner != null) {
			// Reading .material gives this renderer its own material instance, which is why
			// OnDestroy destroys it.
			mat = _materialOwner.material;
		}
	}

	void OnDestroy() {
		if(mat != null) {
			Destroy(mat);
		}
	}

	void DoUpdate() {
		for(int i = 0; i < _updaters.Length; ++i) {
			_updaters[i].Update(Time.deltaTime);
		}
		if(mat != null) {
			for(int i = 0; i < _updaters.Length; ++i) {
				var item = _updaters[i];
				item.Apply(mat);
			}
		}
		if(_sharedOwner != null) {
			for(int i = 0; i < _updaters.Length; ++i) {
				var item = _updaters[i];
				item.Apply(_sharedOwner);
			}
		}
		if(_combMat != null) {
			for(int i = 0; i < _updaters.Length; ++i) {
				var item = _updaters[i];
				item.Apply(_combMat);
			}
		}
	}

	void Update() {
		if(_ignorePause) {
			DoUpdate();
		}
	}
}
