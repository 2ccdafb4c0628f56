/*
 * Keeps the registered screens and the one currently shown; a switch hides the current screen,
 * telling it the next one, then shows the new screen, telling it the previous one.
 */
using UnityEngine;
using System.Collections.Generic;


public class MenuImpl<T> where T : class
{
  private MenuScreen<T> currScreen;
  private List<MenuScreen<T>> allScreens = new List<MenuScreen<T>>();

  public MenuImpl(T owner)
  {
  }

  public void AddScreen(MenuScreen<T> screen)
  {
    screen.MenuImpl = this;
    allScreens.Add(screen);
  }

  public void ShowFirst()
  {
    // At least one screen must have been added, else the index throws.
    SwitchToScreen(allScreens[0]);
  }

  public void Reset()
  {
    MenuScreen<T> firstScreen = allScreens[0];
    if (firstScreen.Root != null)
      firstScreen.Root.Reset();
  }

  public void Hide()
  {
    if( currScreen != null )
    {
      currScreen.Hide(null);
      currScreen = null;
    }
  }

  public void SwitchToScreen(MenuScreen<T> screen, object args = null)
  {
    if( currScreen == screen )
      return;

    MenuScreen<T> prevScreen = currScreen;
    if( currScreen != null )
      currScreen.Hide(screen);
    currScreen = screen;
    if( currScreen != null )
      currScreen.Show(prevScreen, args);
    
  }
 
  public void SwitchToScreen(string name, object args = null)
  {
    // Searching from the end lets a later screen win when two share a name; an unknown name only
    // logs and leaves the current screen shown.
    for( int i = allScreens.Count - 1; i >= 0; --i )
    {
      if( allScreens[i].Name == name )
      {
        SwitchToScreen(allScreens[i], args);
        return;
      }
    }
    Debug.Log("No screen " + name);
  }
}
