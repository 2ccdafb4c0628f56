using System.Collections.Generic;

/// <summary>
/// Named game events: listeners register for an event name and are called with the data of each
/// event sent under that name. Instance is the game-wide set; room objects keep local sets of their
/// own.
/// </summary>
public class GenericGameEvents {
	public delegate void EventFunc(object data);

	/// <summary>
	/// One registered listener. Stop removes it; stopping twice does nothing.
	/// </summary>
	public class Tag {
		public Tag(GenericGameEvents owner, string eventName, EventFunc func) {
			this.owner = owner;
			this.eventName = eventName;
			this.func = func;
		}

		public void Stop() {
			if( owner != null ) {
				owner.RemoveListener(this);
				owner = null;
			}
		}

		internal GenericGameEvents owner;
		internal string eventName;
		internal EventFunc func;
	}

	private static GenericGameEvents instance;

	public static GenericGameEvents Instance {
		get {
			if( instance == null ) {
				instance = new GenericGameEvents();
			}
			return instance;
		}
	}

	private Dictionary<string, List<Tag>> listeners = new Dictionary<string, List<Tag>>();

	public Tag AddListener(string eventName, EventFunc func) {
		List<Tag> list;
		if( !listeners.TryGetValue(eventName, out list) ) {
			list = new List<Tag>();
			listeners.Add(eventName, list);
		}
		Tag tag = new Tag(this, eventName, func);
		list.Add(tag);
		return tag;
	}

	/// <summary>
	/// Calls the listeners registered when the event is sent, in the order they were added. A
	/// listener may stop itself or others while it is called; a stopped one is not called.
	/// </summary>
	public void SendEvent(string eventName, object data = null) {
		List<Tag> list;
		if( eventName == null || !listeners.TryGetValue(eventName, out list) ) {
			return;
		}
		Tag[] current = list.ToArray();
		for( int i = 0; i < current.Length; i++ ) {
			if( current[i].owner == this && current[i].func != null ) {
				current[i].func(data);
			}
		}
	}

	private void RemoveListener(Tag tag) {
		List<Tag> list;
		if( listeners.TryGetValue(tag.eventName, out list) ) {
			list.Remove(tag);
		}
	}
}
