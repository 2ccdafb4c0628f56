/*
 * Static front for game statistics that forwards int and string entries to an uplink created on
 * first use from the current platform's uplink name. If no uplink can be created, a do-nothing
 * uplink stands in, and IsActive then reports false.
 */
using UnityEngine;

public class StatsSystem
{
	private class DummyUplink: IUplink
	{
		void IUplink.PushInt(string key, int value)
		{
		}
		
		void IUplink.PushString(string key, string value)
		{
		}
		
		void IUplink.ForceFlush()
		{
		}
	}
	
	public interface IUplink
	{
		void PushInt(string key, int value);
		
		void PushString(string key, string value);
		
		void ForceFlush();
	}
	
	private static IUplink savedUplink;
	
	private static IUplink GetUplink()
	{
		IUplink uplink = Utility.CallCreateMethod<IUplink>(PlatformInfo.Current.StatsUplinkName, "Create");
		if(uplink != null)
		{
			return uplink;
		}
		return new DummyUplink();
	}
	
	private static IUplink CurrentUplink
	{
		get 
		{ 
			if(savedUplink == null)
			{
				// Resolved once and cached, fallback included, so later calls never retry
				// creation.
				savedUplink = GetUplink();
			}
			return savedUplink;
		}
	}
	
	public static void PushInt(string key, int value)
	{
		CurrentUplink.PushInt(key, value);
	}
	
	public static void PushString(string key, string value)
	{
		CurrentUplink.PushString(key, value);
	}
	
	public static void ForceFlush()
	{
		CurrentUplink.ForceFlush();
	}

	public static bool IsActive()
	{
		return !(CurrentUplink is DummyUplink);
	}
}
