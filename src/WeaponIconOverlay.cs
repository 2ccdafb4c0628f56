/*
 * Shows an icon texture chosen by an integer value, and hides itself when no entry matches.
 */
using System;
using UnityEngine;

public class WeaponIconOverlay : OverlayWindow, ICounterOverlay {
	private Material mat;
	[SerializeField]
	private WeaponData[] _data;
	[SerializeField]
	private Renderer _iconRenderer;
	[SerializeField]
	private InputOverlayConnection _keyIcon;
	
	/// <summary>
	/// The first entry with a matching value wins; returns null when there is none or no data.
	/// </summary>
	private Texture GetTextureForValue(int value) {
		if(_data != null) {
			for(int i = 0; i < _data.Length; ++i) {
				if(_data[i].value == value) {
					return _data[i].texture;
				}
			}
		}
		return null;
	}
	
	void Awake() {
		// Renderer.material gives this object its own material copy, which OnDestroy destroys.
		mat = _iconRenderer.material;
	}
	
	protected override void OnDestroy() {
		if(mat != null) {
			Destroy(mat);
		}
		base.OnDestroy();
	}
	
	public void SetKey(InputButton btn) {
		if(_keyIcon != null) {
			_keyIcon.SetButton(btn);
		}
	}
	/// <summary>
	/// The texture goes on that copy, so other objects using the renderer's shared material are
	/// unaffected.
	/// </summary>
	public void SetValue(int value) {
		Texture tex = GetTextureForValue(value);
		
		if(tex != null) {
			gameObject.SetActive(true);
			mat.mainTexture = tex;
		} else {
			gameObject.SetActive(false);
		}
	}        
	
	
	[Serializable]
	public class WeaponData {
		public int value;
		public Texture texture;
	}
}
