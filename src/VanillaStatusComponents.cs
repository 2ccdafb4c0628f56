/*
 * A set of StatusComponent kinds driven by StatusObject. Each one can keep per-activation data in
 * a State made by DoMakeData, which is handed back on every later call. On activate a component
 * hooks into an entity system (effects, drops, hits, data modifiers or status immunity), and on
 * deactivate it unhooks again. Several kinds register the component itself rather than its State,
 * so those hooks are shared by every activation of that component. HitCountedStatus and
 * TimedStatus end their status by returning true from DoUpdate.
 */
using UnityEngine;

/// <summary>
/// Plays _startEffect on activation and _endEffect on deactivation, and keeps _effect running in
/// between. Its pool reference is kept in State so later calls stop the instance this activation
/// created.
/// </summary>
[AddComponentMenu("Ittle 2/Status/Effect status")]
public class EffectStatus : StatusComponent
{
 [SerializeField]
 private BaseEffect _effect;

 [SerializeField]
 private BaseQuickEffect _startEffect;

 [SerializeField]
 private BaseQuickEffect _endEffect;

 private class State
 {
  public PoolReference<BaseEffect> effect;
 }

 protected override object DoMakeData()
 {
  return new State();
 }

 protected override void DoActivate(Status data, object state)
 {
  Entity entity = data.Entity;
  EffectFactory factory = EffectFactory.Instance;		
  factory.PlayQuickEffect(_startEffect, entity.WorldPosition, 
                entity.ForwardVector, entity.SoundContext);

        // Spawn status effect.
  if(_effect != null)
   ((State)state).effect = factory.CreateEffect<BaseEffect>(_effect, entity.MakeEffectData());
 }

 protected override void DoDeactivate(Status data, bool cancel, object state)
 {
  Entity entity = data.Entity;
  EffectFactory.Instance.PlayQuickEffect(_endEffect, entity.WorldPosition, 
                entity.ForwardVector, entity.SoundContext);

        // Stop status effect.
  PoolReference<BaseEffect> effect = ((State)state).effect;
  // Stopping is skipped when no effect was spawned (no _effect set) or the pool reference is no
  // longer valid.
  if(effect != null && effect.IsValid)
   effect.Object.Stop();
 }

 /// <summary>
 /// Refreshing replaces the running effect. It stops the old one and spawns a new one from the
 /// entity's current effect data.
 /// </summary>
 protected override void DoRefreshGfx(Status data, object state)
 {
  State s = (State)state;

        // Stop old status effect.
  PoolReference<BaseEffect> effect = s.effect;
  if(effect != null && effect.IsValid)
   effect.Object.Stop();

        // Start new status effect.
  if(_effect != null)
   s.effect = EffectFactory.Instance.CreateEffect<BaseEffect>(_effect, data.Entity.MakeEffectData());
 }
}

/// <summary>
/// While active, adds itself as a drop affector on the entity's EntityDroppable, using priority,
/// force, prevent and table answers taken straight from serialized fields.
/// </summary>
[AddComponentMenu("Ittle 2/Status/Affect Droppable status")]
public class DroppableStatus : StatusComponent, EntityDroppable.IDropAffector
{
 [SerializeField]
 int _droppablePrio;

 [SerializeField]
 private bool _forceDrop;

 [SerializeField]
 private bool _preventDrop;

 [SerializeField]
 private TableChangeMode _tableChange;


 [SerializeField]
 private DropTable _specificTable;

 public enum TableChangeMode
 {
  None,
  AlwaysMain,
  AlwaysSuper,
  AlwaysSpecific
 }

 private class State
 {
  public EntityDroppable droppable;
 }

 int EntityDroppable.IDropAffector.Priority
 {
  get { return _droppablePrio; }
 }

 bool EntityDroppable.IDropAffector.ForceDrop(EntityDroppable droppable)
 {
  return _forceDrop;
 }

 bool EntityDroppable.IDropAffector.PreventDrop(EntityDroppable droppable)
 {
  return _preventDrop;
 }

 DropTable EntityDroppable.IDropAffector.ChangeTable(DropTable wanted, DropTable main, DropTable super, EntityDroppable droppable)
 {
  // Example: AlwaysSuper returns the super table whatever was wanted, and None passes the wanted
  // table through unchanged.
  if(_tableChange == TableChangeMode.None)
   return wanted;
  if(_tableChange == TableChangeMode.AlwaysMain)
   return main;
  if(_tableChange == TableChangeMode.AlwaysSuper)
   return super;
  if(_tableChange == TableChangeMode.AlwaysSpecific)
   return _specificTable;
  return wanted;
 }

 protected override object DoMakeData()
 {
  return new State();
 }

 protected override void DoActivate(Status data, object state)
 {
  State s = (State)state;
  // The droppable is kept in State so deactivation removes the affector from the same component it
  // was added to. Entities without an EntityDroppable are left alone.
  s.droppable = data.Entity.GetEntityComponent<EntityDroppable>();
  if(s.droppable != null)
   s.droppable.AddAffector(this);
 }

 protected override void DoDeactivate(Status data, bool cancel, object state)
 {
  State s = (State)state;
  if(s.droppable != null)
   s.droppable.RemoveAffector(this);
 }
}

/// <summary>
/// Ends the status after _counter qualifying hits on the entity, counted by a per-activation
/// listener in State.
/// </summary>
[AddComponentMenu("Ittle 2/Status/Hit counted status")]
public class HitCountedStatus : StatusComponent
{
 [SerializeField]
 private int _hitPrio;

 [SerializeField]
 private int _counter = 1;

 [SerializeField]
 private float _minDmg = 1f;

 private class State : HittableObjectData.IHitListener
 {
  private int counter;
  private float minDmg;
  private int prio;
  private EntityHittable hittable;

  public bool isStopped;

  int HittableObjectData.IHitListener.Priority { get { return prio; } }
  bool HittableObjectData.IHitListener.HandleHit(ref HitData data, ref HitResult inResult)
  {
   // A hit for which IsDamageMoreThan(minDmg) is false does not count. Every path returns true.
   if(!data.IsDamageMoreThan(minDmg))
    return true;
   // Example: with counter 3, the first two qualifying hits drop it to 2 and 1, and the third
   // reaches 0 and sets isStopped. A counter of 1 or less stops on the first qualifying hit.
   if(--counter > 0)
    return true;
   isStopped = true;
   return true;
  }

  public void Init(int counter, float minDmg, int prio, EntityHittable hittable)
  {
   isStopped = false;
   this.counter = counter;
   this.minDmg = minDmg;
   this.prio = prio;
   this.hittable = hittable;
   hittable.RegisterListener(this);
  }

  public void Stop()
  {
   if(hittable != null)
    hittable.UnregisterListener(this);
   // Clearing hittable turns a second Stop into a no-op.
   hittable = null;
  }
 }

 protected override object DoMakeData()
 {
  return new State();
 }

 protected override void DoActivate(Status data, object state)
 {
  State s = (State)state;
  EntityHittable hittable = data.Entity.GetEntityComponent<EntityHittable>();
  // Without an EntityHittable, Init never runs and hits never end the status.
  if(hittable != null)
   s.Init(_counter, _minDmg, _hitPrio, hittable);
 }

 protected override void DoDeactivate(Status data, bool cancel, object state)
 {
  State s = (State)state;
  s.Stop();
 }

 protected override bool DoUpdate(Status data, float dt, object state)
 {
  // Returning true makes StatusObject.UpdateObject report the status as finished.
  if(((State)state).isStopped)
   return true;
  return false;
 }
}

/// <summary>
/// Absorbs hits whose normal falls inside any configured cone. It zeroes the matching damage
/// entries and plays _blockEffect when at least one was zeroed.
/// </summary>
[AddComponentMenu("Ittle 2/Status/Invulnerable status")]
public class InvulnerableStatus : StatusComponent
{
 [SerializeField]
 private int _hitPrio;
	
 [SerializeField]
 private AngleData[] _angles;

 [SerializeField]
 private DamageType[] _elements;

 [SerializeField]
 private bool _anyElement;

 [SerializeField]
 private bool _invertElements;

 [SerializeField]
 private BaseQuickEffect _blockEffect;
	
 [System.Serializable]
 public class AngleData
 {
  public bool abs;
  public float angle;
  public Vector3 forward = Vector3.forward;
  public bool absAngle;
 }

 private struct RealAngleData
 {
  public Vector3 forward;
  public float cosAng;
  public bool abs;
  public bool absAng;

  public RealAngleData(AngleData data)
  {
   forward = data.forward;
   // Stores the cosine of half the cone angle. Example: angle 90 gives cos 45° ≈ 0.707, so a hit
   // matches when its dot with forward exceeds that, meaning within 45° either side. The
   // comparison treats forward and the hit normal as unit vectors.
   cosAng = Mathf.Cos(data.angle * Mathf.Deg2Rad * 0.5f);
   abs = data.abs;
   absAng = data.absAngle;
  }
 }

 private class State : HittableObjectData.IHitListener
 {
  private RealAngleData[] realAngles;
  private int hitPrio;
  private InvulnerableStatus owner;
  private Entity entity;
  private EntityHittable hittable;

  public State(InvulnerableStatus owner, RealAngleData[] realAngles)
  {
   this.owner = owner;
   this.hitPrio = owner._hitPrio;
   this.realAngles = realAngles;
  }

  int HittableObjectData.IHitListener.Priority { get { return hitPrio; } }
  bool HittableObjectData.IHitListener.HandleHit(ref HitData data, ref HitResult inResult)
  {
   // AngleMatch runs first, and the && short-circuit means ElementMatch, which zeroes damage, only
   // runs for hits inside a cone.
   if(InvulnerableStatus.AngleMatch(realAngles, data.Normal, entity) &&
      owner.ElementMatch(data.GetDamageData()))
   {
    EffectFactory.Instance.PlayQuickEffect(owner._blockEffect, data.Point, data.Normal, entity.SoundContext);
   }
   return true;
  }

  public void Init(Entity ent)
  {
   entity = ent;
   hittable = ent.GetEntityComponent<EntityHittable>();
   if(hittable != null)
    hittable.RegisterListener(this);
  }

  public void Stop()
  {
   if(hittable != null)
    hittable.UnregisterListener(this);
  }
 }

 /// <summary>
 /// Converted once, on the first DoMakeData, and shared by all States. With no angles configured it
 /// stays null, and AngleMatch treats null as matching every direction.
 /// </summary>
 private RealAngleData[] savedRealAngles;
 private RealAngleData[] GetRealAngles()
 {
  if(savedRealAngles == null)
  {
   if(_angles != null && _angles.Length > 0)
   {
    savedRealAngles = new RealAngleData[_angles.Length];
    for(int i = 0; i < _angles.Length; i++)
     savedRealAngles[i] = new RealAngleData(_angles[i]);
   }
  }
  return savedRealAngles;
 }

 private static bool AngleMatch(RealAngleData[] realAngles, Vector3 dir, Entity ent)
 {
  if(realAngles == null || realAngles.Length == 0) // No angles, instant match.
   return true;
		
  for(int i = 0; i < realAngles.Length; i++)
  {
   var r = realAngles[i];
   Vector3 fwd = realAngles[i].forward;
   // With abs set, forward is taken in world space. Otherwise it is rotated by the entity's
   // RealTransform.
   if(!r.abs)
    fwd = ent.RealTransform.TransformDirection(fwd);
   float dot = Vector3.Dot(fwd, dir);
   // absAng takes |dot|, so the cone also matches the exact opposite direction.
   if(r.absAng)
    dot = Mathf.Abs(dot);
   if(dot > r.cosAng)
    return true;
  }
  return false;
 }

 private bool ElementMatch(HitData.DamageInstance.Data[] data)
 {
  bool any = false;
  for(int i = 0; i < data.Length; i++)
  {
   bool contained = ContainsElement(data[i].type, _elements);
   // Example: with _elements {Fire}, a Fire entry is zeroed. With _invertElements set, only
   // entries not listed are zeroed. _anyElement zeroes every entry.
   if(_anyElement || contained ^ _invertElements)
   {
    data[i].damage = 0;
    any = true;
   }
  }
  return any;
 }

 private static bool ContainsElement(DamageType dmg, DamageType[] allTypes)
 {
  return System.Array.IndexOf(allTypes, dmg) != -1;
 }

 protected override object DoMakeData()
 {
  return new State(this, GetRealAngles());
 }

 protected override void DoActivate(Status data, object state)
 {
  State s = (State)state;
  Entity entity = data.Entity;
  s.Init(entity);
 }

 protected override void DoDeactivate(Status data, bool cancel, object state)
 {
  State s = (State)state;
  s.Stop();
 }
}

/// <summary>
/// Registers the component itself as a hit listener while active. It modifies only hits whose
/// SrcTag equals _attackSrcTag (any source when the tag is empty) and whose damage passes
/// IsDamageMoreThan(_minDamageBeforeModify).
/// </summary>
[AddComponentMenu("Ittle 2/Status/Hit modifying status")]
public class HitModifyingStatus : StatusComponent, HittableObjectData.IHitListener
{
 [SerializeField]
 private int _hitPrio;

 [SerializeField]
 private float _minDamageBeforeModify;

 [SerializeField]
 private bool _useDmgMul;

 [SerializeField]
 private bool _useDmgAdd;

 [SerializeField]
 private float _dmgMul = 1f;

 [SerializeField]
 private float _dmgAdd;

 [SerializeField]
 private float _dmgAddMin;

 private class State
 {
  public EntityHittable hittable;
 }

 [SerializeField]
 private string _attackSrcTag;

 [SerializeField]
 private HitData.BaseDamage _addDamage;

 int HittableObjectData.IHitListener.Priority { get { return _hitPrio; } }
 bool HittableObjectData.IHitListener.HandleHit(ref HitData data, ref HitResult inResult)
 {
  if(!string.IsNullOrEmpty(_attackSrcTag) && data.SrcTag != _attackSrcTag)
   return true;
  if(data.IsDamageMoreThan(_minDamageBeforeModify))
  {
   // Extra damage is combined before the multiplier, so the added damage is scaled by _dmgMul as
   // well.
   if(!_addDamage.IsEmpty)
    data.Combine(_addDamage);
   if(_useDmgMul)
    data.MultiplyDamage(_dmgMul, true);
   if(_useDmgAdd)
    data.AddDamage(_dmgAdd, _dmgAddMin);
  }
  return true;
 }

 protected override object DoMakeData()
 {
  return new State();
 }

 protected override void DoActivate(Status data, object state)
 {
  State s = (State)state;
  s.hittable = data.Entity.GetEntityComponent<EntityHittable>();
  if(s.hittable != null)
   s.hittable.RegisterListener(this);
 }

 protected override void DoDeactivate(Status data, bool cancel, object state)
 {
  State s = (State)state;
  if(s.hittable != null)
   s.hittable.UnregisterListener(this);
 }
}

/// <summary>
/// While registered on the entity's LocalMods, multiplies only the value named _valueName. Example:
/// multiplier 0.5 turns 10 into 5. Any other name returns false, leaving the value unchanged.
/// </summary>
[AddComponentMenu("Ittle 2/Status/General float status")]
public class GeneralFloatStatus : StatusComponent, EntityDataModifier.IModifier, EntityDataModifier.IGeneralFloat
{
	[SerializeField]
	private string _valueName;

	[SerializeField]
	private float _multiplier = 1f;

	bool EntityDataModifier.IGeneralFloat.ModifyValue(string name, ref float value)
	{
		if(name != _valueName)
			return false;
		value *= _multiplier;
		return true;
	}

	protected override void DoActivate(Status data, object state)
	{
		data.Entity.LocalMods.RegisterModifier(this);
	}

	protected override void DoDeactivate(Status data, bool cancel, object state)
	{
		data.Entity.LocalMods.UnregisterModifier(this);
	}
}

[AddComponentMenu("Ittle 2/Status/Effect adding status")]
public class EffectAddingStatus : StatusComponent, EntityDataModifier.IModifier, EntityDataModifier.IEffectAdder
{
	[System.Serializable]
	public class Data
	{
		public EntityDataModifier.AdditionalEffectType type;
		public BaseQuickEffect effect;
	}
	[SerializeField]
	private Data[] _data;

	/// <summary>
	/// Searching from the end means the last entry for a type wins if a type appears twice. Returns
	/// null when no entry has that type.
	/// </summary>
	BaseQuickEffect EntityDataModifier.IEffectAdder.GetEffect(EntityDataModifier.AdditionalEffectType type)
	{
		for(int i = _data.Length - 1; i >= 0; i--)
		{
			if(_data[i].type == type)
				return _data[i].effect;
		}
		return null;
	}

	protected override void DoActivate(Status data, object state)
	{
		data.Entity.LocalMods.RegisterModifier(this);
	}

	protected override void DoDeactivate(Status data, bool cancel, object state)
	{
		data.Entity.LocalMods.UnregisterModifier(this);
	}
}

/// <summary>
/// While active, offers _multiplier to the entity's LocalMods as a move speed value.
/// </summary>
[AddComponentMenu("Ittle 2/Status/Move speed status")]
public class MoveSpeedStatus : StatusComponent, EntityDataModifier.IModifier, EntityDataModifier.IMoveSpeed
{
 [SerializeField]
 private float _multiplier = 1f;

 float EntityDataModifier.IMoveSpeed.Value
 {
  get { return _multiplier; }
 }

 protected override void DoActivate(Status data, object state)
 {
  data.Entity.LocalMods.RegisterModifier(this);
 }

 protected override void DoDeactivate(Status data, bool cancel, object state)
 {
  data.Entity.LocalMods.UnregisterModifier(this);
 }
}

[AddComponentMenu("Ittle 2/Status/Status prevent status")]
public class StatusPreventStatus : StatusComponent, EntityStatusable.IStatusAffector
{
 [SerializeField]
	int _statusPrio;

	[System.Serializable]
	public class Data
	{
		public StatusType status;
		public float immuneChance;
	}

	[SerializeField]
	private Data[] _data;

	[SerializeField]
	private float _allImmuneChance;

	private class State
	{
		public EntityStatusable statusable;
	}

	int EntityStatusable.IStatusAffector.Priority { get { return _statusPrio; } }
	/// <summary>
	/// Each matching entry gets its own roll, then a separate roll on _allImmuneChance follows.
	/// Example: immuneChance 0.25 blocks about a quarter of tries, and a failed roll still falls
	/// through to the general chance. A chance of 0 never blocks.
	/// </summary>
	bool EntityStatusable.IStatusAffector.PreventStatus(StatusType type)
	{
		if(_data != null)
		{
			for(int i = 0; i < _data.Length; i++)
			{
				if(type == _data[i].status && UnityEngine.Random.value < _data[i].immuneChance)
					return true;
			}
		}
		return UnityEngine.Random.value < _allImmuneChance;
	}

	protected override object DoMakeData()
	{
		return new State();
	}

	protected override void DoActivate(Status data, object state)
	{
		State s = (State)state;
		s.statusable = data.Entity.GetEntityComponent<EntityStatusable>();
		if(s.statusable != null)
			s.statusable.RegisterAffector(this);
	}

	protected override void DoDeactivate(Status data, bool cancel, object state)
	{
		State s = (State)state;
		if(s.statusable != null)
			s.statusable.UnregisterAffector(this);
	}
}

/// <summary>
/// Ends the status once its per-activation timer, started at _time, runs down to zero or below.
/// </summary>
[AddComponentMenu("Ittle 2/Status/Timed status")]
public class TimedStatus : StatusComponent
{
 [SerializeField]
 private float _time = 1f;

 private class State
 {
  public float timer;
  public State(TimedStatus s)
  {
   this.timer = s._time;
  }
 }

 protected override object DoMakeData()
 {
  return new State(this);
 }

 protected override bool DoUpdate(Status data, float dt, object state)
 {
  State s = (State)state;
  // Example: with _time 1 and dt 0.4, the timer goes 0.6, 0.2, then -0.2, so the third update ends
  // the status.
  s.timer -= dt;
  if(s.timer > 0)
   return false;
  return true;
 }

 protected override void DoSaveState(IDataSaver saver, Status data, object state)
 {
  // Saving the remaining time under "time" lets a loaded status resume where it stopped instead of
  // restarting at _time.
  saver.SaveFloat("time", ((State)state).timer);
 }

 protected override void DoReadState(IDataSaver saver, Status data, object state)
 {
  ((State)state).timer = saver.LoadFloat("time");
 }
}
