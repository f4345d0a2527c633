using System;

namespace Zalnonex.Platform.Extensions {
    /// <summary>
    /// Provides renamed common .NET helper methods that allow unique
    /// code to run across platforms.
    /// </summary>
    public static class FloatExtensions {

        /// <summary>
        /// Normalize radians between 0 and 2 pi.
        /// </summary>
        /// 
        /// <param name="instance">
        /// Float to normalize.
        /// </param>
        /// 
        /// <returns>
        /// Normalized float value.
        /// </returns>
        public static float NormalizeRadians(this float instance) {
            // C# % keeps the dividend's sign, so negative input needs the add: -1 gives about
            // 5.2831855. A tiny negative remainder can round up to exactly (float)2π, so results
            // lie in [0, 2π]. NaN and infinities come out as NaN.
            instance = instance % ((float)Math.PI * 2);
            if (instance < 0) {
                instance += ((float)Math.PI * 2);
            }

            return instance;
        }

        /// <summary>
        /// Compare floating point values and determine if they
        /// are within an epsilon range.
        /// </summary>
        /// 
        /// <param name="instance">
        /// Float to compare.
        /// </param>
        /// 
        /// <param name="other">
        /// Other float value to compare.
        /// </param>
        /// 
        /// <param name="epsilon">
        /// Epsilon range to check.
        /// </param>
        /// 
        /// <returns>
        /// Flag indicating whether floats are within epsilon range.
        /// </returns>
        public static bool Approximately(this float instance, float other, float epsilon = 0.0000001f) {
            // This catches equal infinities, whose difference is NaN and would fail the
            // comparisons below.
            if (instance == other) {
                return true;
            }

            // epsilon is absolute. Near 1.0, adjacent floats are about 1.19E-7 apart, so the
            // default 1E-7 matches only equal values there.
            if (instance < other) {
                return (other - instance) <= epsilon;
            } else {
                // a>b
                return !(other < instance) || (instance - other) <= epsilon;
            }
        }

        /// <summary>
        /// Gets the integer representation of a float value.
        /// </summary>
        /// 
        /// <param name="instance">
        /// Float value.
        /// </param>
        /// 
        /// <returns>
        /// Integer representation of a float value.
        /// </returns>
        public static int GetIntegerRepresentation(this float instance) {
            // GetBytes and ToInt32 use the same byte order, so this copies the bits as they are:
            // 1.0f gives 0x3F800000.
            return BitConverter.ToInt32(BitConverter.GetBytes(instance), 0);
        }

        /// <summary>
        /// Gets the sign bit of a float value.
        /// </summary>
        /// 
        /// <param name="instance">
        /// Float value.
        /// </param>
        /// 
        /// <returns>
        /// Sign bit as an int.
        /// </returns>
        public static int GetSign(this float instance) {
            // >> on int is arithmetic, so this yields 0 for non-negative values and -1, not 1, for
            // negative ones, -0.0f included.
            return (instance.GetIntegerRepresentation() >> 31);
        }

        /// <summary>
        /// Gets the significand bits of a float value.
        /// </summary>
        /// 
        /// <param name="instance">
        /// Float value.
        /// </param>
        /// 
        /// <returns>
        /// Significand as an int.
        /// </returns>
        public static int GetMantissa(this float instance) {
            // Low 23 bits only; the implicit leading 1 is not included, so 1.0f gives 0 and 1.5f
            // gives 0x400000.
            return (instance.GetIntegerRepresentation() & 0x7fffff);
        }

        /// <summary>
        /// Gets the exponent bits of a float value.
        /// </summary>
        /// 
        /// <param name="instance">
        /// Float value.
        /// </param>
        /// 
        /// <returns>
        /// Exponent bits as an int.
        /// </returns>
        public static int GetExponent(this float instance) {
            // The mask removes the sign bits the arithmetic shift brings in. The result is the
            // biased exponent, 127 for 1.0f.
            return ((instance.GetIntegerRepresentation() >> 23) & 0xff);
        }

        /// <summary>
        /// Gets the quadrant a float is in between 0 and 2 pi.
        /// </summary>
        /// 
        /// <param name="instance">
        /// Float to normalize.
        /// </param>
        /// 
        /// <returns>
        /// Quadrant the float value is in.
        /// </returns>
        public static int GetQuadrant(this float instance) {
            // The remainder is taken in double because Math.PI is double, then cast to float, so a
            // can round to (float)2π, which is above the double 2π.
            float a = (float)(instance % (Math.PI * 2));
            if (a < 0) {
                a += ((float)Math.PI * 2);
            }

            // The default 1 covers values no branch accepts: NaN, and an a that rounded up past
            // 2π, which sits next to 0 anyway.
            int quad = 1;
            if (a < (Math.PI / 2)) {
                quad = 1;
            } else if (a < Math.PI) {
                quad = 2;
            } else if (a < (Math.PI * 3 / 2)) {
                quad = 3;
            } else if (a < (Math.PI * 2)) {
                quad = 4;
            }

            return quad;
        }

        /// <summary>
        /// Lame hack method to round numbers since .NET does not expose a good method that actually works that just
        /// automatically rounds numbers.
        /// </summary>
        /// <param name="instance">Number to format.</param>
        /// <param name="decimals">Number of decimal places to show.</param>
        /// <returns>Formatted number as a string.</returns>
        public static string ToFixed(this float instance, int decimals) {
            return instance.ToString("N" + decimals.ToString());
        }

        /// <summary>
        /// Converts a number of seconds into a time such as 00:01:34 or 2 days, 00:15:08 or 12:15:08.342
        /// </summary>
        /// <param name="instance">Number of seconds to display as time.</param>
        /// <param name="allowDays">Allow showing days if number of seconds is over one 24 hour period.</param>
        /// <param name="allowMilliseconds">Allow showing milliseconds on the seconds component of the time.</param>
        /// <returns>Time as a display string.</returns>
        public static string ToDisplayTime(this float instance, bool allowDays = true, bool allowMilliseconds = false) {
            string timeDisplay = "";

            // Float-to-decimal conversion keeps about 7 significant digits, so 0.1f becomes 0.1m
            // and yields 100 ms rather than a binary fraction. The cast throws OverflowException
            // for NaN or infinity.
            decimal time = (decimal)instance;

            int days;
            int hours;
            int minutes;
            int seconds;
            int milli;


            if (allowDays) {
                // Without days, hours keep counting past 24: 90000 seconds gives 25 hours, or 1
                // day and 1 hour when days are allowed.
                days = (int)(time / 86400);
                time -= (days * 86400m);
            } else {
                days = 0;
            }
            // The int casts truncate, so each unit keeps only its whole part and passes the rest
            // down; negative input gives negative parts.
            hours = (int)(time / 3600);
            time -= (hours * 3600m);
            minutes = (int)(time / 60);
            time -= (minutes * 60m);
            seconds = (int)(time);
            time -= seconds;
            if (allowMilliseconds) {
                // Milliseconds are truncated, not rounded: 12.3456 gives 345.
                milli = (int)(time * 1000);
                time = 0;
            } else {
                milli = 0;
                time = 0;
            }

            // Days appear only when positive; 1 gets "day", any other count "days".
            if (days > 0) {
                timeDisplay += days.ToString() + " day";
                if (days != 1) {
                    timeDisplay += "s";
                };
                timeDisplay += ", ";
            };

            timeDisplay += hours.Pad(2, "0") + ":" + (minutes).Pad(2, "0") + ":" + (seconds.Pad(2, "0"));
            // Zero milliseconds add nothing, so 5.0004 shows no fraction even with
            // allowMilliseconds.
            if (milli > 0) {
                timeDisplay += "." + milli.Pad(3, "0");
            }

            return timeDisplay;
        }
    }
}
