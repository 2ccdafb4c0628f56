/*
 * Lays out the speech box. It sizes the nine-slice background to the camera width and places the
 * name plate and speech tail on the speaker's side. It then shows the text one split chunk per
 * Proceed call. Each frame the box eases toward y -1.
 */
using UnityEngine;

public class DialogueText : MonoBehaviour {
	[SerializeField] float _heightSize = 0.5f;
	[SerializeField] float _textBorder = 1;
	[SerializeField] NineSlice _nineSlice;
	[SerializeField] float _textOffset;
	[SerializeField] float _tailOffset;
	[SerializeField] BetterTextMesh _textMesh;
	[SerializeField] GameObject _namePlate;
	[SerializeField] BetterTextMesh _nameText;
	[SerializeField] Transform _speechTail;

	string[] allLines;
	int index;
	Vector3 baseTailScale;
	bool isSetup = false;

	public BetterTextMesh Mesh {
		get { return _textMesh; }
	}

	void Setup () {
		if (isSetup) {
			return;
		}
		// The flag makes Setup run once, even when Set is called before Awake.
		isSetup = true;
		var cam = Camera.main;
		if (cam == null) {
			cam = FindObjectOfType<Camera>();
		}
		// The box spans the full view width, 2 times the camera aspect, and its background is
		// raised half its height above the anchor.
		_nineSlice.Size = new Vector3(cam.aspect * 2, _heightSize);
		_nineSlice.transform.localPosition = new Vector3(0, _heightSize * 0.5f, 0);
		if (_speechTail != null) {
			baseTailScale = _speechTail.localScale;
		}
	}

	void Awake () {
		Setup();
	}

	public void Set (StringHolder.OutString text, StringHolder.OutString name, float posX, bool flipName) {
		if (!isSetup) {
			Setup();
		}
		_textMesh.ApplyStringMeta(text);
		// We need to be given lines here by the textmesh so we get good word wrapping.
		allLines = _textMesh.SplitOverflowLines(text.text);
		// has no meta applied yet
		_nameText.StringText = name;

		var nameSize = _nameText.TextSize;
		var namePlateNine = _namePlate.GetComponentInChildren<NineSlice>();
		if (namePlateNine != null) {
			// The plate is as wide as the rendered name plus _textBorder, and keeps its current
			// height.
			namePlateNine.ScaledSize = new Vector2(nameSize.x + _textBorder, namePlateNine.ScaledSize.y);
		}

		// position name
		posX += _textOffset * (flipName ? -1 : 1);
		var localPos = _namePlate.transform.localPosition;
		_namePlate.transform.localPosition = new Vector3(posX, localPos.y, localPos.z);

		// speech thing position
		if (_speechTail != null) {
			// The tail sits half a plate width plus _tailOffset from the plate centre, on the
			// flipped side when needed: a name 2 wide with border 1 and offset 0.2 gives 1.7 or
			// -1.7.
			float speechX = ((nameSize.x + _textBorder) * 0.5f + _tailOffset) * (flipName ? -1 : 1);
			localPos = _speechTail.transform.localPosition;
			_speechTail.localPosition = new Vector3(speechX, localPos.y, localPos.z);
			// flip?
			var tailScale = baseTailScale;
			if (flipName) {
				tailScale.x = -tailScale.x;
			}
			_speechTail.localScale = tailScale;
		}

		// Resets paging and shows the first chunk at once.
		index = 0;
		Proceed();
	}

	/// <summary>
	/// Returns false once every chunk has been shown or nothing was set, which callers use to end
	/// the dialogue.
	/// </summary>
	public bool Proceed () {
		if (allLines != null && index < allLines.Length) {
			_textMesh.Text = allLines[index++];
			return true;
		}
		return false;
	}

	public void Chase (float chasePosition, float speed) {
		Vector3 chase = transform.localPosition;
		chase.y = chasePosition;
		Vector3 diff = chase - transform.localPosition;
		// Half speed when close, rising to 16 times at a squared distance of 2 or more.
		speed = Mathf.Lerp(speed * 0.5f, speed * 16, (diff.sqrMagnitude / 2));
		if (diff.sqrMagnitude > 0) {
			Vector3 movement = diff.normalized * speed * Time.deltaTime;
			// Lands exactly on the target instead of overshooting when the step would pass it.
			if (movement.sqrMagnitude >= diff.sqrMagnitude) {
				transform.localPosition = chase;
			} else {
				transform.localPosition += movement;
			}
		}
	}

	void Update () {
		Chase(-1, 2);
	}
}
