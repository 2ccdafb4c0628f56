using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A node of a GUI layout. Connecting a layout registers every node that has a tracker id, enables
/// the content appliers under it, applies the first content and tells each node it is connected.
/// An applier belongs to the nearest node above it.
/// </summary>
public class GuiNode : MonoBehaviour
{
	public delegate void OnVoidFunc(object context);
	public delegate void OnBoolFunc(bool value, object context);
	public delegate void OnFloatFunc(float value, object context);

	/// <summary>
	/// A click callback with its context, handed to a clickable through content.
	/// </summary>
	public class VoidBinding
	{
		public OnVoidFunc func;
		public object context;

		public VoidBinding(OnVoidFunc func, object context)
		{
			this.func = func;
			this.context = context;
		}
	}

	public class FloatBinding
	{
		public OnFloatFunc func;
		public object context;

		public FloatBinding(OnFloatFunc func, object context)
		{
			this.func = func;
			this.context = context;
		}
	}

	[SerializeField]
	private string _trackerId;

	/// <summary>
	/// A value that identifies what this node shows, such as the button of a list row.
	/// </summary>
	public object ObjectTag { get; set; }

	public static GuiBindData CreateAndConnect(GameObject prefab, GuiBindInData inData)
	{
		GameObject obj = inData.Root != null
			? GameObjectUtility.TransformInstantiate(prefab, inData.Root)
			: (GameObject)Instantiate(prefab);
		return Connect(obj, inData);
	}

	public static GuiBindData Connect(GameObject root, GuiBindInData inData)
	{
		GuiBindData outData = new GuiBindData();
		GuiNode[] nodes = root.GetComponentsInChildren<GuiNode>(true);
		foreach (GuiNode node in nodes)
		{
			if (!string.IsNullOrEmpty(node._trackerId))
				outData.AddTracker(node._trackerId, node);
		}
		ApplyData(root, inData.Content);
		foreach (GuiNode node in nodes)
			node.OnConnected(inData, outData);
		return outData;
	}

	/// <summary>
	/// Enables and applies every content applier under the object.
	/// </summary>
	public static void ApplyData(GameObject root, GuiContentData content)
	{
		foreach (GuiContentApplier applier in root.GetComponentsInChildren<GuiContentApplier>(true))
		{
			applier.Enable(applier.transform.FindInParents<GuiNode>());
			applier.Apply(content);
		}
	}

	/// <summary>
	/// Applies content to this node's own appliers, and with deep to those of the nodes below too.
	/// </summary>
	public void ApplyContent(GuiContentData content, bool deep)
	{
		foreach (GuiContentApplier applier in GetComponentsInChildren<GuiContentApplier>(true))
		{
			GuiNode owner = applier.transform.FindInParents<GuiNode>();
			if (deep || owner == this)
			{
				applier.Enable(owner);
				applier.Apply(content);
			}
		}
	}

	/// <summary>
	/// The first active node at or below this one whose ObjectTag equals the tag, or null.
	/// </summary>
	public GuiNode GetNodeByTag(object tag)
	{
		foreach (GuiNode node in GetComponentsInChildren<GuiNode>())
		{
			if (node.ObjectTag != null && node.ObjectTag.Equals(tag))
				return node;
		}
		return null;
	}

	/// <summary>
	/// The event component (clickable, slidable, switchable) on this node's object, or null.
	/// </summary>
	public T GetEvent<T>() where T : class, IGuiEvent
	{
		return GetComponent<T>();
	}

	protected virtual void OnConnected(GuiBindInData inData, GuiBindData outData)
	{
	}
}
