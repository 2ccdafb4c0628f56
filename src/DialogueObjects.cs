/*
 * Shows dialogue portraits and the speech box on an overlay window. Portrait sprites are made on
 * demand from one resource prefab into a list. The first four are fixed slots placed from the
 * static tables; later slots are reused for an entry's additional entries. Set loads each slot's
 * textures and marks highlighted slots from a bit mask. It also puts the name at the first
 * highlighted sprite and hands the strings to DialogueText. Update then slides highlighted sprites
 * inward and brightens them, while the rest slide back and dim. Sprite is a struct, so any change
 * made to a copy must be stored back into the list.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using Object = UnityEngine.Object;

public class DialogueObjects : OverlayWindow {
	[SerializeField] float _spriteScale = 1.15f;
	[SerializeField] Vector3 _spriteOffset = new Vector3(0, -0.1f, 0);
	[SerializeField] DialogueText _text;
	[SerializeField] GameObject _fader;
	[SerializeField] TextLoader _texts;
	[SerializeField] Camera _camera;

	/// <summary>
	/// Defaults for the four fixed slots, indexed in step with DefAnchors and DefNameOffs. The
	/// outer slots sit 0.375 nearer the centre than the main ones and 0.1 further back in z.
	/// </summary>
	static Vector3[] DefOffsets = new Vector3[] {
		Vector3.zero,
		Vector3.zero,
		new Vector3(0.375f, 0, 0.1f),
		new Vector3(-0.375f, 0, 0.1f)
	};
	static float[] DefAnchors = new float[] {
		-1,
		1,
		-1,
		1
	};
	/// <summary>
	/// The name offsets point toward the centre: a left slot (anchor -1) gets +0.75, a right slot
	/// -0.75.
	/// </summary>
	static float[] DefNameOffs = new float[] {
		0.75f,
		-0.75f,
		0.75f,
		-0.75f
	};

	[SerializeField] float _fadeOutVal = 0.7f;
	[SerializeField] float _fadeSpeed = 1.2f;
	[SerializeField] float _fadeMovementDistance = 0.1f;
	[SerializeField] float _fadeMovementSpeed = 1;

	/// <summary>
	/// Stays null until the first GetSprite call. The list holds the four fixed slots first, then
	/// any extra slots.
	/// </summary>
	List<Sprite> allSprites = null;
	/// <summary>
	/// Next index GetFreeSprite hands out. Set resets it to 4, so extra entries reuse the slots
	/// from 4 up.
	/// </summary>
	int numSprites = 0;
	/// <summary>
	/// Textures loaded through Resources, kept so OnDestroy can unload each one.
	/// </summary>
	List<Texture2D> loadedResources = new List<Texture2D>();
	Dialogue.Entry current = null;
	float currentNameX = 0;
	bool currentFlip = false;
	IDialogReplacer currentReplacer = null;

	struct Sprite {
		public Material Color;
		public Transform Transform;
		public Vector3 Position;
		/// <summary>
		/// The sign chooses the screen side and whether the sprite is mirrored horizontally.
		/// </summary>
		public float Anchor { get; private set; }
		public float NameOffset { get; set; }
		public bool FadeIn { get; set; }

		Vector3 baseScale;

		public void Cleanup () {
			if (Color != null) {
				Destroy(Color);
			}
		}

		Transform findChild (Transform parent, string name) {
			for (int i = 0; i < parent.childCount; i++) {
				Transform child = parent.GetChild(i);
				if (child.name == name) {
					return child;
				}
			}
			Debug.LogWarning("DialogueObject.Sprite has no child object called: " + name);
			return null;
		}

		public void Chase (Vector3 chasePosition, float speed) {
			Vector3 diff = (chasePosition - Transform.localPosition);
			// Lerp clamps its factor to 0..1, so speed rises with squared distance. At 0.75 it is
			// 8.5 times the base speed, and from 1.5 up it is 16 times.
			speed = Mathf.Lerp(speed, speed * 16, (diff.sqrMagnitude / 1.5f));
			// The small threshold stops the sprite from creeping forever once it is effectively in
			// place.
			if (diff.sqrMagnitude > 1e-08f) {
				Transform.localPosition = Vector3.MoveTowards(Transform.localPosition, chasePosition, speed * Time.deltaTime);
			}
		}

		public void SetupPosition (float anchor, Vector3 offset, Vector3 scale, DialogueObjects objects) {
			Anchor = anchor;
			offset += objects._spriteOffset;
			var trans = Transform;
			trans.localScale = new Vector3(Mathf.Sign(anchor) * baseScale.x * scale.x, baseScale.y * scale.y, baseScale.z * scale.z);
			// The x value is the anchor times the camera aspect plus the offset. With anchor -1,
			// aspect 1.78 and offset x 0.375, it is -1.405 before _spriteOffset is added.
			var newPos = offset + new Vector3(objects._camera.aspect * anchor, 0, 0);
			// Snaps the transform only when the target really moved, so calling this again with
			// the same setup does not cut short a chase already under way.
			if ((newPos - Position).sqrMagnitude > 0.001f) {
				Transform.localPosition = newPos;
			}
			Position = newPos;
		}

		public void Setup (Transform t, float anchor, Vector3 offset, float nameOff, DialogueObjects objects) {
			Transform = t;
			// Needs a child named Color with a Renderer. Reading .material gives this sprite its
			// own material instance, which Cleanup destroys.
			Color = findChild(t, "Color").GetComponent<Renderer>().material;
			float scale = objects._spriteScale;
			Transform.localScale = new Vector3(scale, scale, scale);
			Transform.localRotation = Quaternion.identity;
			baseScale = t.localScale;
			float colorValue = objects._fadeOutVal;
			// Every sprite starts dimmed to the fade-out grey, so a highlight is shown by
			// brightening.
			Color.color = new Color(colorValue, colorValue, colorValue, 1);

			NameOffset = nameOff;

			SetupPosition(anchor, offset, Vector3.one, objects);
		}
	}

	Sprite Left {
		get { return GetSprite(0); }
	}

	Sprite Right {
		get { return GetSprite(1); }
	}

	Sprite Left2 {
		get { return GetSprite(2); }
	}

	Sprite Right2 {
		get { return GetSprite(3); }
	}

	/// <summary>
	/// Builds one slot from the prefab, parented under this object and hidden until LoadAndSet
	/// shows it. Indices beyond the tables get left-side defaults. If the load fails, it returns an
	/// empty Sprite with no transform.
	/// </summary>
	static Sprite LoadDefSprite (int index, DialogueObjects objects) {
		Object prefab = Resources.Load("Dialogue/_DialogueSprite");
		if (prefab == null) {
			Debug.LogWarning("Can't find resource: Dialogue/_DialogueSprite");
			return new Sprite();
		}
		Transform newObject = (Instantiate(prefab) as GameObject).transform;
		if (newObject != null) {
			newObject.parent = objects.transform;
			Sprite sprite = new Sprite();
			if (index < DefAnchors.Length) {
				sprite.Setup(newObject, DefAnchors[index], DefOffsets[index], DefNameOffs[index], objects);
			} else {
				sprite.Setup(newObject, -1, Vector3.zero, 0.75f, objects);
			}
			newObject.gameObject.SetActive(false);
			return sprite;
		} else {
			Debug.LogWarning("Resource Dialogue/_DialogueSprite is not a transform");
			return new Sprite();
		}
	}

	Sprite GetSprite (int index) {
		if (allSprites == null) {
			allSprites = new List<Sprite>(4);
		}
		while (allSprites.Count <= index) {
			int idx = allSprites.Count;
			// Fills every missing index in order, so asking for index 3 on an empty list creates
			// slots 0 to 3.
			allSprites.Add(LoadDefSprite(idx, this));
		}
		return allSprites[index];
	}

	Sprite GetFreeSprite () {
		if (allSprites == null) {
			allSprites = new List<Sprite>(5);
		}
		return GetSprite(numSprites++);
	}

	void Awake () {
		if (_camera == null) {
			_camera = GetOverlayCamera();
		}
		var findCam = _camera;
		if (findCam == null) {
			findCam = FindObjectOfType<Camera>();
		}
		// The fader is 2.2 times the camera aspect wide and 2.2 high, which covers a view 2 units
		// high with a 10 percent margin.
		_fader.transform.localScale = new Vector3(findCam.aspect * 2 * 1.1f, 2.2f, 1);
		_texts.OnUpdated += StringsUpdated;
		// Creates all four fixed slots up front.
		GetSprite(3);
	}

	protected override void OnDestroy () {
		_texts.OnUpdated -= StringsUpdated;

		if (allSprites != null) {
			for (int i = allSprites.Count - 1; i >= 0; i--) {
				allSprites[i].Cleanup();
			}
		}

		// Loaded textures are unloaded here, after the material instances have been destroyed by
		// Cleanup.
		for (int i = loadedResources.Count - 1; i >= 0; i--) {
			Resources.UnloadAsset(loadedResources[i]);
		}
		loadedResources.Clear();

		base.OnDestroy();
	}

	void StringsUpdated (TextLoader texts, StringHolder strings) {
		// Re-renders the current entry with reloaded strings, using the name position and replacer
		// saved by Set.
		SetTexts(strings, current, currentNameX, currentFlip, currentReplacer);
	}

	public void Init () {
		if (allSprites != null) {
			for (int i = 0; i < allSprites.Count; i++) {
				var sprite = allSprites[i];
				// Pushes every sprite outward from its rest position by its anchor times 1.76
				// times 2.1. The fade-in chase then slides it back on screen.
				sprite.Transform.localPosition = sprite.Position + new Vector3(sprite.Anchor * 1.76f * 2.1f, 0, 0);
			}
			var pos = _text.transform.localPosition;
			pos.y = -1.6f;
			_text.transform.localPosition = pos;
			// The text stays hidden until a highlighted sprite reaches its place in fadeIn, which
			// is also what FadeDone checks.
			_text.Mesh.gameObject.SetActive(false);
		} else {
			Debug.LogWarning("Init missed.");
		}
	}

	void setTexture (Material material, string texName, string resourcePath) {
		if (material == null) {
			Debug.Log("Material is null?!?!?!?!?!?!?!?!?!??!?!?!?!?!?!?!?!?!?!?!?!?!??!");
			return;
		}
		Texture2D texture = Resources.Load<Texture2D>(resourcePath);
		if (texture == null) {
			Debug.LogWarning("couldn't find resource: " + resourcePath);
		} else {
			loadedResources.Add(texture);
		}
		// The texture is assigned even when loading failed, so a missing file clears the slot
		// instead of leaving the previous picture.
		material.SetTexture(texName, texture);
	}

	public bool Proceed () {
		return _text.Proceed();
	}

	public bool FadeDone () {
		return _text.Mesh.gameObject.activeInHierarchy;
	}

	string getSpritePath (string name) {
        // Uses the part of the name before the first underscore as a folder: "hero_happy" becomes
        // "Dialogue/hero/hero_happy".
        return string.Format("Dialogue/{0}/{1}", name.Split('_')[0], name);
	}

	void LoadAndSet (Sprite sprite, string entry, IDialogReplacer replacer) {
		if (!string.IsNullOrEmpty(entry)) {
			if (replacer != null) {
				entry = replacer.ReplacePicture(entry);
			}

			var spritePath = getSpritePath(entry);
			setTexture(sprite.Color, "_MainTex", spritePath + "_color");
			setTexture(sprite.Color, "_OutlineTex", spritePath + "_outline");
			sprite.Transform.gameObject.SetActive(true);
		} else {
			sprite.Transform.gameObject.SetActive(false);
		}
	}

	void SetSpriteFade (int index, bool fadeIn) {
		var sprite = GetSprite(index);
		sprite.FadeIn = fadeIn;
		// Sprite is a value type, so the changed copy must be stored back or the flag is lost.
		allSprites[index] = sprite;
	}

	public void Set (Dialogue.Entry entry, Dialogue.Entry next, IDialogReplacer replacer) {
		current = entry;
		LoadAndSet(Left, entry.Left, replacer);
		LoadAndSet(Right, entry.Right, replacer);
		LoadAndSet(Left2, entry.LeftOther, replacer);
		LoadAndSet(Right2, entry.RightOther, replacer);

		var additionalEntries = entry.additionalEntries;
		numSprites = 4;
		if (additionalEntries != null && additionalEntries.Length > 0) {
			for (int i = 0; i < additionalEntries.Length; i++) {
				var addEntry = additionalEntries[i];
				var sprite = GetFreeSprite();
				LoadAndSet(sprite, addEntry.Tex, replacer);
				sprite.SetupPosition(addEntry.Anchor, addEntry.Pos, addEntry.Scale, this);
				sprite.FadeIn = addEntry.Highlight;
				sprite.NameOffset = addEntry.NameOffset;
				// The slots handed out by GetFreeSprite start at 4, matching the index written
				// here.
				allSprites[4 + i] = sprite;
			}
		}

		// Hides extra slots left over from an earlier entry that had more additional entries.
		for (int i = numSprites; i < allSprites.Count; i++) {
			LoadAndSet(allSprites[i], null, replacer);
		}

		// Bits 0 to 3 highlight Left, Right, Left2 and Right2; a value of 5 (binary 0101) lights
		// Left and Left2. Extra slots take their highlight from their own entry instead.
		byte bits = (byte)entry.Highlight;
		for (int i = 0; i < 4; i++) {
			SetSpriteFade(i, (bits & (1 << i)) != 0);
		}

		// find name position
		float nameX = 0;
		bool flip = false;
		// The first highlighted slot in list order sets the name position. If none is highlighted,
		// the name goes to x 0 unflipped. Flip is set when the name lands on the left half.
		for (int i = 0; i < allSprites.Count; i++) {
			var spr = allSprites[i];
			if (spr.FadeIn) {
				nameX = spr.Position.x + spr.NameOffset;
				flip = nameX < 0;
				break;
			}
		}
		// Saved so StringsUpdated can lay out the same name again after the strings reload.
		currentNameX = nameX;
		currentFlip = flip;
		currentReplacer = replacer;

		SetTexts(_texts.GetStrings(), entry, nameX, flip, replacer);
	}

	void SetTexts (StringHolder strs, Dialogue.Entry entry, float nameX, bool flip, IDialogReplacer replacer) {
		string text = entry.Text;
		string name = entry.Name;
		if (replacer != null) {
			// Only the body text goes through the replacer. The name is passed as context and used
			// unchanged.
			text = replacer.ReplaceText(text, name);
		}
		_text.Set(strs.GetFullString(text), strs.GetFullString(name), nameX, flip);
	}

	void fadeOut (Sprite s) {
		s.Chase(s.Position, _fadeMovementSpeed);
		var color = s.Color.color;
		// Slides the sprite back to its rest position and darkens it at _fadeSpeed per second,
		// clamping at _fadeOutVal.
		if (color.r > _fadeOutVal) {
			float difference = Time.deltaTime * _fadeSpeed;
			color.r = color.g = color.b = color.r - difference;
			if (color.r < _fadeOutVal) {
				color.g = color.b = color.r = _fadeOutVal;
			}
			s.Color.color = color;
		}
	}

	void fadeIn (Sprite s) {
		var chasePos = s.Position;
		// A highlighted sprite's target sits _fadeMovementDistance nearer the centre, opposite the
		// sign of its anchor.
		chasePos.x -= Mathf.Sign(s.Anchor) * _fadeMovementDistance;
		s.Chase(chasePos, _fadeMovementSpeed);
		if (!_text.Mesh.gameObject.activeSelf) {
			var diff = s.Transform.localPosition - chasePos;
			// The text appears only once a highlighted sprite is within 0.001 squared units of its
			// target.
			if (diff.sqrMagnitude < 0.001f) {
				_text.Mesh.gameObject.SetActive(true);
			}
		}
		var color = s.Color.color;
		if (color.r < 1) {
			float difference = Time.deltaTime * _fadeSpeed;
			color.r = color.g = color.b = color.r + difference;
			if (color.r > 1) {
				color.g = color.b = color.r = 1;
			}
			s.Color.color = color;
		}
	}

	void Update () {
		if (current != null) {
			for (int i = 0; i < allSprites  .Count; i++) {
				var sprite = allSprites[i];
				if (sprite.FadeIn) {
					fadeIn(sprite);
				} else {
					fadeOut(sprite);
				}
			}
		}
	}
}
