/*
 * Caches textures loaded from files and shares them through reference counts. Asking for the same
 * file name again returns the cached texture and raises its count, and ReleaseTexture lowers it.
 * Entries whose count reaches zero stay in the list, and their Texture2D is refilled for the next
 * new file. Textures are destroyed only in OnDestroy.
 */
using UnityEngine;
using System.IO;
using System.Collections.Generic;

public class GuiFileTextureContext : MonoBehaviour {
	private struct TextureData {
		public string file;
		public Texture2D tex;
		public int refCount;

		/// <summary>
		/// Reuses the passed texture if there is one, otherwise creates a 4x4 one. LoadImage
		/// replaces its size and pixels. The count starts at 1 for the caller that loaded it.
		/// </summary>
		public TextureData(string file, byte[] bytes, Texture2D tex) {
			this.file = file;
			if (tex == null) {
				tex = new Texture2D(4, 4);
			}
			tex.LoadImage(bytes);
			this.tex = tex;
			refCount = 1;
		}
	}

	[SerializeField]
	private bool _absFiles;
	
	void OnDestroy() {
		for (int i = data.Count - 1; i >= 0; i--) {
			Destroy(data[i].tex);
		}
	}
	private List<TextureData> data = new List<TextureData>();

	/// <summary>
	/// With _absFiles false, the file is read through DataFileIO. With it true, the path is read
	/// directly, and any read error yields null.
	/// </summary>
	private byte[] LoadFile(string file) {
		if (!_absFiles) {
			return DataFileIO.GetCurrentIO().ReadRawFile(file);
		}
		try {
			return System.IO.File.ReadAllBytes(file);
		} catch (System.Exception) {
			return null;
		}
	}

	public Texture2D GetFileTexture(string file) {
		// Matches by name even when the count is zero, so a released entry comes back with its
		// count going from 0 to 1 and no reload.
		for (int i = data.Count - 1; i >= 0; i--) {
			TextureData aData = data[i];
			if (aData.file == file) {
				aData.refCount++;
				data[i] = aData;
				return aData.tex;
			}
		}
		byte[] bytes = LoadFile(file);
		if (bytes == null) {
			Debug.LogError("Error loading "+file);
			return null;
		}
		// Before growing the list, the first unused entry found from the end is overwritten with
		// the new file.
		for (int i = data.Count - 1; i >= 0; i--) {
			TextureData aData = data[i];
			if (aData.refCount <= 0) {
				aData = new TextureData(file, bytes, aData.tex);
				data[i] = aData;
				return aData.tex;
			}
		}
		TextureData newData = new TextureData(file, bytes, null);
		data.Add(newData);
		return newData.tex;
	}

	/// <summary>
	/// Null and unknown textures are ignored. The count is not kept from going below zero.
	/// </summary>
	public void ReleaseTexture(Texture2D texture) {
		if (texture == null) {
			return;
		}
		for (int i = data.Count - 1; i >= 0; i--) {
			TextureData aData = data[i];
			if (aData.tex == texture) {
				aData.refCount--;
				data[i] = aData;
				return;
			}
		}
	}
}
