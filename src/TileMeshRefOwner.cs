/*
 * Rebuilds the baked meshes of the TileMeshReference objects it owns. Background threads build the
 * meshes, and a coroutine applies the finished ones on the main thread within a per-frame time
 * budget. On Awake it either hands itself to a one-shot listener registered through
 * RegisterAwakeListener, or starts Apply with the camera found by name. Apply splits the
 * references into those inside the camera frustum and the rest, and starts one ThreadWorker for
 * each group. It applies the priority group first, then the rest, broadcasting OnLevelPrioRebuild
 * and finally OnLevelRebuild. The running workers are kept in currentThreads so that OnDestroy can
 * abort them.
 */
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using UnityEngine;
using Debug = UnityEngine.Debug;

public class TileMeshRefOwner : MonoBehaviour
{
	public delegate void AwakeListenerFunc(TileMeshRefOwner owner);
	private static AwakeListenerFunc onAwake = null;

	[SerializeField]
	private List<TileMeshReference> _ownedRefs = null;

	/// <summary>
	/// Holds only one listener, replacing any earlier one; the next owner's Awake takes it and
	/// clears it.
	/// </summary>
	public static void RegisterAwakeListener(AwakeListenerFunc func)
	{
		onAwake = func;
	}

	public bool OwnsRef(TileMeshReference reference)
	{
		return _ownedRefs.Contains(reference);
	}

	public void AddReferences(List<TileMeshReference> refs)
	{
		if(_ownedRefs == null) _ownedRefs = new List<TileMeshReference>();
		_ownedRefs.AddRange(refs);
	}

	/// <summary>
	/// True only when the platform allows fast scene loads and the current level data exists and
	/// allows them too.
	/// </summary>
	private bool ShouldSpeedLoad()
	{
		if(PlatformInfo.Current.AllowFastSceneLoad)
		{
			LevelData data = LevelData.GetCurrentData();
			if(data != null)
			{
				return data.AllowFastLoad;
			}
		}
		return false;
	}

	/// <summary>
	/// The per-frame budget in milliseconds for the build that Awake starts.
	/// </summary>
	static int MaxFrameTime = 30;

	private class ThreadWorker
	{
		private Thread thread;

		/// <summary>How many slots a failed builder left empty; set when the worker ends.</summary>
		public volatile int Failed;

		public ThreadWorker(Stopwatch clock, List<TileMeshReference> inRefs, TileBaking.OutMesh[] outMeshes)
		{
			// Preparation runs on the calling thread before the thread starts; the thread only
			// calls the returned closures.
			List<TileMeshReference.PrepareMeshFunc> builders = new List<TileMeshReference.PrepareMeshFunc>(inRefs.Count);
			for (int i = 0; i < inRefs.Count; i++) {
				builders.Add (inRefs [i].PrepareForThreading ());
			}

			thread = new Thread(()=> {
				Failed = ThreadFunc(clock, builders, outMeshes);
			});
			thread.Start ();
		}

		/// <summary>
		/// Result i goes to slot i, which ApplyMeshes polls. An exception is logged and leaves the
		/// later slots empty; their count is returned.
		/// </summary>
		private static int ThreadFunc(Stopwatch clock, List<TileMeshReference.PrepareMeshFunc> inRefs, TileBaking.OutMesh[] outMeshes)
		{
			clock.Start ();
			int i = 0;
			try {
				for (; i < inRefs.Count; i++) {
					TileBaking.OutMesh om = inRefs [i] ();
					outMeshes [i] = om;
				}
			} catch(System.Exception ex)
			{
				Debug.LogError (ex.Message + "\n" + ex.StackTrace);
			}
			clock.Stop ();
			// For example, ten builders with index 6 throwing leave i at 6, so slots 0 to 5 are
			// filled and 4 is returned.
			return inRefs.Count - i;
		}

		public void Stop()
		{
			thread.Abort ();
		}
	}

	private static bool AnyDone(TileBaking.OutMesh[] meshes)
	{
		for (int i = 0; i < meshes.Length; i++) {
			if(meshes[i] != null) return true;
		}
		return false;
	}

	/// <summary>
	/// refCounter counts the references not yet applied, and the loop ends once that count falls to
	/// the number the worker will never fill. Failed stays 0 until the thread ends, so with 10
	/// references and 4 failures the loop keeps polling at 4 left until Failed becomes 4.
	/// </summary>
	private static IEnumerator ApplyMeshes(Stopwatch clock, List<TileMeshReference> refs, TileBaking.OutMesh[] meshes, ThreadWorker worker, int frameTime)
	{
		int refCounter = refs.Count;
		while(refCounter > worker.Failed)
		{
			// When nothing is ready, wait a frame and then restart the clock so that it measures
			// only the new frame.
			if (!AnyDone (meshes)) {
				yield return null;
				clock.Reset ();
				clock.Start ();
			}

			for (int i = 0; i < meshes.Length; i++) {
				// The clock is checked before each slot, so one frame applies meshes until the
				// budget is used up.
				if(clock.ElapsedMilliseconds > frameTime)
				{
					yield return null;
					clock.Reset ();
					clock.Start ();
				}
				if(meshes[i] != null)
				{
					refCounter--;
					TileBaking.OutMesh om = meshes[i];
					// The slot is cleared before applying, so each mesh is taken only once and
					// AnyDone sees only new results.
					meshes[i] = null;
					refs[i].ApplyMesh(om);
				}
			}
		}
	}

	public delegate void OnEventFunc();

	public IEnumerator Apply(Camera cam, Vector3 P, int frameTime, OnEventFunc onPrioDone = null)
	{
		int frameCnt = Time.frameCount;
		// Polls each frame until a camera is found, then uses its position as the sort point.
		while(cam == null)
		{
			yield return null;
			cam = TileMeshRefOwner.FindCamera ();
			if(cam != null) P = cam.transform.position;
		}

		Stopwatch clock = Stopwatch.StartNew ();
		TileMeshReference[] refs = _ownedRefs.ToArray();
		// A renderer carrying every material of the references stays alive until both passes are
		// done.
		GameObject dummyMesh = TileMeshReference.MakeDummyMatMesh (refs);
		List<TileMeshReference> prioRefs;
		List<TileMeshReference> secRefs;
		// SortReferences needs a camera, which the loop above guarantees.
		TileMeshReference.SortReferences (refs, cam, P, out prioRefs, out secRefs);
		currentThreads = new List<ThreadWorker> ();

		TileBaking.OutMesh[] prioMeshes = new TileBaking.OutMesh[prioRefs.Count];
		TileBaking.OutMesh[] secMeshes = new TileBaking.OutMesh[secRefs.Count];
		Stopwatch prioClock = new Stopwatch ();
		Stopwatch secClock = new Stopwatch ();
		// Both workers start at once, so the secondary meshes are built while the priority ones
		// are applied.
		ThreadWorker prioWorker = new ThreadWorker (prioClock, prioRefs, prioMeshes);
		ThreadWorker secWorker = new ThreadWorker (secClock, secRefs, secMeshes);
		currentThreads.Add (prioWorker);
		currentThreads.Add (secWorker);

		bool speedLoad = ShouldSpeedLoad();
		// With frameTime 30, the priority pass gets 60 ms per frame. The second pass gets 30 ms,
		// or 60 ms when speed loading; speed loading also delays onPrioDone and its broadcast
		// until after the second pass.
		int prioFrameTime = frameTime * 2;
		int normalFrameTime = frameTime;
		if (speedLoad)
			normalFrameTime = prioFrameTime;

		yield return StartCoroutine (ApplyMeshes (clock, prioRefs, prioMeshes, prioWorker, prioFrameTime));
		if(!speedLoad)
		{
			if(onPrioDone != null) onPrioDone();
			GameObjectUtility.BroadcastToAll("OnLevelPrioRebuild", null);
		}
		yield return StartCoroutine (ApplyMeshes (clock, secRefs, secMeshes, secWorker, normalFrameTime));
		if(speedLoad)
		{
			if(onPrioDone != null) onPrioDone();
			GameObjectUtility.BroadcastToAll("OnLevelPrioRebuild", null);
		}

		currentThreads.Clear ();
		currentThreads = null;
		TileMeshReference.DestroyDummyMatMesh (dummyMesh);

		frameCnt = Time.frameCount - frameCnt;
		Debug.Log ("setup of " + refs.Length + " meshes took " + frameCnt + " frames (" + prioRefs.Count + " meshes in priority). Threads finished in "+ prioClock.ElapsedMilliseconds + ", " + secClock.ElapsedMilliseconds + " ms");

		GameObjectUtility.BroadcastToAll("OnLevelRebuild", null);
	}

	/// <summary>
	/// Camera.main is used only when it is named "Main Camera"; otherwise all cameras are scanned
	/// for that name, and null is returned if none has it.
	/// </summary>
	private static Camera FindCamera()
	{
		if (Camera.main != null && Camera.main.name == "Main Camera")
			return Camera.main;
		Camera[] cams = UnityEngine.Object.FindObjectsOfType<Camera>();
		for (int i = 0; i < cams.Length; i++) {
			if(cams[i].name == "Main Camera")
			{
				return cams[i];
			}
		}
		return null;
	}

	private void Awake()
	{
		// The listener is cleared before the call, so it runs once and may register another
		// listener for the next owner.
		AwakeListenerFunc func = onAwake;
		onAwake = null;
		if(func != null)
		{
			func(this);
		}
		else
		{
			Camera cam = FindCamera ();
			StartCoroutine (Apply (cam, cam != null ? cam.transform.position : Vector3.zero, MaxFrameTime));
		}
	}


	/// <summary>
	/// Non-null only while Apply is building, so OnDestroy aborts workers only during a build.
	/// </summary>
	private List<ThreadWorker> currentThreads;

	private void OnDestroy()
	{
		if(currentThreads != null)
		{
			Debug.Log ("Aborting mesh baking threads");
			for (int i = 0; i < currentThreads.Count; i++) {
				currentThreads [i].Stop ();
			}
		}
	}
}
