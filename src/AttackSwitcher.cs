/*
 * Resolves an Attack from the owner's state variable. Matching entries or the fallback can
 * delegate to nested switchers, and the last direct result is cached by value.
 */
using UnityEngine;

[AddComponentMenu("Ittle 2/Entity/Attack/Attack switcher")]
public class AttackSwitcher : MonoBehaviour {
    [System.Serializable]
    public class Data {
        public int value;
        public Attack result;
        public AttackSwitcher resultSwitcher;
    }
    
    [SerializeField]
    private string _varName;
    [SerializeField]
    private Data[] _attacks;
    [SerializeField]
    private Attack _fallback;
    [SerializeField]
    private AttackSwitcher _fallbackSwitcher;

    int storedValue;
    Attack storedAttack;
    
    public Attack GetAttack(Entity owner) {
        int stateVar = owner.GetStateVariable(_varName);

        // There is a cache hit only when a non-null attack was stored for this value. Results
        // reached through a nested switcher are never stored, so those lookups repeat on each
        // call.
        if (stateVar == storedValue && storedAttack != null) {
            return storedAttack;
        }
        for (int i = 0; i < _attacks.Length; ++i) {
            Data ad = _attacks[i];
            if (stateVar == ad.value) {
                if (ad.resultSwitcher != null) {
                    return ad.resultSwitcher.GetAttack(owner);
                } else {
                    storedValue = stateVar;
                    storedAttack = ad.result;
                    return ad.result;
                }
            }
        }
        if (_fallbackSwitcher != null) {
            return _fallbackSwitcher.GetAttack(owner);
        }
        // Reached only when there is no fallback switcher.
        storedValue = stateVar;
        storedAttack = _fallback;
        return _fallback;
    }
}
