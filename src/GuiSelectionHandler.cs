using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Moves the selection among the active GuiSelectionObjects below it with the move direction,
/// clicks the selected object with confirm, the active GuiCancelObjectTag with cancel, and the
/// matching GuiHotkeyTag with a hotkey; a click comes when the button is released, so a press that
/// a menu takes as a key (key configuration) does not click as well. A direction goes first to the
/// selected object's GuiDirConsumerBase, GuiSliderPusherObject or GuiSlidable; only an unused
/// direction moves the selection.
/// </summary>
public class GuiSelectionHandler : MonoBehaviour
{
	[SerializeField]
	private GuiSelectionHandlerData _data;
	[SerializeField]
	private int _inputPrio = -1;

	private List<MappedInput.ButtonEventListener> listeners = new List<MappedInput.ButtonEventListener>();
	private List<GuiSelectionObject> selectables;
	private GuiSelectionObject current;

	public GuiSelectionObject Current { get { return current; } }

	void OnEnable()
	{
		MappedInput input = _data.Input;
		listeners.Add(input.RegisterMoveDir(GotMoveDir, _inputPrio));
		if (_data.GetConfirmBtns() != null)
			listeners.Add(input.RegisterButtonUp(_data.GetConfirmBtns(), GotConfirm, _inputPrio));
		if (_data.GetCancelButtons() != null)
			listeners.Add(input.RegisterButtonUp(_data.GetCancelButtons(), GotCancel, _inputPrio));
		if (_data.GetHotkeyButtons() != null)
			listeners.Add(input.RegisterButtonUp(_data.GetHotkeyButtons(), GotHotkey, _inputPrio));
	}

	void OnDisable()
	{
		foreach (MappedInput.ButtonEventListener l in listeners)
			l.Stop();
		listeners.Clear();
	}

	void Update()
	{
		if (current == null || !current.Active)
			Reselect();
	}

	public void InvalidateSelectionLists()
	{
		selectables = null;
	}

	private List<GuiSelectionObject> Selectables
	{
		get
		{
			if (selectables == null)
				selectables = new List<GuiSelectionObject>(GetComponentsInChildren<GuiSelectionObject>(true));
			return selectables;
		}
	}

	public void ChangeSelection(GuiSelectionObject target, bool fast)
	{
		if (target == current)
			return;
		if (current != null)
			current.Deselect();
		current = target;
		if (current != null)
			current.Select(fast);
	}

	/// <summary>
	/// Keeps an active selection; otherwise picks a priority object (GuiPrioSelectTag or start
	/// selected) first, then the first active one.
	/// </summary>
	public void Reselect()
	{
		GuiSelectionObject pick = null;
		foreach (GuiSelectionObject obj in Selectables)
		{
			if (obj == null || !obj.Active)
				continue;
			if (obj.PrioSelection || obj.GetComponent<GuiPrioSelectTag>() != null)
			{
				pick = obj;
				break;
			}
			if (pick == null)
				pick = obj;
		}
		if (current != null && current.Active && (pick == null || !pick.PrioSelection))
			return;
		ChangeSelection(pick, true);
	}

	private void GotMoveDir(Vector2 dir, bool repeat)
	{
		if (current == null || !current.Active || dir == Vector2.zero)
			return;
		foreach (GuiDirConsumerBase consumer in current.GetComponents<GuiDirConsumerBase>())
		{
			if (consumer.ConsumeDir(dir))
				return;
		}
		GuiSliderPusherObject pusher = current.GetComponent<GuiSliderPusherObject>();
		if (pusher != null && pusher.UpdateValue(dir))
			return;
		GuiSlidable slidable = current.GetComponent<GuiSlidable>();
		if (slidable != null && slidable.UpdateValue(dir))
			return;
		GuiSelectionObject next = FindInDirection(dir);
		if (next != null)
			ChangeSelection(next, false);
	}

	/// <summary>
	/// The nearest active object within 60 degrees of the direction, measured in the screen plane
	/// (x right, y up), with objects straight ahead preferred.
	/// </summary>
	private GuiSelectionObject FindInDirection(Vector2 dir)
	{
		Vector3 from = current.transform.position;
		dir.Normalize();
		GuiSelectionObject best = null;
		float bestScore = float.MaxValue;
		foreach (GuiSelectionObject obj in Selectables)
		{
			if (obj == null || obj == current || !obj.Active)
				continue;
			Vector3 d = obj.transform.position - from;
			Vector2 delta = new Vector2(d.x, d.y);
			float dist = delta.magnitude;
			if (dist < 0.0001f)
				continue;
			float cos = Vector2.Dot(delta / dist, dir);
			if (cos < 0.5f)
				continue;
			float score = dist / cos;
			if (score < bestScore)
			{
				bestScore = score;
				best = obj;
			}
		}
		return best;
	}

	private static bool Click(Component target)
	{
		GuiClickable clickable = target.GetComponent<GuiClickable>();
		if (clickable != null)
		{
			clickable.SendClick();
			return true;
		}
		GuiSwitchable switchable = target.GetComponent<GuiSwitchable>();
		if (switchable != null)
		{
			switchable.SendClick();
			return true;
		}
		return false;
	}

	private void GotConfirm(InputButton button)
	{
		if (current != null && current.Active)
			Click(current);
	}

	private void GotCancel(InputButton button)
	{
		foreach (GuiCancelObjectTag tag in GetComponentsInChildren<GuiCancelObjectTag>())
		{
			if (tag.IsActive && Click(tag))
				return;
		}
	}

	private void GotHotkey(InputButton button)
	{
		foreach (GuiHotkeyTag tag in GetComponentsInChildren<GuiHotkeyTag>())
		{
			if (tag.IsActive && tag.Hotkey == button && Click(tag))
				return;
		}
	}
}
