/*
 * Wraps a ParticleSystem plus an optional FixedParticleUpdater and AdvancedParticles, taken from a
 * GameObject or its children, and routes play, stop, pause, resume, emit, clear and queries to
 * whichever of them is present. Most calls return early when no ParticleSystem was found.
 */
using UnityEngine;

public class ParticleInterface {
	ParticleSystem rawParticles;
	ParticleSystem[] allParticles;
	FixedParticleUpdater fixedParticles;
	AdvancedParticles advParticles;

	public ParticleInterface(GameObject go, bool inChildren=true) {
		if(inChildren) {
			rawParticles = go.GetComponentInChildren<ParticleSystem>();
			fixedParticles = go.GetComponentInChildren<FixedParticleUpdater>();
			advParticles = go.GetComponentInChildren<AdvancedParticles>();
		} else {
			rawParticles = go.GetComponent<ParticleSystem>();
			fixedParticles = go.GetComponent<FixedParticleUpdater>();
			advParticles = go.GetComponent<AdvancedParticles>();
		}
		if(rawParticles != null) {
			// Play on awake is switched off so the system only starts when asked. allParticles
			// holds this system and every ParticleSystem below it.
			rawParticles.playOnAwake = false;
			allParticles = rawParticles.GetComponentsInChildren<ParticleSystem>();
		}
	}

	public void Play() {
		if(rawParticles == null) {
			return;
		}
		if(fixedParticles != null) {
			fixedParticles.Play();
		} else {
			// Deactivating and reactivating the object restarts the system, then one frame of
			// Simulate runs before Play.
			rawParticles.gameObject.SetActive(false);
			rawParticles.gameObject.SetActive(true);

			rawParticles.Simulate(Time.deltaTime);
			rawParticles.Play();
		}

		if(advParticles != null) {
			advParticles.Play();
		}
	}

	public void Stop() {
		if(rawParticles == null) {
			return;
		}
		if(advParticles != null) {
			advParticles.Stop();
		}
		if(fixedParticles != null) {
			fixedParticles.Stop();
		} else {
			rawParticles.Stop();
		}
	}

	public void Pause() {
		if(rawParticles == null) {
			return;
		}
		if(advParticles != null) {
			advParticles.Pause();
		}
		if(fixedParticles != null) {
			fixedParticles.Pause();
		} else {
			rawParticles.Pause();
		}
	}

	public void Resume() {
		if(rawParticles == null) {
			return;
		}
		// Resume calls exactly one of the three, AdvancedParticles first, whereas Pause pauses
		// AdvancedParticles and then one of the others.
		if(advParticles != null) {
			advParticles.Resume();
		} else if(fixedParticles != null) {
			fixedParticles.Play();
		} else {
			rawParticles.Play();
		}
	}

	public void Emit(int n) {
		// When AdvancedParticles is present it does the emitting instead of the raw system.
		if(advParticles != null) {
			advParticles.Emit(n);
		} else {
			rawParticles.Emit(n);
		}
	}

	public void Clear() {
		if(rawParticles == null) {
			return;
		}
		rawParticles.Clear();
		if(advParticles != null) {
			advParticles.Clear();
		}
	}

	public float EmissionRate {
		get {
			// AdvancedParticles handles the rate only when it overrides emission; its setter
			// truncates to an int, e.g. 12.7 becomes 12.
			if(advParticles != null && advParticles.OverridesEmit) {
				return advParticles.EmissionRate;
			}
			return rawParticles.emissionRate;
		}
		set {
			if(advParticles != null && advParticles.OverridesEmit) {
				advParticles.EmissionRate = (int)value;
			} else {
				rawParticles.emissionRate = value;
			}
		}
	}

	public bool IsPlaying {
		get {
			if(rawParticles == null) {
				return false;
			}
			if(fixedParticles != null) {
				return fixedParticles.IsPlaying;
			}
			return rawParticles.isPlaying;
		}
	}

	bool ChildrenAlive() {
		// IsAlive(false) ignores children, so each system in the hierarchy is checked one by one;
		// any living one counts.
		for(int i = allParticles.Length-1; i >= 0; --i) {
			if(allParticles[i].IsAlive(false)) {
				return true;
			}
		}
		return false;
	}

	public bool IsAlive() {
		return rawParticles != null && (rawParticles.IsAlive(false) || ChildrenAlive());
	}

	public bool EnableEmission {
		get {
			return rawParticles.enableEmission;
		}
		set {
			rawParticles.enableEmission = value;
		}
	}
}
