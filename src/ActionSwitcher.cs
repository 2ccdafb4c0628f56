/*
 * Picks an EntityAction from the owner's integer state variable named by _varName. The first entry
 * whose value matches wins, and _fallback is returned when none match.
 */
using UnityEngine;

[AddComponentMenu("Ittle 2/Entity/Action switcher")]
public class ActionSwitcher : MonoBehaviour {
    [System.Serializable]
    public class Data {
        public int value;
        public EntityAction result;
    }
    
    [SerializeField]
    private string _varName;
    [SerializeField]
    private Data[] _actions;
    [SerializeField]
    private EntityAction _fallback;
    
    public EntityAction GetAction(Entity owner) {
        int stateVar = owner.GetStateVariable(_varName);
        // The scan is linear, so with duplicate values the earlier entry shadows later ones.
        for (int i = 0; i < _actions.Length; ++i) {
            Data ad = _actions[i];
            if (stateVar == ad.value) {
                return ad.result;
            }
        }
        return _fallback;
    }
}
