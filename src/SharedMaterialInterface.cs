/*
 * Gives the listed materials per-instance copies. Setup clones each of _mats, swaps every matching
 * slot on all renderers found in the scene to its clone, and the setters then write only to the
 * clones. Setup runs once, from Awake or the first setter, and the clones are destroyed with the
 * component.
 */
using UnityEngine;

public class SharedMaterialInterface : MonoBehaviour {

	[SerializeField]
	private Material[] _mats;

	private Material[] newMats;
	
	private void Awake() {
		Setup();
	}
	
	private static bool ReplaceMats(Material[] list, Material[] mats, Material[] newMats) {
		bool changed = false;
		for (int i = list.Length - 1; i >= 0; i--) {
			for (int j = mats.Length - 1; j >= 0; j--) {
				if (list[i] == mats[j]) {
					// Index j pairs each original with its clone by position in the two arrays.
					list[i] = newMats[j];
					changed = true;
				}
			}
		}
		return changed;
	}
	
	private static Material[] SetupMats(Material[] materials) {
		
		if (materials == null) {
			return null;
		}
		
		Material[] newMats = new Material[materials.Length];
		for (int i = 0; i < newMats.Length; i++) {
			newMats[i] = new Material(materials[i]);
		}
		
		// Renderers created after setup keep the original materials.
		Renderer[] all = FindObjectsOfType<Renderer>();
		for (int i = all.Length - 1; i >= 0; i--) {
			Renderer r = all[i];
			// sharedMaterials hands back an array copy, so the edited array must be assigned back.
			Material[] currMats = r.sharedMaterials;
			if (ReplaceMats(currMats, materials, newMats)) {
				r.sharedMaterials = currMats;
			}
		}
		
		return newMats;
	}

	private void Setup() {
		if (newMats != null) {
			return;
		}
		
		newMats = SetupMats(_mats);
	}
	
	private void Clear() {
		if (newMats != null) {
			for (int i = newMats.Length - 1; i >= 0; i--) {
				Destroy(newMats[i]);
			}
		}
	}

	private void OnDestroy() {
		Clear();
	}

	public void SetFloat(string name, float value) {
		Setup();
		for (int i = newMats.Length - 1; i >= 0; i--) {
			newMats[i].SetFloat(name, value);
		}
	}

	public void SetVector(string name, Vector4 value) {
		Setup();
		for (int i = newMats.Length - 1; i >= 0; i--) {
			newMats[i].SetVector(name, value);
		}
	}

	public void SetColor(string name, Color value) {
		Setup();
		for (int i = newMats.Length - 1; i >= 0; i--) {
			newMats[i].SetColor(name, value);
		}
	}
}
