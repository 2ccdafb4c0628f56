/*
 * Keeps pushed presence tags sorted by priority and reports the top one to a platform sink.
 * Callers get a Tag from PushPresence through the static Instance and call Stop to remove it; both
 * push and removal mark the list changed and re-enable the component. The next Update sends the
 * top tag, or the data's base id when none are pushed, only if it differs from the last one sent,
 * and a later Update with nothing changed disables the component. Without a sink, Instance hands
 * out a listener whose tags do nothing.
 */
using UnityEngine;
using System.Collections.Generic;

	public class PresenceListener : MonoBehaviour, IPresenceListener {
		[SerializeField] PresenceData _currentData;
		
		PresenceData CurrentData { get {
				if(_currentData == null) {
					_currentData = Resources.Load<PresenceData>("Presence/Data");
					if(_currentData == null) _currentData = ScriptableObject.CreateInstance<PresenceData>();
				}
				return _currentData;
			} }
		
		PresenceListener.IPresenceSink currentSink;
		
		void Setup(PresenceListener.IPresenceSink sink) {
			currentSink = sink;
		}
		
		List<RealTag> currentTags = new List<RealTag>();
		
		RealTag PushTag(PresenceId id, int prio) {
			changed = true;
			enabled = true;
			
			var tag = new RealTag(this, id, prio);
			// Inserting before the first strictly higher priority keeps ascending order with the
			// newest last among equals, e.g. priorities [1,3] plus a new 3 give [1,3,3new], so the
			// new tag wins.
			for(int i = 0; i < currentTags.Count; i++) {
				if(prio < currentTags[i].Prio) {
					currentTags.Insert(i, tag);
					return tag;
				}
			}
			currentTags.Add(tag);
			return tag;
		}
		void ClearTag(RealTag tag) {
			changed = true;
			enabled = true;
			currentTags.Remove(tag);
		}
		
		PresenceId GetPrioTag() {
			if(currentTags.Count == 0)
				return CurrentData.BaseId;
			// The last element holds the highest priority.
			return currentTags[currentTags.Count - 1].Id;
		}

		PresenceId oldTag;
		bool changed;
		
		void Update() {
			if(!changed) {
				// Switching off when idle stops per-frame polling until the next push or stop.
				enabled = false;
				return;
			}
			changed = false;
			var newTag = GetPrioTag();
			if(newTag != oldTag) {
				oldTag = newTag;
				currentSink.SetPresence(newTag, CurrentData);
			}
		}
		
		public abstract class Tag {
			PresenceListener owner;
			public Tag(PresenceListener owner) { this.owner = owner; }
			
			protected abstract void DoStop(PresenceListener owner);
			
			public void Stop() {
				PresenceListener target = owner;
				// The owner is cleared before DoStop so a second Stop does nothing.
				owner = null;
				if(target != null) DoStop(target);
			}
		}
		
		class RealTag : Tag {
			PresenceId id;
			int prio;
			
			public RealTag(PresenceListener owner, PresenceId id, int prio) : base(owner) {
				this.id = id;
				this.prio = prio;
			}
			
			public PresenceId Id { get { return id; } }
			public int Prio { get { return prio; } }
			
			protected override void DoStop(PresenceListener owner) {
				owner.ClearTag(this);
			}
		}
		
		PresenceListener.Tag IPresenceListener.PushPresence(PresenceId id, int prio) {
			return PushTag(id, prio);
		}
		
		public interface IPresenceSink {
			void SetPresence(PresenceId id, PresenceData data);
		}
		
		class DummyListener : IPresenceListener {
			PresenceListener.Tag IPresenceListener.PushPresence(PresenceId id, int prio) {
				return new DummyTag();
			}
			
			class DummyTag : Tag {
				public DummyTag() : base(null) {}
				protected override void DoStop(PresenceListener owner) {}
			}
		}
		
		static IPresenceListener instance;
		public static IPresenceListener Instance { get {
				if(instance == null) {
					var sink = LoadSink();
					if(sink == null) instance = new DummyListener();
					else {
						var newObj = SystemRoot.FindOrMakeSystemObject<PresenceListener>("Presence", false);
						newObj.Setup(sink);
						instance = newObj;
					}
				}
				return instance;
			} }
		
		static PresenceListener.IPresenceSink LoadSink() {
			return Utility.CallCreateMethod<PresenceListener.IPresenceSink>(PlatformInfo.Current.PresenceSinkName, "Create", null);
		}
	}
