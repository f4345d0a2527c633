/*
 * Marker component that exposes its GameObject through IKeyboardNavigationAccepter so keyboard
 * navigation can find it.
 */
using UnityEngine;

namespace Zalnonex.Platform.UserInterface.InputEventProcessors.KeyboardControl
{
  public class KeyboardNavigationAccepter : MonoBehaviour, IKeyboardNavigationAccepter
  {
    #region IKeyboardNavigationAccepter implementation

    GameObject IKeyboardNavigationAccepter.gameObject
    {
      get
      {
        return this.gameObject;
      }
    }
    #endregion
  }
}
