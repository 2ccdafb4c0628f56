/*
 * Base for pooled one-shot effects. An EffectFactory calls Create once to parent the instance
 * under its QuickEffectRoot and copy the prefab's local position and scale. Enable activates the
 * object, plays its positioned sounds and hands the data to the subclass. Disable lets the
 * subclass clean up, then reparents and deactivates the object.
 */
using UnityEngine;

public abstract class BaseQuickEffect : UpdateBehaviour
{
  public class EffectData
  {
    public Vector3 pos;
    public Vector3 normal;
    public float power = 1;
    public object sndContext;
    public IObjectGraphics graphics;
  }

  [SerializeField]
  private SoundClip _sound;
  [SerializeField]
  private SoundClip[] _moreSounds;

  protected EffectFactory owningFactory;

  public void Create(EffectFactory owner, BaseQuickEffect prefab)
  {
    owningFactory = owner;
    transform.parent = owner.QuickEffectRoot;
    transform.localPosition = prefab.transform.localPosition;
    transform.localScale = prefab.transform.localScale;
  }

  public void Enable(EffectData data)
  {
    gameObject.SetActive(true);

    // play sound
    SoundPlayer player = SoundPlayer.Instance;
    if (_sound != null)
      player.PlayPositionedSound(_sound, data.pos, data.sndContext);
    // Each non-null extra clip plays at the same position and with the same context as the main
    // sound; null entries are skipped.
    if (_moreSounds != null)
      for (int i = _moreSounds.Length - 1; i >= 0; --i)
      {
        var s = _moreSounds[i];
        if (s != null)
          player.PlayPositionedSound(s, data.pos, data.sndContext);
      }

    DoEnable(data);
  }

  protected abstract void DoEnable(EffectData data);

  public void Disable()
  {
    DoDisable();
    // Restores the factory root as parent in case the effect was reparented while active; this
    // needs Create to have run, since owningFactory is only set there.
    transform.parent = owningFactory.QuickEffectRoot;
    gameObject.SetActive(false);
  }

  protected abstract void DoDisable();
}
