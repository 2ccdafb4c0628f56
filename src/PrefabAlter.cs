using UnityEngine;
using System;
using System.Collections.Generic;

/// <summary>
/// Prefab alter.
/// </summary>
[ExecuteInEditMode]
public class PrefabAlter : MonoBehaviour
{
    /// <summary>
    /// Gets the prefab.
    /// </summary>
	public GameObject Prefab
    {
        get { return _prefab; }
    }

    [UnityEngine.SerializeField]
    private GameObject _prefab;

    [UnityEngine.SerializeField]
    private PrefabAlterData _data;

    [Serializable]
    public class AddPrefabData
    {
        public string targetLink;
        public string id;
        public GameObject prefab;

        public AddPrefabData() { }

        /// <summary>
        /// Also replaces null fields with empty strings. For example, targetLink "Arm", id "a" and
        /// prefab "Gun" give "Arm.a.Gun". Empty parts and their dots are dropped.
        /// </summary>
        public string GetFullId()
        {
            if (string.IsNullOrEmpty(id))
                id = string.Empty;
            
			if (string.IsNullOrEmpty(targetLink))
                targetLink = string.Empty;

			return (!string.IsNullOrEmpty(targetLink) ? targetLink + '.' : string.Empty) +
				id +
				(prefab != null ? '.' + prefab.name : string.Empty);
		}
	}

    [UnityEngine.SerializeField]
    private AddPrefabData[] _addPrefabs;

    /// <summary>
    /// The inst.
    /// </summary>
    [UnityEngine.SerializeField]
    private GameObject _currInst;
    /// <summary>
    /// The prefab.
    /// </summary>
	[UnityEngine.SerializeField]
    private GameObject _currPrefab;
    /// <summary>
    /// The tracked data.
    /// </summary>
    [UnityEngine.SerializeField]
    private List<TrackData> _trackers;

    [Serializable]
	public class TrackData
    {
        public string targetLink;
        public GameObject inst;
		public GameObject prefab;
		public PrefabAlterData data;

		public TrackData(string targetLink, GameObject inst, GameObject prefab, PrefabAlterData data)
		{
			this.targetLink = targetLink;
            this.inst = inst;
			this.prefab = prefab;
            this.data = data;
		}
	}

    /// <summary>
    /// Gets the add prefabs.
    /// </summary>
    /// <returns>The add prefabs.</returns>
	public AddPrefabData[] GetAddPrefabs()
	{
		return _addPrefabs;
	}
    /// <summary>
    /// Gets the data for added
    /// </summary>
    /// <returns>The data for added.</returns>
    /// <param name="a">The added prefab data.</param>
	public PrefabAlterData GetDataForAdded(AddPrefabData a)
	{
		// This adds a PrefabAlterData component when no existing one matches, and it can do so in
		// edit mode.
		return GetLocalData(a.GetFullId());
	}

	/// <summary>
	/// Gets the local data with the specified id tag, adding it if missing.
	/// </summary>
	private PrefabAlterData GetLocalData(string trackname)
	{
		// Matching is on the exact IdTag, and with duplicates the first component found wins.
		var datas = GetComponents<PrefabAlterData>();
		for (int i = 0; i < datas.Length; i++)
	   		if (datas[i].IdTag == trackname)
	   			return datas[i];
		var data = gameObject.AddComponent<PrefabAlterData>();
	    data.IdTag = trackname;
	    return data;
	}

    /// <summary>
    /// Updates the inst data by the instantiated object.
    /// This method can be called many times.
    /// </summary>
	public void UpdateInstData()
	{
		if (_currInst != null)
		{
			// Own data is applied first, then the trackers from last to first, each against
			// _currInst. Trackers whose inst or data is null or destroyed are skipped.
			Data.ApplyData(_currInst, _currInst);
			if (_trackers != null)
			for (int i = _trackers.Count - 1; i >= 0; i--)
			{
				var track = _trackers[i];
				if (track.inst != null && track.data != null)
					track.data.ApplyData(track.inst, _currInst);
			}
		}
	}

	/// <summary>
	/// Does nothing unless both objects exist.
	/// </summary>
	private static void ResetInstTrans(GameObject inst, GameObject prefab)
	{
		if (inst != null && prefab != null)
		{
			var T = inst.transform;
			var I = prefab.transform;
			T.localPosition = I.localPosition;
			T.localRotation = I.localRotation;
			T.localScale = I.localScale;
		}
	}

	/// <summary>
	/// Gets the data.
	/// </summary>
    /// <value>The data.</value>
	public PrefabAlterData Data
	{
		get
		{
			// Reading Data can add a component to this object.
			if (_data == null)
			{
				_data = GameObjectUtility.GetOrAddComponent<PrefabAlterData>(gameObject);
			}
			return _data;
		}
	}
}
