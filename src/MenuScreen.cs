/*
 * Base class for one menu screen whose window is found by the screen's name in the bind data. Show
 * and Hide run virtual hooks that let a subclass skip the window call or decline to record the
 * previous screen, and the recorded previous screen is where SwitchToBack returns. MenuImpl must
 * be set, which MenuImpl.AddScreen does, before the switch and back helpers can work. The static
 * helpers attach handlers to named GUI nodes and log a warning when a node has no such event.
 */
using UnityEngine;


public abstract class MenuScreen<T> where T : class
{
  private string name;
  private GuiWindow root;

  private T owner;
  private MenuImpl<T> impl;
  private MenuScreen<T> previous;
  private object showParams;

  public MenuScreen(T owner, string name, GuiBindData bindData)
  {
    this.name = name;
    this.root = bindData.GetTracker<GuiWindow>(name);
    this.owner = owner;
  }

  public string Name {  get {  return name; } }
  public GuiWindow Root {  get {  return root; } }
  public T Owner {  get {  return owner; } }
  public MenuScreen<T> Previous
  {
    get {  return previous; }
    protected set {  previous = value; }
  }
  public MenuImpl<T> MenuImpl
  {
    get {  return impl; }
    set {  impl = value; }
  }
  public object ShowParams {  get {  return showParams; } }

  protected static GuiWindow GetRoot(MenuScreen<T> screen)
  {
    return screen != null ? screen.root : null;
  }
  // return true to go ahead and signal root to show
  protected virtual bool DoShow(MenuScreen<T> previous)
  {
    return true;
  }
  // Return false to ignore previous screen and show window(s) from nothing
  protected virtual bool StorePrevious(MenuScreen<T> previous)
  {
    return true;
  }
  public void Show(MenuScreen<T> previous = null, object args = null)
  {
    // When declined, the earlier stored previous screen stays rather than being cleared.
    if( StorePrevious(previous) )
      this.previous = previous;

    showParams = args;
    if ( DoShow(previous) )
    {
      if( root != null )
        root.Show(null, GetRoot(previous));
    }
  }

  // return true to go ahead and signal root to hide
  protected virtual bool DoHide(MenuScreen<T> next)
  {
    return true;
  }

  public void Hide(MenuScreen<T> next)
  {
    if( DoHide(next) )
    {
      if( root != null )
        root.Hide(GetRoot(next));
    }
  }

  public void SwitchToBack()
  {
    if( MenuImpl != null && previous != null )
    {
      // The target is shown with this screen as its previous, so with the default hooks going A to
      // B, back to A, then back again lands on B.
      MenuImpl.SwitchToScreen(previous);
    }
  }

  public void StandardBackClick(object ctx)
  {
    SwitchToBack();
  }

  protected void BindBackButton(GuiBindData bindData, string name)
  {
    BindClickEvent(bindData, name, StandardBackClick);
  }

  protected virtual void StandardSwitch(object ctx, string switchTo)
  {
    MenuImpl.SwitchToScreen(switchTo);
  }

  protected void BindSwitchClickEvent(GuiBindData inData, string node, string switchTo)
  {
    // Each bound button keeps its own target name.
    BindClickEvent(inData, node, (ctx) => {
      StandardSwitch(ctx, switchTo);
    });
  }

  static public void BindClickEvent(GuiBindData bindData, string node, GuiNode.OnVoidFunc func)
  {
    IGuiOnclick button = bindData.GetTrackerEvent<IGuiOnclick>(node);
    if( button != null )
    {
      // Assignment replaces any handler the node already had.
      button.onclick = func;
    }
    else
    {
      Debug.LogWarning("No click event " + node);
    }
  }

  static public void BindFloatEvent(GuiBindData bindData, string node, GuiNode.OnFloatFunc func)
  {
    IGuiOnchangeFloat eve = bindData.GetTrackerEvent<IGuiOnchangeFloat>(node);
    if( eve != null )
    {
      eve.onchange = func;
    }
    else
    {
      Debug.LogWarning("No float event " + node);
    }

  }

  static public void BindBoolEvent(GuiBindData bindData, string node, GuiNode.OnBoolFunc func)
  {
    IGuiOnchangeBool eve = bindData.GetTrackerEvent<IGuiOnchangeBool>(node);
    if( eve != null )
    {
      eve.onchange = func;
    }
    else
    {
      Debug.LogWarning("No bool event " + node);
    }

  }
}
