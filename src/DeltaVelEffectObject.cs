/*
 * Plays a quick effect at the object's position when its change in speed between fixed steps falls
 * inside _range, or outside it when _outRange is set. The speed change is estimated from three
 * successive positions, and the effect fires at most once per _cooldown seconds.
 */
using UnityEngine;

public class DeltaVelEffectObject : UpdateBehaviour, IBaseUpdateable, IFixedUpdatable
{
    [SerializeField]
    private Range _range;
    [SerializeField]
    private bool _outRange;
    [SerializeField]
    private BaseQuickEffect _effect;
    [SerializeField]
    private float _cooldown = 0.5f;
    
    private Vector3 pos0, pos1;
    private float timer;
    private int samples;

    void IFixedUpdatable.FixedUpdateObject()
    {
        Vector3 pos = transform.position;
        // The first two steps after enabling only fill the position history, so both speed
        // estimates come from real samples.
        if (samples < 2)
        {
            pos0 = pos1;
            pos1 = pos;
            samples++;
            return;
        }

        timer -= Time.deltaTime;
        if (timer <= 0f)
        {
            // vel_i = displacement (delta pos) / time
            float i1, i2;
            i1 = (pos1 - pos0).magnitude / Time.deltaTime;
            i2 = (pos - pos1).magnitude / Time.deltaTime;
            // Speed change per second: speeds of 2 and 5 over a 0.02 s step give 150.
            var delta = (i2 - i1) / Time.deltaTime;
            if (InRange(_range, delta) != _outRange)
            {
                EffectFactory.Instance.PlayQuickEffect(_effect, transform.position, (object)transform.forward);
                timer = _cooldown;
            }
        }

        pos0 = pos1;
        pos1 = pos;
    }

    protected override void OnEnable()
    {
        base.OnEnable();
        pos0 = pos1 = transform.position;
        timer = 0f;
        samples = 0;
    }

    static bool InRange(Range range, float v)
    {
        // A min above max makes the range open-ended, so only v >= min is tested.
        if (range.min > range.max)
        {
            return v >= range.min;
        }
        else
        {
            return v >= range.min && v <= range.max;
        }
    }
}
