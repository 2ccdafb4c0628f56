/*
 * Keeps the registry of colliders and bodies, with a shared default Instance. AddCollider and
 * RemoveCollider sort each collider by its IsStatic and IsTrigger flags into one of four lists.
 * Static entries are wrapped in StaticCol and put into the space hash straight away. Dynamic
 * colliders and bodies only go into lists and set rebuildHash. GetStaticHash and GetDynamicHash
 * then push those lists into the same spaceHash object before returning it.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

public class BC_ColliderHolder {
	/// <summary>
	/// Takes a snapshot of a static collider's Shape and LayerMask when it is built. Equality and
	/// hashing look only at the collider reference, so two entries for the same collider compare
	/// equal even if the shapes they captured differ.
	/// </summary>
	public struct StaticCol: IEquatable<StaticCol> {
		public BC_Collider collider;
		public BC_Shape shape;
		public int layerMask;
		
		public StaticCol(BC_Collider col)
		{
			collider = col;
			shape = col.Shape;
			layerMask = col.LayerMask;
		}
		
		public override bool Equals(object obj) {
			StaticCol other = (StaticCol)obj;
			return (collider == other.collider);
		}
		
		public bool Equals(StaticCol other) {
			return ( (collider == other.collider) == true);
		}
		
		public override int GetHashCode() {
			return collider == null ? 0 : collider.GetHashCode();
		}
		
		public static bool operator==(StaticCol a, StaticCol b) {
			return (a.collider == b.collider);
		}
		
		public static bool operator!=(StaticCol a, StaticCol b) {
			return (a.collider != b.collider);
		}
	}
	
	public class StaticColComparer : IEqualityComparer<StaticCol> {
	    /// <summary>
	    /// Hands equality and hashing to StaticCol's own members, so generic hashed collections
	    /// match entries by collider reference.
	    /// </summary>
	    public static readonly StaticColComparer Instance = new StaticColComparer();
	 
	    public bool Equals(StaticCol x, StaticCol y) { return x.Equals(y); }
	    public int GetHashCode(StaticCol obj) { return obj.GetHashCode(); }
	}
	
	// Instance
	public static readonly BC_ColliderHolder Instance = new BC_ColliderHolder();

	public BC_ColliderHolder(bool simple = false)
	{
		// Simple mode creates only the two dynamic collider lists. The static lists, the body list
		// and spaceHash stay null, and TotalDynamicsCount reads dynamicBodies.
		if(simple) {
			dynamicColliders = new List<BC_Collider>();
			dynamicTriggers = new List<BC_Collider>();
		} else {
			staticColliders = new List<StaticCol>();
			staticTriggers = new List<StaticCol>();
			dynamicColliders = new List<BC_Collider>();
			dynamicTriggers = new List<BC_Collider>();
			dynamicBodies = new List<BC_Body>();
			spaceHash = new BC_SpaceHash();
		}
	}


	// Holders
	private List<StaticCol> staticColliders;
	private List<StaticCol> staticTriggers;

	private List<BC_Collider> dynamicColliders;
	private List<BC_Collider> dynamicTriggers;

	private List<BC_Body> dynamicBodies;
	
	
	public void AddCollider(BC_Collider collider)
	{		
		// IsStatic and IsTrigger are read on every call. RemoveCollider must see the same flags as
		// AddCollider did; otherwise it searches the other list and removes nothing.
		if(collider.IsStatic)
			AddStatic(collider);
		else
			AddDynamic(collider);
	}
	
	public void RemoveCollider(BC_Collider collider)
	{
		if(collider.IsStatic)
			RemoveStatic(collider);
		else
			RemoveDynamic(collider);
	}
	
	private void AddStatic(BC_Collider collider)
	{
		var sc = new StaticCol(collider);
		
		if(collider.IsTrigger)
		{
			staticTriggers.Add( sc );
			
			// Static entries go into the hash at once, without waiting for a rebuild.
			spaceHash.AddStaticTrigger( sc );
		}
		else
		{
			staticColliders.Add( sc );
			
			spaceHash.AddStatic( sc );
		}
	}
	
	private void RemoveStatic(BC_Collider collider)
	{
		if(collider.IsTrigger)
		{
			// Matches by collider reference and removes only the first match, so a collider added
			// twice needs two removals.
			int index = staticTriggers.FindIndex( delegate(StaticCol a) { return a.collider == collider; });
			
			if( index != -1) {
				// Passes the stored entry, not a fresh StaticCol, so the hash gets the same shape
				// and mask it was given when the collider was added.
				spaceHash.RemoveStaticTrigger( staticTriggers[index] );
				
				staticTriggers.RemoveAt( index );
			}
		} 
		else 
		{
			int index = staticColliders.FindIndex( delegate(StaticCol a) { return a.collider == collider; });
			
			if( index != -1) {
				spaceHash.RemoveStatic( staticColliders[index] );
				
				staticColliders.RemoveAt( index );
			}
		}
	}
	
	
	
	
	private void AddDynamic(BC_Collider collider)
	{
		if(collider.IsTrigger)
		{
			dynamicTriggers.Add( collider );
		}
		else
		{
			dynamicColliders.Add( collider );
		}
		
		// Dynamic changes are only flagged here; the hash picks them up on the next GetStaticHash
		// or GetDynamicHash call.
		rebuildHash = true;
	}
	
	private void RemoveDynamic(BC_Collider collider)
	{
		if(collider.IsTrigger)
		{
			// Using |= keeps a flag that is already set, and sets it only when Remove actually
			// found the collider.
			rebuildHash |= dynamicTriggers.Remove( collider );
		} 
		else 
		{
			rebuildHash |= dynamicColliders.Remove( collider );
		}
	}
	
	public void AddBody(BC_Body body)
	{
		dynamicBodies.Add( body );
		
		rebuildHash = true;
	}
	
	public void RemoveBody(BC_Body body)
	{
		rebuildHash |= dynamicBodies.Remove( body );
	}
	
	
	// This is needed for minimal get / setting
	public List<BC_Collider> GetDynamicColliders()
	{
		// These getters return the live lists, so changes made through them do not set
		// rebuildHash.
		return dynamicColliders;
	}
	
	public List<BC_Collider> GetDynamicTriggers()
	{
		return dynamicTriggers;
	}
	
	public List<BC_Body> GetDynamicBodies()
	{
		return dynamicBodies;
	}
	
	public List<StaticCol> GetStaticColliders()
	{
		return staticColliders;
	}
	
	public List<StaticCol> GetStaticTriggers()
	{
		return staticTriggers;
	}
	
	
	// Sizes
	
	public int TotalSize {
		get { return TotalDynamicsCount + TotalStaticsCount; }
	}
	
	public int TotalDynamicsCount {
		get { return dynamicColliders.Count + dynamicBodies.Count + dynamicTriggers.Count; }
	}
	
	public int TotalStaticsCount {
		get { return staticColliders.Count + staticTriggers.Count; }
	}
	
	
	// Hash
	
	private BC_SpaceHash spaceHash;
	private bool rebuildHash;
	
	public BC_SpaceHash SpaceHash {
		get { return spaceHash; }
	}
	
	public BC_SpaceHash GetStaticHash() 
	{
		BC_SpaceHash hash = spaceHash;
		
		// Pushes the dynamic lists with false, and only when something changed since the last
		// push; otherwise the hash is returned as it is.
		if(rebuildHash) {
			rebuildHash = false;
			hash.SetDynamics(dynamicBodies, dynamicColliders, dynamicTriggers, false);
		}
		
		return hash;
	}
	
	public BC_SpaceHash GetDynamicHash()
	{
		BC_SpaceHash hash = spaceHash;
		// Unlike GetStaticHash, this pushes the dynamic lists every time, with true, and then
		// clears the pending flag.
		hash.SetDynamics(dynamicBodies, dynamicColliders, dynamicTriggers, true);
		rebuildHash = false;
		
		return hash;
	}
}
