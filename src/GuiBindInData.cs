/*
 * Bundles an optional root Transform with content data for binding; missing content becomes an
 * empty GuiContentData, while root may stay null.
 */
using UnityEngine;

public class GuiBindInData {
	private Transform root;
	private GuiContentData content;

	public GuiBindInData(GuiContentData content = null, Transform root = null) {
		this.root = root;
		this.content = content ?? new GuiContentData ();
	}

	public Transform Root { get { return root; } }
	public GuiContentData Content { get { return content; } }
}
