using Zalnonex.Platform.UserInterface.Windows;
using UnityEngine;

namespace Zalnonex.Platform.Extensions {
  /// <summary>
  ///   Window enumerable routines
  /// </summary>
  public static class WindowExtentions {
    /// <summary>
    ///   Checks if the window contains this GameObject
    /// </summary>
    /// 
    /// <param name="instance">
    ///   The instance reference.
    /// </param>
    /// 
    /// <param name="item">
    ///   The game object to check if it is within this window.
    /// </param>
    /// 
    /// <returns>
    ///   True if the window contains the item. False otherwise.
    /// </returns>
    public static bool Contains(this Window instance, GameObject item) {
      // A null window or item is reported as not contained.
      if (instance == null || item == null) {
        return false;
      }
      // Only the nearest containing window is compared. An item inside a window nested within this
      // one returns false.
      return instance == item.transform.GetContainingWindow();
    }
  }
}
