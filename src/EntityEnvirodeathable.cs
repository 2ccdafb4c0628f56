/*
 * Lets environmental hazards kill the owning entity through its Killable, using per-mode death
 * settings from a data asset. On enable it registers with an Envirodeathable helper on the owner's
 * game object. The cancel methods forward to that helper to suppress deaths by mode.
 */
using UnityEngine;
 
public class EntityEnvirodeathable : EntityComponent, IEnvirodeathable
{
	[SerializeField]
	private EntityEnvirodeathData _data;

	private Envirodeathable deathable;
	private Killable killable;

	Component IEnvirodeathable.DeathTarget
	{
		get { return owner; }
	}

	bool IEnvirodeathable.HandleDeath (Envirodeathable.DeathData data)
	{
		// Returning false leaves the death unhandled, as it also does below for a mode with no
		// entry.
		if(_data == null || killable == null)
		{
			return false;
		}

		var d = _data.GetDataForMode(data.mode);

		if(d == null)
		{
			return false;
		}

		Killable.DeathData deathData = null;

		// Custom death data is built only when the mode doesn't ask for defaults; otherwise null
		// is passed.
		if(!d.useDefaultData)
		{
			deathData = new Killable.DeathData(d.deathData, killable, d.inheritDefaultData);
		}

		killable.ForceDeath(d.damage, deathData, false);
		return true;
	}

	public void CancelDeath (string mode)
	{
		deathable.AddCanceller(mode);
	}

	public void UncancelDeath (string mode)
	{
		deathable.RemoveCanceller(mode);
	}

	public Envirodeathable.CancelTag PushCanceller (string mode=null)
	{
		return deathable.PushCanceller(mode);
	}

	protected override void DoEnable (Entity owner)
	{
		deathable = Envirodeathable.MakeDeathable(owner.gameObject, this);
		killable = owner.GetEntityComponent<Killable>();
	}
}
