/*
 * Each function maps elapsed time t in 0..d to a value running from b to b + c. Tween calls them
 * with b = 0 and c = 1, so the result is a progress fraction.
 */
namespace Zalnonex.Platform.Tweening.Easing
{
  /// <summary>
  /// Easing equations (Robert Penner's): t = elapsed time, b = begin, c = change, d = duration.
  /// </summary>
  public static class Ease
  {
    public static float EaseOutBounce(float t, float b, float c, float d) {
      // t becomes a 0..1 fraction, and the bounce is then built from four parabolic segments of
      // that fraction.
      t /= d;
      if (t < 1f / 2.75f) {
        return c * (7.5625f * t * t) + b;
      }
      if (t < 2f / 2.75f) {
        t -= 1.5f / 2.75f;
        return c * (7.5625f * t * t + 0.75f) + b;
      }
      if (t < 2.5f / 2.75f) {
        t -= 2.25f / 2.75f;
        return c * (7.5625f * t * t + 0.9375f) + b;
      }
      t -= 2.625f / 2.75f;
      return c * (7.5625f * t * t + 0.984375f) + b;
    }
    
    public static float EaseInOutQuad(float t, float b, float c, float d) {
      // Halving the duration makes t run from 0 to 2. At t = d/2 the value is b + c/2, and the two
      // halves meet there.
      t /= d * 0.5f;
      if (t < 1f) {
        return c * 0.5f * t * t + b;
      }
      t -= 1f;
      return -c * 0.5f * (t * (t - 2f) - 1f) + b;
    }
  }
}
