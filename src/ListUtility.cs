/*
 * In-place Fisher–Yates shuffles of arrays and lists that use Unity's random generator.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public static class ListUtility
{
	private static void Swap<T>(ref T a, ref T b)
	{
		T temp = a;
		a = b;
		b = temp;
	}

	public static void Shuffle<T>(this T[] list)
	{
		int n = list.Length;
		for ( int i = n-1; i > 0; i-- )
		{
			// The integer Random.Range excludes its upper bound, so j is in 0..i and an item may
			// stay where it is.
			Swap( ref list[i], ref list[UnityEngine.Random.Range(0, i+1)] );
		}
	}

	public static void Shuffle<T>(this List<T> list)
	{
		int n = list.Count;
		for ( int i = n-1; i > 0; i-- )
		{
			// Same pick as the array version: any index from 0 to i.
			int j = UnityEngine.Random.Range(0, i+1);
			T t = list[i];
			list[i] = list[j];
			list[j] = t;
		}
	}
}
