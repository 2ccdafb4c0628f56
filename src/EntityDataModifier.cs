/*
 * Collects modifier objects for an entity and files each one into a separate list for every
 * capability interface it implements. Entity code then asks aggregate questions through the query
 * members: a movement speed product, named float adjustments, attack and action vetoes, hit data
 * changes and extra effects. Each list is created lazily on the first matching registration, so
 * any list can be null, and every query treats null as having no modifiers. A modifier
 * implementing several interfaces sits in several lists, and unregistering removes it from each.
 * Queries walk each list from last to first, so the most recently registered modifier is consulted
 * first.
 */
using System;
using System.Collections.Generic;

using UnityEngine;

public class EntityDataModifier {
	#region Private fields
	/// <summary>
	/// Each list stays null until a modifier implementing its interface is registered.
	/// </summary>
	private List<IMoveSpeed> movespeed;
	private List<IGeneralFloat> generalFloats;
	private List<IAttackPrevent> attackPreventers;
	private List<IAttackModifier> attackModifiers;
	private List<IActionPrevent> actionPreventers;
	private List<IEffectAdder> effectAdders;
	#endregion

	#region Public interfaces
	#region Modifier
	/// <summary>
	/// This interface marks a modifier of this entity. 
	/// The entity will query all modifiers that implement the modify components it can query.
	/// </summary>
	public interface IModifier {
	}
	#endregion

	#region Move Speed
	public interface IMoveSpeed : IModifier {
		float Value { get; }
	}
	#endregion

	#region General Floats
	public interface IGeneralFloat : IModifier {
		/// <summary>
		/// Modifies general float value.
		/// </summary>
		/// <returns><c>true</c> if the value was modified, <c>false</c> if not.</returns>
		bool ModifyValue(string name, ref float value);
	}
	#endregion

	#region Attack Prevention
	public interface IAttackPrevent : IModifier {
		bool CheckPrevent(Attack attack);
	}
	#endregion

	#region Attack Modification
	public interface IAttackModifier : IModifier {
		void Modify(ref HitData data);
	}
	#endregion

	#region Action Prevention
	public interface IActionPrevent : IModifier {
		bool CheckPrevent(string actionName);
	}
	#endregion

	public enum AdditionalEffectType {
		AttackHitEffect
	}

	#region Additional Effects
	public interface IEffectAdder : IModifier {
		BaseQuickEffect GetEffect(AdditionalEffectType type);
	}
	#endregion

	#region Modifier Functions
	/// <summary>
	/// Returns the list rather than filling it in place because a newly created list would not
	/// reach the caller's field otherwise, so callers must assign the result back.
	/// </summary>
	private static List<T> AddInterface<T>(IModifier mod, List<T> list) where T : class {

		T inter = mod as T;
		if (inter != null) {
			if (list == null) {
				list = new List<T>();
			}
			list.Add(inter);
		}
		return list;
	}
	/// <summary>
	/// List.Remove drops only the first matching entry, so a modifier registered twice needs two
	/// unregister calls to be fully removed.
	/// </summary>
	private static void RemoveInterface<T>(IModifier mod, List<T> list) where T : class {
		if (list != null) {
			T inter = mod as T;
			if (inter != null) {
				list.Remove(inter);
			}
		}
	}

	/// <summary>
	/// Registering the same modifier twice adds it twice to each matching list, so its effect
	/// counts twice.
	/// </summary>
	public void RegisterModifier(IModifier modifier) {
		movespeed = AddInterface(modifier, movespeed);
		generalFloats = AddInterface(modifier, generalFloats);
		attackPreventers = AddInterface(modifier, attackPreventers);
		attackModifiers = AddInterface(modifier, attackModifiers);
		actionPreventers = AddInterface(modifier, actionPreventers);
		effectAdders = AddInterface(modifier, effectAdders);
	}

	public void UnregisterModifier(IModifier modifier) {
		RemoveInterface(modifier, movespeed);
		RemoveInterface(modifier, generalFloats);
		RemoveInterface(modifier, attackPreventers);
		RemoveInterface(modifier, attackModifiers);
		RemoveInterface(modifier, actionPreventers);
		RemoveInterface(modifier, effectAdders);
	}
	#endregion
	#endregion

	#region Calling mechanisms
	#region Move Speed
	/// <summary>
	/// Multiplies every Value together, starting from 1. For example, modifiers with 0.5 and 1.5
	/// give 0.75, and with no modifiers the result is 1.
	/// </summary>
	public float MoveSpeedMultiplier {
		get {
			float mult = 1;
			if (movespeed != null)
				for (int i=movespeed.Count-1;i>=0;i--) {
					mult *= movespeed[i].Value;
				}
			return mult;
		}
	}
	#endregion
	#region General Floats
	/// <summary>
	/// Each modifier receives the value left by the modifier before it, and the bool that
	/// ModifyValue returns is ignored. For example, def 1 and one modifier that doubles it for this
	/// name returns 2.
	/// </summary>
	public float GeneralFloatMultipler(string name, float def = 1) {
		if (generalFloats != null) {
			for (int i=generalFloats.Count-1;i>=0;i--) {
				generalFloats[i].ModifyValue(name, ref def);
			}
		}
		return def;
	}
	#endregion
	#region Attack Prevention
	/// <summary>
	/// Stops at the first preventer that returns true, so older preventers are not asked.
	/// </summary>
	public bool PreventAttack(Attack attack) {
		if (attackPreventers != null) {
			for (int i=attackPreventers.Count-1;i>=0;i--) {
				if (attackPreventers[i].CheckPrevent(attack))
					return true;
			}
		}
		return false;
	}
	#endregion
	#region Attack Modification
	/// <summary>
	/// HitData goes by ref through every modifier in turn, so each one sees the changes made by the
	/// newer ones.
	/// </summary>
	public void ModifyAttack(ref HitData data) {
		if (attackModifiers != null) {
			for (int i=attackModifiers.Count-1;i>=0;i--)
				attackModifiers[i].Modify(ref data);
		}
	}
	#endregion
	#region Action Prevention
	public bool PreventAction(string actionName) {
		if (actionPreventers != null) {
			for (int i=actionPreventers.Count-1;i>=0;i--)
				if (actionPreventers[i].CheckPrevent(actionName))
					return true;
		}
		return false;
	}
	#endregion
	#region Additional Effects
	/// <summary>
	/// Fetches the factory once, then plays each non-null effect with the same data. An adder
	/// returns null to contribute nothing for a type.
	/// </summary>
	public void PlayAdditionalEffect(BaseQuickEffect.EffectData data, AdditionalEffectType type) {
		if (effectAdders != null) {
			EffectFactory fac = EffectFactory.Instance;
			for (int i=effectAdders.Count-1;i>=0;i--)
			{
				BaseQuickEffect effect = effectAdders[i].GetEffect(type);
				if (effect != null)
					fac.PlayQuickEffect(effect, data);
			}
		}
	}
	#endregion
	#endregion
}
