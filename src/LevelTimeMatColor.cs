/*
 * Sets named colour properties on a shared material, one per entry, from gradients sampled at the
 * timer fraction that LevelTimeMatUpdate passes to DoUpdate.
 */
using UnityEngine;
using System;

public class LevelTimeMatColor : LevelTimeMatUpdate {
    [Serializable]
    public class ColorData {
        public string name;
        public Gradient value;

        public void Apply(SharedMaterialInterface mat, float mu) {
            mat.SetColor(name, value.Evaluate(mu));
        }
    }

    [SerializeField]
    private ColorData[] _values;

    protected override void DoUpdate(SharedMaterialInterface material, float mu) {
        for (int i = _values.Length - 1; i >= 0; --i) {
            _values[i].Apply(material, mu);
        }
    }
}
