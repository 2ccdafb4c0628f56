/*
 * Blends a follower toward a second target when the room event activates or fires normally, and
 * undoes the blend on reset or disable. DoChange finds the follower and the target, each cached
 * after its first lookup. It then starts an Updater, which registers with the shared ObjectUpdater
 * and moves the blend weight along a curve each frame until the change time runs out. Only one
 * Updater is kept at a time; starting a new one first stops the old one, which snaps it to its end
 * weight.
 */
using UnityEngine;

[AddComponentMenu("Ittle 2/Room/Event observers/Follower Change Observer")]
public class FollowerChangeEventObserver : RoomEventObserver
{
	[SerializeField]
	private string _followerTag;
	[SerializeField]
	private FollowTransform _follower;
	[SerializeField]
	private string _newTargetName;
	[SerializeField]
	private Transform _newTarget;
	[SerializeField]
	private bool _useOldTarget;
	[SerializeField]
	private AnimationCurve _changeCurve;
	[SerializeField]
	private float _changeTime = 1f;
	[SerializeField]
	private bool _cancelLevelCam;
		
	[SerializeField]
	private bool _safetyReset;
		
	private FollowerChangeEventObserver.Updater updater;
		
	private FollowTransform Follower
	{
		get
		{
			if (_follower == null)
			{
				_follower = FollowTransform.GetFollower(_followerTag, false);
			}
			return _follower;
		}
	}
		
	private void DoChange()
	{
		FollowTransform follower = Follower;
		if (follower != null)
		{
			if (_newTarget == null && !string.IsNullOrEmpty(_newTargetName))
			{
				GameObject gameObject = GameObject.Find(_newTargetName);
				if (gameObject != null)
				{
					_newTarget = gameObject.transform;
				}
			}
			// With _useOldTarget and no target, the Updater only changes the weight and keeps
			// whatever second target the follower already has; with neither, the second target is
			// cleared at once.
			if (_newTarget != null || _useOldTarget)
			{
				if (updater != null)
				{
					updater.Stop();
				}
				updater = new FollowerChangeEventObserver.Updater(ObjectUpdater.Instance, follower, _newTarget, _changeCurve, _changeTime);
			}
			else
			{
				follower.SetSecondTarget(null, 0f);
			}
			LevelCamera component = follower.GetComponent<LevelCamera>();
			if (component != null)
			{
				component.CancelConstrain(_cancelLevelCam);
			}
		}
	}
		
	private void ResetFollower()
	{
		if (updater != null)
		{
			updater.Stop();
			updater = null;
		}
		if (_safetyReset)
		{
			FollowTransform follower = Follower;
			if (follower != null)
			{
				follower.SetSecondTarget(null, 0f);
			}
		}
	}
		
	protected override void OnDisable()
	{
		this.ResetFollower();
		base.OnDisable();
	}
		
	/// <summary>
	/// OnDisable always stops a running blend, but a reset does so only when _safetyReset is set.
	/// </summary>
	protected override void OnReset()
	{
		if (_safetyReset)
		{
			this.ResetFollower();
		}
	}
		
	protected override void OnActivate(bool activate)
	{
		if (activate)
		{
			this.DoChange();
		}
	}
		
	protected override void OnFire(bool fast)
	{
		if (!fast)
		{
			this.DoChange();
		}
	}
		
	private class Updater : IBaseUpdateable, IUpdatable
	{
		public Updater(ObjectUpdater owner, FollowTransform follower, Transform target, AnimationCurve curve, float time)
		{
			this.owner = owner;
			this.follower = follower;
			this.target = target;
			this.curve = curve;
			this.timer = time;
			// Stored as a reciprocal so the remaining fraction is timer/time; e.g. time 2 with 0.5
			// s left gives 0.25, so SetTime(0.75).
			this.timeScale = 1f / time;
			owner.AddUpdatable(this);
		}
			
		void IUpdatable.UpdateObject()
		{
			this.timer -= Time.deltaTime;
			float t = Mathf.Max(0f, this.timer * this.timeScale);
			this.SetTime(1f - t);
			if (this.timer <= 0f)
			{
				this.Stop();
			}
		}
			
		UpdatableLayer IBaseUpdateable.Layer
		{
			get
			{
				return null;
			}
		}
			
		public void Stop()
		{
			// Forcing the curve's end value before unregistering means a blend that is interrupted
			// is never left halfway.
			this.SetTime(1f);
			if (this.owner != null)
			{
				this.owner.RemoveUpdatable(this);
			}
			this.owner = null;
			this.follower = null;
			this.target = null;
			this.curve = null;
		}
			
		private void SetTime(float t)
		{
			if (this.follower != null && this.curve != null)
			{
				t = this.curve.Evaluate(t);
				if (this.target != null)
				{
					this.follower.SetSecondTarget(this.target, t);
					return;
				}
				this.follower.SetSecondTargetMu(t);
			}
		}
			
		private ObjectUpdater owner;
			
		private FollowTransform follower;
			
		private Transform target;
			
		private AnimationCurve curve;
			
		private float timer;
			
		private float timeScale;
	}
}
