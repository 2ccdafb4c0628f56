using System.Collections.Generic;

/// <summary>
/// Named events with listeners: the game-wide Instance, or one a room object keeps for its own
/// local events. AddListener returns a tag whose Stop removes that listener.
/// </summary>
public class GenericGameEvents
{
	public delegate void EventFunc(object data);

	public class Tag
	{
		private GenericGameEvents owner;
		private string eventName;
		private EventFunc func;

		public Tag(GenericGameEvents owner, string eventName, EventFunc func)
		{
			this.owner = owner;
			this.eventName = eventName;
			this.func = func;
		}

		public void Stop()
		{
			if (owner != null)
			{
				owner.RemoveListener(eventName, func);
				owner = null;
			}
		}
	}

	private static GenericGameEvents instance;

	public static GenericGameEvents Instance
	{
		get
		{
			if (instance == null)
			{
				instance = new GenericGameEvents();
			}
			return instance;
		}
	}

	private Dictionary<string, List<EventFunc>> listeners = new Dictionary<string, List<EventFunc>>();

	public Tag AddListener(string eventName, EventFunc func)
	{
		List<EventFunc> list;
		if (!listeners.TryGetValue(eventName, out list))
		{
			list = new List<EventFunc>();
			listeners[eventName] = list;
		}
		list.Add(func);
		return new Tag(this, eventName, func);
	}

	private void RemoveListener(string eventName, EventFunc func)
	{
		List<EventFunc> list;
		if (listeners.TryGetValue(eventName, out list))
		{
			list.Remove(func);
		}
	}

	/// <summary>
	/// Tells every listener of the event; a listener may stop itself or add others while it runs.
	/// </summary>
	public void SendEvent(string eventName, object data = null)
	{
		List<EventFunc> list;
		if (eventName == null || !listeners.TryGetValue(eventName, out list) || list.Count == 0)
		{
			return;
		}
		EventFunc[] current = list.ToArray();
		for (int i = 0; i < current.Length; i++)
		{
			current[i](data);
		}
	}
}
