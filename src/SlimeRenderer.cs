/*
 * Base for components that draw slime parts within the given bounding points.
 */
using UnityEngine;

public abstract class SlimeRenderer : MonoBehaviour {

	public abstract void RenderSlime(SlimeSimulator.Part[] parts, Vector3 pointMin, Vector3 pointMax);
}
