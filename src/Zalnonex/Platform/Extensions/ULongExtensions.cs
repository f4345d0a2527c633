using UnityEngine;

namespace Zalnonex.Platform.Extensions {

  /// <summary>
  ///   UInt64 extension methods
  /// </summary>
  public static class ULongExtensions {

    /// <summary>
    ///   Check whether an unsigned long is a power of two.
    /// </summary>
    /// 
    /// <param name="instance">
    ///   The UInt64 instance
    /// </param>
    public static bool IsPowerOfTwo(this ulong instance) {
      // x & (x - 1) clears the lowest set bit, so only a single-bit value gives zero. Example: 8 &
      // 7 = 0. Zero is excluded explicitly because 0 & (0 - 1) is also 0.
      return instance != 0 && ((instance & (instance - 1)) == 0);
    }
  }
}
