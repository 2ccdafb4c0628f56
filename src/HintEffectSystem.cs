/*
 * Starts hint effects through HintEffectOwner and returns tags that can stop them. Reverse effects
 * are batched: points added to a ReverseEffectTag between late updates become one new reverse
 * effect per update. LateUpdateObject drops and stops each tag once all its effects are gone.
 * StartReverseEffect keeps feeding a still-active tag that is passed back in, or registers a new
 * one.
 */
using UnityEngine;
using System.Collections.Generic;

public class HintEffectSystem : UpdateBehaviour, IBaseUpdateable, ILateUpdatable
{
    public class EffectTag
    {
        private HintEffectOwner effect;

        public EffectTag(HintEffectOwner effect)
        {
            this.effect = effect;
        }

        public virtual void Stop()
        {
            // The field is cleared before Stop is called, so repeated Stop calls stop the owner
            // only once.
            HintEffectOwner eff = effect;
            effect = null;

            if (eff != null)
                eff.Stop();
        }
    }

    public class ReverseEffectTag
    {
        private HintEffectOwner prefab;
        private Vector3 target;

        private List<HintEffectOwner> effects = new List<HintEffectOwner>();
        private List<Vector3> newPoints = new List<Vector3>();

        public bool IsActive { get { return effects != null;} }

        public ReverseEffectTag(HintEffectOwner prefab, Vector3 target)
        {
            this.prefab = prefab;
            this.target = target;
        }

        public void AddPoint(Vector3 P)
        {
            newPoints.Add(P);
        }

        /// <summary>
        /// Returns true, meaning finished, when no started effect is still alive or after Stop. For
        /// example, two points added in one frame spawn a single effect, and the tag returns false
        /// until that effect is destroyed.
        /// </summary>
        public bool Update()
        {
            if (newPoints.Count > 0 && effects != null)
            {
                effects.Add(HintEffectOwner.StartReverseEffect(target, newPoints, prefab));
                newPoints.Clear();
            }

            if (effects != null)
            {
                for (int i = effects.Count - 1; i >= 0; i--)
                {
                    if (effects[i] != null)
                        return false;
                }
            }

            return true;
        }

        public void Stop()
        {
            List<HintEffectOwner> eff = effects;
            // Nulling the list makes IsActive false, so a later StartReverseEffect call with this
            // tag creates a new tag instead of reusing it.
            effects = null;

            if (eff != null)
            {
                for (int i = eff.Count - 1; i >= 0; i--)
                {
                    if (eff[i] != null)
                        eff[i].Stop();
                }
            }
        }
    }

    private static HintEffectSystem instance;
    private List<ReverseEffectTag> reverseEffects = new List<ReverseEffectTag>();

    void ILateUpdatable.LateUpdateObject()
    {
        for (int i = reverseEffects.Count - 1; i >= 0; i--)
        {
            ReverseEffectTag eff = reverseEffects[i];

            if (eff.Update())
            {
                reverseEffects.RemoveAt(i);
                eff.Stop();
            }
        }
    }

    public EffectTag StartEffect(Vector3 startPos, List<Transform> targets, HintEffectOwner prefab)
    {
        return new EffectTag(HintEffectOwner.StartEffect(startPos, targets, prefab));
    }

    public ReverseEffectTag StartReverseEffect(Vector3 startPos, Vector3 targetPos, HintEffectOwner prefab, ReverseEffectTag inTag)
    {
        // When the passed tag is reused, prefab and targetPos are ignored and only the start point
        // is added.
        if (inTag == null || !inTag.IsActive)
        {
            // Otherwise start a new one
            inTag = new ReverseEffectTag(prefab, targetPos);

            reverseEffects.Add(inTag);
        }

        inTag.AddPoint(startPos);
        return inTag;
    }

    // Instance

    public static HintEffectSystem Instance
    {
        get
        {
            if (instance == null)
                instance = SystemRoot.FindOrMakeSystemObject<HintEffectSystem>("HintEffectSystem", true);

            return instance;
        }
    }
}
