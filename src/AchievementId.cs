using UnityEngine;

/// <summary>
/// An achievement; a game-specific reward for completing some criteria
/// </summary>
[PersistentScriptableObject]
public class AchievementId : ScriptableObject
{

}
