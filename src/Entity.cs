using UnityEngine;

/// <summary>
/// A thing in the world that moves, acts and shows itself. Its effects and sounds start at its
/// position, from its graphics and with itself as the sound context.
/// </summary>
public class Entity : MonoBehaviour
{
	public Vector3 WorldPosition
	{
		get { return transform.position; }
	}

	public Vector3 ForwardVector
	{
		get { return transform.forward; }
	}

	public Transform RealTransform
	{
		get { return transform; }
	}

	public object SoundContext
	{
		get { return this; }
	}

	public EntityGraphics RealGraphics
	{
		get { return GetComponentInChildren<EntityGraphics>(); }
	}

	public BaseEffect.EffectData MakeEffectData()
	{
		BaseEffect.EffectData data = new BaseEffect.EffectData();
		data.graphics = RealGraphics;
		data.soundContext = SoundContext;
		data.target = RealTransform;
		return data;
	}
}
