/*
 * Fans start, update and end out to a list of child nodes, keeping one child state per slot so
 * that the node and state arrays stay index-aligned. Children are visited from last to first. With
 * _subRange on, the group's window [min, max] of progress is stretched to the full 0..1 before
 * children see it.
 */
using UnityEngine;

public class GuiAnimGroup : GuiAnimNode
{
	[SerializeField]
	private GuiAnimNode[] _nodes;
	
	[SerializeField]
	private bool _subRange;
	
	[SerializeField]
	private Range _range;
	
	class State
	{
		public GuiAnimNode[] nodes; 
		public object[] states;
	}
	
	
	protected override bool CanApplyState (GuiAnimNode realNode)
	{
		return true; 
	}

	protected override object DoMakeState (GuiAnimator owner, GuiAnimNode baseNode, bool asRef)
	{
		State S = new State(); 
		if(_nodes != null)
		{
			S.nodes = _nodes; 
			S.states = new object[_nodes.Length];
			// A null child leaves a null state in its slot, and the loops below skip that slot.
			for(int i=_nodes.Length-1;i>=0;--i)
			{
				GuiAnimNode N = _nodes[i];
				if(N != null)
					S.states[i] = _nodes[i].MakeState(owner, asRef);
			}
		}
		else
		{
			// With an empty array the loops run zero times, so states is never indexed even though
			// it stays null.
			S.nodes = new GuiAnimNode[0];
		}
		return S; 
	}

	protected override void DoInit (GuiAnimator owner)
	{
		if(_subRange)
		{
			// The range is clamped to 0..1 and put in order, e.g. min 0.8 and max 0.2 become (0.2,
			// 0.8); the field is rewritten only when this changed it.
			float N = Mathf.Clamp01(_range.min);
			float X = Mathf.Clamp01(_range.max);
			if(N > X)
			{
				Utility.Swap(ref N, ref X); 
			}
			
			if(_range.min != N || _range.max != X)
			{
				_range = new Range(N, X); 
			}
			
		}
		if(_nodes != null)
		{
			for(int i=_nodes.Length-1;i>=0;--i)
			{
				if(_nodes[i] != null)
					_nodes[i].Init(owner); 
			}
		}
	}

	protected override void DoUpdateAnim (float t, object state)
	{
		
		if(_subRange)
		{
			// With range (0.2, 0.8), t=0.5 maps to 0.5, while any t at or below 0.2 gives 0 and
			// any t at or above 0.8 gives 1.
			t = Mathf.Clamp01((t - _range.min) / (_range.max - _range.min)); 
		}
		
		State S = (State)state;
		GuiAnimNode[] Nodes = S.nodes;
		object[] States = S.states;
		for(int i=Nodes.Length-1;i>=0;--i)
		{
			GuiAnimNode N = Nodes[i];
			if(N != null)
				N.UpdateAnim(t, States[i]);
		}
	}

	protected override void DoEndAnim (object state)
	{
		State S = (State)state;
		GuiAnimNode[] Nodes = S.nodes;
		object[] States = S.states;
		for(int i=Nodes.Length-1;i>=0;--i)
		{
			GuiAnimNode N = Nodes[i];
			if(N != null)
				N.EndAnim(States[i]);
		}
	}

	protected override void DoStartAnim (object state)
	{
		State S = (State)state;
		GuiAnimNode[] Nodes = S.nodes;
		object[] States = S.states;
		for(int i=Nodes.Length-1;i>=0;--i)
		{
			GuiAnimNode N = Nodes[i];
			if(N != null)
				N.StartAnim(States[i]);
		}
	}
}
