/*
 * Base for components that animate an object in or out over a set time, with subclasses drawing
 * each pose in UpdateTween. Show and Hide set the timer and direction, call the DoShow or DoHide
 * hook and apply the starting pose at once. Update then counts down and disables the component
 * when the time runs out.
 */
using UnityEngine;

public abstract class ObjectTweener : MonoBehaviour
{
	protected virtual void Awake()
	{
		base.enabled = false;
	}

	public void Show(bool update = true)
	{
		base.gameObject.SetActive(true);
		base.enabled = update;
		this.timer = this._inTime;
		this.tweenIn = true;
		this.DoShow();
		this.UpdateTween(0f, 0f, true);
	}

	public void Hide(bool update = true)
	{
		this.timer = this._outTime;
		this.tweenIn = false;
		base.enabled = update;
		this.DoHide();
		this.UpdateTween(0f, 1f, false);
	}

	protected virtual void DoShow()
	{
	}

	protected virtual void DoHide()
	{
	}

	public void ForceUpdate(float mu, float dt, bool isIn)
	{
		this.UpdateTween(dt, mu, isIn);
	}

	private void Update()
	{
		this.timer -= Time.deltaTime;
		float arg;
		if (this.tweenIn)
		{
			// mu rises from 0 to 1 while tweening in and falls from 1 to 0 while tweening out; for
			// example, an in-time of 1 with 0.25 left gives 0.75.
			arg = 1f - Mathf.Clamp01(this.timer / this._inTime);
		}
		else
		{
			arg = Mathf.Clamp01(this.timer / this._outTime);
		}
		this.UpdateTween(Time.deltaTime, arg, this.tweenIn);
		if (this.timer <= 0f)
		{
			base.enabled = false;
			if (!this.tweenIn && this._deactivateWhenDone)
			{
				base.gameObject.SetActive(false);
			}
		}
	}

	protected abstract void UpdateTween(float dt, float mu, bool tweenIn);

	[SerializeField]
	private bool _deactivateWhenDone;

	[SerializeField]
	private float _inTime = 1f;

	[SerializeField]
	private float _outTime = 1f;

	private float timer;

	private bool tweenIn;
}
