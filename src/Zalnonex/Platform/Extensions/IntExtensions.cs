/*
 * Converts small integers to single-character keys and pads integers to a fixed width.
 */
using UnityEngine;

namespace Zalnonex.Platform.Extensions
{
    public static class IntExtensions
    {
        public static string ToAlphanumericKey(this int instance)
        {
            if (instance < 0)
            {
                return string.Empty;
            }
            else if (instance < 10)
            {
                return instance.ToString();
            }
            else if (instance < 36)
            {
                // Values 10 to 35 map to letters, e.g. 12 gives 'A' + 2 = "C"; negatives and
                // values of 36 or more give an empty string.
                return ((char)('A' + instance - 10)).ToString();
            }
            return string.Empty;
        }

        public static string Pad(this int instance, int width, string padding)
        {
            // Only the first character of padding is used, e.g. 7.Pad(3, "0") gives "007"; an
            // empty padding string throws IndexOutOfRangeException.
            return instance.ToString().PadLeft(width, padding[0]);
        }
  }
}
