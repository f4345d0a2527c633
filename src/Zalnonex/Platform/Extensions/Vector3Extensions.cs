using UnityEngine;

namespace Zalnonex.Platform.Extensions {
  /// <summary>
  ///   Vector3 extension methods
  /// </summary>
  public static class Vector3Extensions {

    #region Static Methods
    /// <summary>
    ///   Clamp a Vector3 between a min and max
    /// </summary>
    /// 
    /// <param name="instance">
    ///   The instance reference.
    /// </param>
    /// 
    /// <param name="min">
    ///   The minimum clamp Vector3
    /// </param>
    /// 
    /// <param name="max">
    ///   The maximum clamp Vector3
    /// </param>
    /// 
    /// <returns>
    ///   Returns the clamped Vector3
    /// </returns>
    public static Vector3 Clamp(this Vector3 instance, Vector3 min, Vector3 max) {
      // Each axis is clamped on its own, so a value can be clamped on one axis and left alone on
      // another.
      instance.x = Mathf.Clamp(instance.x, min.x, max.x);
      instance.y = Mathf.Clamp(instance.y, min.y, max.y);
      instance.z = Mathf.Clamp(instance.z, min.z, max.z);
      return instance;
    }
    /// <summary>
    ///   Clamp the Vector3 so that it doesn't go beyond the screen borders.
    /// </summary>
    /// 
    /// <param name="instance">
    ///   The instance reference.
    /// </param>
    /// 
    /// <returns>
    ///   Returns a clamped Vector3 so it doesn't go beyond screen borders.
    /// </returns>
    public static Vector3 ClampToScreen(this Vector3 instance) {
      // Screen bounds are in pixels from (0, 0) to (Screen.width, Screen.height). Z is never
      // changed even though max.z is 0.
      var min = new Vector3(0.0f, 0.0f, 0.0f);
      var max = new Vector3(Screen.width, Screen.height, 0.0f);
      if (instance.x < min.x) { instance.x = min.x; } else if (instance.x > max.x) { instance.x = max.x; }
      if (instance.y < min.y) { instance.y = min.y; } else if (instance.y > max.y) { instance.y = max.y; }
      return instance;
    }
    #endregion
  }
}
