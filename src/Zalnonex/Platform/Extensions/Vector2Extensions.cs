using UnityEngine;

namespace Zalnonex.Platform.Extensions {
  /// <summary>
  ///   Vector2 extension methods
  /// </summary>
  public static class Vector2Extensions {

    /// <summary>
    ///   Clamp a Vector2 between a min and max
    /// </summary>
    /// 
    /// <param name="instance">
    ///   The instance reference.
    /// </param>
    /// 
    /// <param name="min">
    ///   The minimum clamp Vector2
    /// </param>
    /// 
    /// <param name="max">
    ///   The maximum clamp Vector2
    /// </param>
    /// 
    /// <returns>
    ///   Returns the clamped Vector2
    /// </returns>
    public static Vector2 Clamp(this Vector2 instance, Vector2 min, Vector2 max) {
      instance.x = Mathf.Clamp(instance.x, min.x, max.x);
      instance.y = Mathf.Clamp(instance.y, min.y, max.y);
      return instance;
    }
    /// <summary>
    ///   Projects a Vector2 based on quadrilateral plane defined by the 2D plane rectangle and the 2D points of a quadrilateral representing the 3D plane.
    /// </summary>
    /// 
    /// <param name="instance">
    ///   The instance reference.
    /// </param>
    /// 
    /// <param name="rectangle">
    ///   The 2D plane rectangle.
    /// </param>
    /// 
    /// <param name="bottomLeft">
    ///   The bottom left of the quadrilateral.
    /// </param>
    /// 
    /// <param name="bottomRight">
    ///   The bottom right of the quadrilateral.
    /// </param>
    /// 
    /// <param name="topLeft">
    ///   The top left of the quadrilateral.
    /// </param>
    /// 
    /// <param name="topRight">
    ///   The top right of the quadrilateral.
    /// </param>
    public static Vector2 Project(this Vector2 instance, Rect rectangle, Vector2 bottomLeft, Vector2 bottomRight, Vector2 topLeft, Vector2 topRight) {
      // The point is normalised into the rectangle, where 0 to 1 covers it. A zero-width or
      // zero-height rectangle makes this divide by zero.
      float x = (instance.x - rectangle.min.x) / (rectangle.max.x - rectangle.min.x);
      float y = (instance.y - rectangle.min.y) / (rectangle.max.y - rectangle.min.y);
      // Each output axis blends two edges of the quadrilateral by the other axis, then blends
      // across. Example: the rectangle's centre maps to the average of the four corners.
      float lerpX0 = Mathf.LerpUnclamped(bottomLeft.x, topLeft.x, y);
      float lerpX1 = Mathf.LerpUnclamped(bottomRight.x, topRight.x, y);
      float lerpY0 = Mathf.LerpUnclamped(bottomLeft.y, bottomRight.y, x);
      float lerpY1 = Mathf.LerpUnclamped(topLeft.y, topRight.y, x);
      // The Unclamped lerps let points outside the rectangle extrapolate beyond the quadrilateral.
      float finalLerpX = Mathf.LerpUnclamped(lerpX0, lerpX1, x);
      float finalLerpY = Mathf.LerpUnclamped(lerpY0, lerpY1, y);
      return new Vector2(finalLerpX, finalLerpY);
    }
    /// <summary>
    ///   Rotate a vector2
    /// </summary>
    /// 
    /// <param name="instance">
    ///   The instance reference.
    /// </param>
    /// 
    /// <param name="origin">
    ///   The origin of rotation.
    /// </param>
    /// 
    /// <param name="angle">
    ///   The angle to rotate.
    /// </param>
    public static Vector2 Rotate(this Vector2 instance, Vector2 origin, float angle) {
      // The angle is in radians. An exact multiple of 2π skips the trigonometry and returns the
      // point unchanged.
      if(angle % (Mathf.PI * 2.0f) != 0.0f) {
        float x0 = instance.x - origin.x;
        float y0 = instance.y - origin.y;
        float c = Mathf.Cos(angle);
        float s = Mathf.Sin(angle);
        // This is a counter-clockwise rotation about origin. Example: (1, 0) about (0, 0) by π/2
        // gives about (0, 1).
        instance.x = x0 * c - y0 * s + origin.x;
        instance.y = x0 * s + y0 * c + origin.y;
      }
      return instance;
    }
  }
}
