/*
 * Keeps a static list of faders so effects can find one by tag. The first GetAffector call gives
 * the renderer a private material copy wrapped in a MaterialAffector. Update keeps the renderer
 * hidden until then, and afterwards shows it only while the affector is not empty.
 */
using UnityEngine;
using System.Collections.Generic;

public class SimpleColorFader : MonoBehaviour {

	private static List<SimpleColorFader> allFaders = new List<SimpleColorFader>();

	[SerializeField]
	private string _color = "_Color";
	[SerializeField]
	private string _tag;
	[SerializeField]
	private Renderer _renderer;

	private MaterialAffector affector;
	private Material mat;

	public MaterialAffector GetAffector() {
		if (affector == null) {
			Material origMat = _renderer.sharedMaterial;
			Material newMat =  new Material(origMat);
			affector = new MaterialAffector(newMat, origMat, _color);
			_renderer.sharedMaterial = newMat;
			mat = newMat;
		}
		return affector;
	}

	private void Update() {
		if (affector != null) {
			if (affector.NeedsUpdate) {
				affector.Update();
				if (affector.IsEmpty) {
					_renderer.enabled = false;
				} else {
					_renderer.enabled = true;
				}
			}
		} else {
			_renderer.enabled = false;
		}
	}

	private void Awake() {
		allFaders.Add(this);
	}

	private void OnDestroy() {
		if (mat != null) {
			Destroy(mat);
		}
		allFaders.Remove(this);
	}

	public static SimpleColorFader GetFaderByTag(string tag) {
		// Scanned from the end, so with duplicate tags the most recently registered fader wins.
		for (int i = allFaders.Count - 1; i >= 0; i--) {
			if (allFaders[i]._tag == tag) {
				return allFaders[i];
			}
		}
		return null;
	}
}
