/*
 * On the first setter call, replaces _mat on one renderer with a single copy. Colour, float and
 * texture changes then affect only that renderer, and the copy is destroyed with the component.
 */
using UnityEngine;

public class SharedRendererInterface : MonoBehaviour {

	[SerializeField]
	private Renderer _renderer;
	[SerializeField]
	private Material _mat;

	public Material BaseMat {
		get {
			return _mat;
		}
	}

	private Material newMat;

	private void Setup() {
		if (newMat == null) {
			if (_renderer == null) {
				// Falls back to the renderer on the same GameObject.
				_renderer = GetComponent<Renderer>();
			}
			Material[] currMats = _renderer.sharedMaterials;
			for (int i = 0; i < currMats.Length; i++) {
				if (currMats[i] == _mat) {
					// Every slot holding _mat shares the same copy.
					if (newMat == null) {
						newMat = new Material(currMats[i]);
					}
					currMats[i] = newMat;
				}
			}
			_renderer.sharedMaterials = currMats;
		}
	}

	private void OnDestroy() {
		if (newMat != null) {
			Destroy(newMat);
		}
	}
	
	public void SetColor(Color color, string name = "_Color") {
		Setup();
		newMat.SetColor(name, color);
	}

	public void SetFloat(string name, float v) {
		Setup();
		newMat.SetFloat(name, v);
	}

	public void SetTexture(string name, Texture t) {
		Setup();
		newMat.SetTexture(name, t);
	}
}
