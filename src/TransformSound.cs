/*
 * Pooled follower that copies a target's position onto an audio source in each late update. Its
 * enabled flag marks it as in use, and it frees itself once the source or the target is gone.
 */
using UnityEngine;

public class TransformSound : MonoBehaviour
{
	private AudioSource source;
	private Transform   follow;
	
	public void Init(AudioSource source, Transform followTransform)
	{
		this.source = source;
		follow      = followTransform;
		
		enabled     = true;
	}
	
	public void Free()
	{
		source = null;
		enabled = false;
	}
	
	public bool IsFree
	{
		get { return !enabled; }
	}
	
	private void LateUpdate()
	{
		if(source == null)
		{
			enabled = false;
			return;
		}

		if(follow != null)
		{
			source.transform.position = follow.position;
		}
		else
		{
			Free();
		}
	}
}
