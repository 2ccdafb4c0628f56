/*
 * Blocks player respawning through PlayerRespawnInhibit tags. A named tag lives in a static
 * dictionary shared by every instance that uses that name, so several observers hold one inhibit
 * and any of them can free it. Without a name, each instance owns its own tag. It takes that tag
 * on activation and frees it on deactivation, reset or disable.
 */
using UnityEngine;
using System.Collections.Generic;

[AddComponentMenu("Ittle 2/Room/Event observers/Inhibit respawn observer")]
public class InhibitRespawnEventObserver : RoomEventObserver
{
	[SerializeField]
	private string _namedTag;
	[SerializeField]
	private bool _inhibit = true;
	[SerializeField]
	private bool _safetyReset;
	private PlayerRespawnInhibit.InhibitTag spawnTag;
	private static Dictionary<string, PlayerRespawnInhibit.InhibitTag> namedTags = new Dictionary<string, PlayerRespawnInhibit.InhibitTag>();
		
	private void UpdateNamedTag(bool forceReset)
	{
		// The else branch frees and removes the named entry; it runs when _inhibit is false or on
		// a forced reset.
		if (this._inhibit && !forceReset)
		{
			PlayerRespawnInhibit.InhibitTag inhibitTag;
			// A tag that is still valid is reused, so repeated fires under one name do not stack
			// inhibits.
			if (namedTags.TryGetValue(this._namedTag, out inhibitTag) && inhibitTag.IsValid())
			{
				return;
			}
			namedTags[this._namedTag] = PlayerRespawnInhibit.InhibitRespawn();
			return;
		}
		else
		{
			PlayerRespawnInhibit.InhibitTag inhibitTag2;
			if (namedTags.TryGetValue(this._namedTag, out inhibitTag2))
			{
				inhibitTag2.Free();
				namedTags.Remove(this._namedTag);
				return;
			}
			return;
		}
	}
		
	protected override void OnFire(bool fast)
	{
		if (!fast && !string.IsNullOrEmpty(this._namedTag))
		{
			this.UpdateNamedTag(false);
		}
	}
		
	protected override void OnActivate(bool activate)
	{
		if (activate)
		{
			if (string.IsNullOrEmpty(this._namedTag))
			{
				if (this.spawnTag != null)
				{
					this.spawnTag.Free();
				}
				this.spawnTag = PlayerRespawnInhibit.InhibitRespawn();
				return;
			}
			this.UpdateNamedTag(false);
			return;
		}
		else
		{
			if (spawnTag != null)
			{
				spawnTag.Free();
			}
			spawnTag = null;
			return;
		}
	}
		
	private void Clear()
	{
		// Named tags are released here only with _safetyReset; otherwise they stay in the shared
		// dictionary after reset and disable.
		if (this._safetyReset && !string.IsNullOrEmpty(this._namedTag))
		{
			this.UpdateNamedTag(true);
		}
		if (spawnTag != null)
		{
			spawnTag.Free();
		}
		spawnTag = null;
	}
		
	protected override void OnReset()
	{
		this.Clear();
	}
		
	protected override void OnDisable()
	{
		this.Clear();
		base.OnDisable();
	}
}
