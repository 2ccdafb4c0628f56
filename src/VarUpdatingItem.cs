/*
 * Adds a fixed amount to one of the receiving entity's state variables. For example, a value of 2
 * with _addValue 3 becomes 5, and a negative amount subtracts.
 */
using UnityEngine;

[AddComponentMenu("Ittle 2/Item/Comps/Var updating item")]
public class VarUpdatingItem : ItemComponent {
	[SerializeField]
	string _varName;
	[SerializeField]
	int _addValue;

	protected override void DoApply (Entity toEntity, bool fast) {
		int v = toEntity.GetStateVariable (_varName);
		toEntity.SetStateVariable (_varName, v + _addValue);
	}
}
