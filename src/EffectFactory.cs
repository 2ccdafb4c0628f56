/*
 * Spawns pooled visual effects of two kinds: tracked effects, handed back inside a PoolReference
 * whose holder is registered for each instance, and fire-and-forget quick effects. Each kind comes
 * from its own ObjectPool and is reused once it is inactive. Awake finds or creates the Effects
 * and QuickEffects child transforms. ClearReference invalidates and unregisters a tracked effect's
 * holder, so existing PoolReferences stop pointing at it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

public class EffectFactory : MonoBehaviour
{
    ObjectPool<BaseEffect> baseEffects = new ObjectPool<BaseEffect>();
    ObjectPool<BaseQuickEffect> quickEffects = new ObjectPool<BaseQuickEffect>();

    Transform effectRoot;
    Transform quickEffectRoot;

    Dictionary<UnityEngine.Object, PoolReferenceHolder> referenceHolders = new Dictionary<UnityEngine.Object, PoolReferenceHolder>();

	private static EffectFactory instance;

    void Awake()
    {
        effectRoot = EffectRoot;
        quickEffectRoot = QuickEffectRoot;

        // Quick effects get Create only once, when the pool makes a new instance, whereas tracked
        // effects get Create on every CreateEffect call.
        quickEffects.OnInit = InitQuickEffect;
    }

    void InitQuickEffect(BaseQuickEffect effect, BaseQuickEffect prefab)
    {
        effect.Create(this, prefab);
    }

    Transform MakeRoot(String name)
    {
        // An existing child with this name is reused before a new one is made, so a repeated
        // lookup does not add a duplicate root.
        Transform rootTransform = transform.FindChild(name);

        if (rootTransform != null)
            return rootTransform;

        GameObject root = new GameObject(name);
        root.transform.parent = transform;
        root.transform.localScale = Vector3.one;

        return root.transform;
    }

    public void ClearReference(UnityEngine.Object obj)
    {
        PoolReferenceHolder holder;

        if (referenceHolders.TryGetValue(obj, out holder))
        {
            // The holder is emptied as well as removed, because PoolReferences built on it may
            // still exist.
            holder.isValid = false;
            holder.obj = null;

            referenceHolders.Remove(obj);
        }
    }

    public Transform EffectRoot
    {
        get
        {
            if (effectRoot == null)
            {
                effectRoot = MakeRoot("Effects");
            }

            return effectRoot;
        }
    }

    public Transform QuickEffectRoot
    {
        get
        {
            if (quickEffectRoot == null)
            {
                quickEffectRoot = MakeRoot("QuickEffects");
            }

            return quickEffectRoot;
        }
    }

    public PoolReference<T> CreateEffect<T>(T effect, BaseEffect.EffectData data) where T : BaseEffect
    {
        if (effect == null)
        {
            // A null prefab gives a reference over a fresh, unregistered holder from the
            // parameterless constructor, so the caller still gets a PoolReference.
            PoolReferenceHolder invalidH = new PoolReferenceHolder();
            return new PoolReference<T>(invalidH);
        }

        Vector3 P = data.target != null ? data.target.position : Vector3.zero;

        // P only matters when the pool creates a new instance; a reused one keeps its old
        // transform until Enable(data) runs.
        T obj = (T) baseEffects.GetObject(effect, P);
        obj.gameObject.layer = effect.gameObject.layer;
        obj.Create(this, effect);
        obj.Enable(data);

        PoolReferenceHolder newH = new PoolReferenceHolder(obj);
        // Dictionary.Add throws if this instance still has a holder, so ClearReference must have
        // run for it before the pool hands it out again.
        referenceHolders.Add(obj, newH);

        return new PoolReference<T>(newH);
    }

    public void PlayQuickEffect(BaseQuickEffect effect, Vector3 pos, object sndCtx = null)
    {
        if (effect == null)
            return;

        BaseQuickEffect.EffectData data = new BaseQuickEffect.EffectData();
        data.pos = pos;
        data.sndContext = sndCtx;

        PlayQuickEffect(effect, data);
    }

    public void PlayQuickEffect(BaseQuickEffect effect, Vector3 pos, Vector3 dir, object sndCtx = null)
    {
        if (effect == null)
            return;

        BaseQuickEffect.EffectData data = new BaseQuickEffect.EffectData();
        data.pos = pos;
        data.normal = dir;
        data.sndContext = sndCtx;

        PlayQuickEffect(effect, data);
    }

    public void PlayQuickEffect(BaseQuickEffect effect, BaseQuickEffect.EffectData data)
    {
        if (effect == null)
            return;

        BaseQuickEffect obj = quickEffects.GetObject(effect, data.pos);
        
        obj.gameObject.layer = effect.gameObject.layer;
        obj.Enable(data);
    }

    // Instance

    public static EffectFactory Instance
    {
        get
        {
            if (instance == null)
                instance = SystemRoot.FindOrMakeSystemObject<EffectFactory>("EffectFactory", true);

            return instance;
        }
    }
}
