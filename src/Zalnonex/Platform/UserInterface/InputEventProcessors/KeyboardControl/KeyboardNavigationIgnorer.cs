/*
 * Marker component that exposes its GameObject through IKeyboardNavigationIgnorer so keyboard
 * navigation can recognise it.
 */
using UnityEngine;

namespace Zalnonex.Platform.UserInterface.InputEventProcessors.KeyboardControl
{
  public class KeyboardNavigationIgnorer : MonoBehaviour, IKeyboardNavigationIgnorer
  {
    #region IKeyboardNavigationIgnorer implementation

    GameObject IKeyboardNavigationIgnorer.gameObject
    {
      get
      {
        return this.gameObject;
      }
    }
    #endregion
  }
}
