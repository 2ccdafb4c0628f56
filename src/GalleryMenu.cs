/*
 * Browses textures loaded by Resources path: Show builds the path list, adding the secret paths
 * when the saved unlock flag is set, sets the slider range and displays the first picture, and
 * slider moves pick a picture by position. Only the displayed texture stays loaded; each
 * replacement unloads the one before, and Hide unloads the last one before calling the callback
 * given to Show.
 */
using UnityEngine;
using System.Collections.Generic;


public class GalleryMenu : MonoBehaviour
{
  public delegate void OnDoneFunc();

  [SerializeField] private GameObject _layout;
  [SerializeField] private SaverOwner _saver;
  [SerializeField] private SoundTestMenu _soundTest;

  [SerializeField] private string[] _resources;
  [SerializeField] private string[] _secretResources;


  private GuiWindow menuRoot;
  private List<string> allResources = new List<string>();
  private int currIndex;

  private OnDoneFunc onDone;

  /// <summary>
  /// Texture currently displayed, kept so it can be unloaded when it is replaced or when the
  /// gallery hides.
  /// </summary>
  private Texture2D oldTex;

  void Setup()
  {
    GuiBindInData bind = new GuiBindInData(null, null);
    GuiBindData binds = GuiNode.Connect(_layout, bind);

    menuRoot = binds.GetTracker<GuiWindow>("galleryRoot");

    binds.GetTrackerEvent<IGuiOnclick>("gallery.back").onclick = ClickedBack;
    binds.GetTrackerEvent<IGuiOnchangeFloat>("gallery.currPic").onchange = MovedCursor;
  }

  void Start()
  {
    // Show may already have bound the layout if it ran before Start.
    if( menuRoot == null )
      Setup();
  }

  void ClickedBack(object ctx)
  {
    Hide();
  }

  void MovedCursor(float value, object ctx)
  {
    // Maps the 0..1 slider onto an index, e.g. 0.5 with 5 pictures gives 2; 1.0 gives the last.
    value *= allResources.Count - 1;
    ShowPicture((int)value);
  }

  void ClickedNext(object ctx)
  {
    currIndex++;
    if( currIndex >= allResources.Count )
      currIndex = 0;
    ShowPicture(currIndex);
  }

  void ClickedPrev(object ctx)
  {
    currIndex--;
    if( currIndex < 0 )
      currIndex = allResources.Count - 1;
    ShowPicture(currIndex);
  }

  void ShowPicture(Texture2D pic)
  {
    // Returning here keeps a texture that is already shown from being unloaded below.
    if( pic == this.oldTex )
      return;

    GuiContentData data = new GuiContentData();
    data.SetValue("pic", pic);
    menuRoot.ApplyContent(data, true);

    // The old texture is unloaded only after the window has been given the new one.
    Texture2D oldTex = this.oldTex;

    this.oldTex = pic;
    if( oldTex != null )
      Resources.UnloadAsset(oldTex);
  }

  void ShowPicture(int index)
  {
    if( index < 0 || index >= allResources.Count )
      return;

    Texture2D tex = Resources.Load<Texture2D>(allResources[index]);
    if( tex == null )
      return;

    ShowPicture(tex);
  }

  public void Show(OnDoneFunc onDone)
  {
    if( menuRoot == null )
      Setup();

    this.onDone = onDone;
    menuRoot.Show();

    allResources.Clear();
    allResources.AddRange(_resources);

    if( _saver != null )
    {
      string secretGalleryName;
      IDataSaver saver = _saver.GetSaverAndName("/global/extras/secretGallery",
                                                out secretGalleryName);
      if( saver != null && saver.LoadBool(secretGalleryName) )
      {
        allResources.AddRange(_secretResources);
      }
    }

    GuiContentData data = new GuiContentData();
    // The slider range covers every index, e.g. five paths give 0..4.
    data.SetValue("picRange", new Range(0, allResources.Count - 1));
    menuRoot.ApplyContent(data, true);

    currIndex = 0;
    ShowPicture(currIndex);

    if( _soundTest != null )
      _soundTest.PlayLastSong();
  }

  public void Hide()
  {
    if( oldTex != null )
    {
      Resources.UnloadAsset(oldTex);
      oldTex = null;
    }

    OnDoneFunc onDone = this.onDone;
    // Cleared before the call so the callback can call Show again with a new callback without it
    // being wiped afterwards.
    this.onDone = null;

    if( _soundTest != null )
      _soundTest.StopLastSong();

    menuRoot.Hide();

    if( onDone != null )
      onDone();
  }
}
