/*
 * Asset describing how an item pickup is presented: a picture name, a text key, a show mode and a
 * tag. An empty tag or text key falls back to the asset name, so an asset named Key yields tag Key
 * and text key Key_get.
 */
using UnityEngine;

[PersistentScriptableObject]
public class ItemId : ScriptableObject {
	public enum ShowMode {
		Normal,
		Once,
		OncePerLevel,
		Never
	}

	[SerializeField]
	string _itemGetPic;
	[SerializeField]
	string _itemGetString;
	[SerializeField]
	ShowMode _showMode;
	[SerializeField]
	string _showTag;

	public ShowMode ItemGetMode {
		get {
			return _showMode;
		}
	}

	public string ItemGetTag {
		get {
			if (string.IsNullOrEmpty (_showTag)) {
				return name;
			} else {
				return _showTag;
			}
		}
	}

	public string ItemGetPic {
		get {
			return _itemGetPic;
		}
	}

	public string ItemGetString {
		get {
			if (string.IsNullOrEmpty (_itemGetString)) {
				return name + "_get";
			} else {
				return _itemGetString;
			}
		}
	}
}
