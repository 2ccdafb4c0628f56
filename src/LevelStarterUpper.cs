/*
 * Runs queued startup callbacks spread over frames. Each Update runs callbacks until about 45 ms
 * have passed, and logs any exception without stopping the queue. Once the queue is empty, it logs
 * the totals and destroys itself. Instance is found or created on demand through SystemRoot.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using Debug = UnityEngine.Debug;

public class LevelStarterUpper : MonoBehaviour
{
	public delegate void StartFunc();

	Queue<StartFunc> funcs = new Queue<StartFunc>();
	int count = 0;
	int framecount = 0;

	public void Add(StartFunc f)
	{
		funcs.Enqueue(f);
	}

	void Update()
	{
		if ( funcs.Count == 0 )
		{
			// This runs on the first frame that finds the queue empty, so framecount counts only
			// frames that did work.
			Debug.Log( "Inited " + count + " objects in " + framecount + " frames" );
			Destroy( gameObject );
			return;
		}
		framecount++;
		var stopwatch = Stopwatch.StartNew();
		// The stopwatch starts at zero, so at least one callback runs per frame even if it is
		// slow.
		while ( funcs.Count > 0 && stopwatch.ElapsedMilliseconds < 45 )
		{
			count++;
			var f = funcs.Dequeue();
			try
			{
				f();
			}
			catch ( Exception e )
			{
				Debug.LogException(e);
			}
		}
		stopwatch.Stop();
	}

	static LevelStarterUpper instance;

	public static LevelStarterUpper Instance
	{
		get
		{
			if ( instance == null )
			{
				instance = SystemRoot.FindOrMakeSystemObject<LevelStarterUpper>("LevelIniter", true);
			}
			return instance;
		}
	}
}
