/*
 * Samples a gradient by animation progress and writes the color to whichever of a shared renderer,
 * sprite and text mesh are set. Start and end pin the gradient's ends at 0 and 1. With a
 * reference, the targets come from the referenced color node while the gradient stays this node's.
 */
using UnityEngine;

public class GuiAnimColor : GuiAnimNode
{
	[SerializeField]
	private Gradient _ramp;

	
	[SerializeField]
	private SharedRendererInterface _renderer;

	[SerializeField]
	private SpriteRenderer _sprite; 
	
	[SerializeField]
	private TextMesh _text;
	
	
	
	class State
	{
		public SharedRendererInterface renderer; 
		public SpriteRenderer sprite; 
		public TextMesh text; 
	}
	
	private static void SetColor(Color C, State state)
	{
		// Each target is optional and checked on its own, so any mix of them gets the same color;
		// "_Color" is the property name given to the shared renderer.
		if(state.renderer != null)
			state.renderer.SetColor(C, "_Color");  
		
		if(state.sprite != null)
			state.sprite.color = C; 

		if(state.text != null)
			state.text.color = C; 
	}	
	
	protected override bool CanApplyState (GuiAnimNode realNode)
	{
		return realNode != null && realNode is GuiAnimColor; 
	}

	protected override object DoMakeState (GuiAnimator owner, GuiAnimNode realNode, bool asRef)
	{
		GuiAnimColor realColorNode = (GuiAnimColor)realNode;
		
		return new State() { renderer = realColorNode._renderer, sprite = realColorNode._sprite, text = realColorNode._text };
	}

	protected override void DoUpdateAnim (float t, object state)
	{
		Color C = _ramp.Evaluate(t); 
		SetColor(C, state as State);
	}

	protected override void DoEndAnim (object state)
	{
		SetColor(_ramp.Evaluate(1), state as State); 
	}

	protected override void DoStartAnim (object state)
	{
		SetColor(_ramp.Evaluate(0), state as State); 
	}
}
