/*
 * Component that only holds a text mesh reference and a config string; it has no behaviour.
 */
using UnityEngine;

public class DialogueTextTest : MonoBehaviour {
	[SerializeField] BetterTextMesh mesh;
	ConfigString configString;
}
