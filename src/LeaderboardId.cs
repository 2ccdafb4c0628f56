/*
 * Asset naming a leaderboard by both a string id and an integer id, exposed read-only.
 */
using UnityEngine;

[PersistentScriptableObject]
public class LeaderboardId : ScriptableObject
{
	[SerializeField] private string _stringId;
	[SerializeField] private int _intId;

	public string StringId {
		get { return _stringId; }
	}

	public int IntId {
		get { return _intId; }
	}
}
