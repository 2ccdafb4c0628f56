using System;
using UnityEngine;

/// <summary>
/// A marker point on the map. AltIcon is one of its other looks: a name, an icon and the
/// animator that plays it.
/// </summary>
public class MapMarkerPoint
{
	[Serializable]
	public class AltIcon
	{
		public string name;
		public Texture2D icon;
		public string animator;
	}
}
