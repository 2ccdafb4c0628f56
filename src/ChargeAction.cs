/*
 * Runs a charged action in phases: an optional start sub-action, then a charge animation with
 * optional graphics, and finally a result sub-action that gets the data saved from the first call.
 * The timer counts down from the start, even while the start sub-action runs, and releasing the
 * action skips the result. Sub-actions are driven through the Delegate* calls, and whichever one
 * is running sets the reported priority. The action ends once it has fired and no sub-action is
 * still running.
 */
using UnityEngine;
 
[AddComponentMenu("Ittle 2/Entity/Actions/Charge")]
public class ChargeAction : EntityAction
{
	[SerializeField]
	private EntityAction _startAction;

	[SerializeField]
	private EntityAction _resultAction;

	[SerializeField]
	private float _chargeTime = 1.0f;

	[SerializeField]
	private string _chargeAnim;

	[SerializeField]
	private WeaponGraphics _chargeGfx;

	[SerializeField]
	private string _gfxBone;

	private WeaponGraphics graphics;
	private ActionData savedData;

	/// <summary>
	/// Sub-action being driven: the start action, then the result action after firing, or null.
	/// </summary>
	private EntityAction currentAction;
	private float timer;
	private bool playedAnim;
	private bool didFire;

	protected override void DoEnable (Entity owner)
	{
		if(_chargeGfx != null)
		{
			graphics = WeaponGraphics.Create(_chargeGfx, owner, _gfxBone);
		}
	}

	protected override bool CheckCanRelease
	{
		get { return true; }
	}

	protected override int GetPrio ()
	{
		if(currentAction != null)
		{
			return currentAction.CurrentPriority;
		}

		return base.GetPrio();
	}

	private void PlayAnim()
	{
		if(!string.IsNullOrEmpty(_chargeAnim))
		{
			owner.PlayAnimation(_chargeAnim);
		}
		playedAnim = true;

		if(graphics != null)
		{
			graphics.Activate();
		}
	}

	private void FireCharge()
	{
		if(graphics != null)
		{
			graphics.Deactivate();
		}

		didFire = true;

		if(currentAction != null)
		{
			DelegateStopAction(currentAction, true);
		}

		currentAction = _resultAction;
		if(currentAction != null)
		{
			DelegateDoAction(currentAction, savedData);
		}
	}

	protected override void DoAction (ActionData data)
	{
		savedData = data;
		playedAnim = false;
		didFire = false;
		// Charge time includes the start action's run: with 1.0 here and a start action lasting
		// 0.4 seconds, the charge animation shows for the remaining 0.6.
		timer = _chargeTime;

		if(_startAction != null)
		{
			currentAction = _startAction;
			DelegateDoAction(currentAction, data);
		}
		else
		{
			PlayAnim();
		}
	}

	protected override void StopAction (bool cancel)
	{
		if(graphics != null)
		{
			graphics.Deactivate();
		}

		var a = currentAction;
		currentAction = null;
		if(a != null)
		{
			DelegateStopAction(a, cancel);
		}

		// The default animation is restored only when the charge animation played and no
		// sub-action was stopped here.
		if(playedAnim && a == null)
		{
			owner.PlayAnimation(owner.DefaultAnimName);
		}
	}

	protected override void DoReleaseAction()
	{
		// Setting didFire without calling FireCharge means the result action never starts. The
		// action then ends once any running sub-action finishes.
		didFire = true;
		timer = 0.0f;
	}

	protected override bool DoUpdate ()
	{
		timer -= Time.deltaTime;

		if(timer <= 0.0f && !didFire)
		{
			FireCharge();
		}

		if(currentAction != null)
		{
			// A finished sub-action ends the charge if it was the result. If it was the start
			// action, the charge animation begins instead.
			if(!DelegateUpdateAction(currentAction))
			{
				var a = currentAction;
				currentAction = null;
				DelegateStopAction(a, false);
				if(didFire)
				{
					return false;
				}
				else if(!playedAnim)
				{
					PlayAnim();
				}
			}
		}
		else
		{
			if(didFire)
			{
				return false;
			}
		}

		return true;
	}
}
