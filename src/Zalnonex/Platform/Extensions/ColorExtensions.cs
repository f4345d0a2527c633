/*
 * Color utilities on Unity's Color: parsing and formatting hex strings and packed integers,
 * brightness and blend adjustments, desaturation, and hue-based palette generation. The HSL work
 * goes through the nested HslColor struct, where hue, saturation and lightness are all fractions
 * from 0 to 1, converted by the matched pair RgbToHsl and HslToRgb. The SetFromRgb and SetFromRgba
 * methods ignore the instance and build a new color from their argument. Methods taking a Color
 * alter a copy and return it, so callers must assign the result.
 */
namespace Zalnonex.Platform.Extensions
{
    using UnityEngine;

    public static class ColorExtensions
    {
        #region Custom Colors, not in standard Unity Color set

        /// <summary>
        /// Creates colors using sine waves.
        /// </summary>
        public static Color MakeColorGradient(int steps, int step)
        {
            // Example with steps 3, step 0: red sin(0) gives 127. Green sin(120°) ≈ 0.866 gives
            // 0.866 × 127.5 + 127.5 ≈ 237.9, truncated to 237. Blue sin(240°) gives 17. The colors
            // repeat every steps steps.
            float piFraction = (2 * Mathf.PI) / (float)steps;

            float offset_i = piFraction;
            float offset_j = piFraction;

            float offset_rk = ((2f * Mathf.PI) / 3f);//120 degrees
            float offset_rj = ((4 * Mathf.PI) / 3f);//240 degrees
            float offset_rh = (0);                  //  0 degrees

            float rangeNumber = 255 / 2f;
            float centerOffset = rangeNumber;

            int r = (int)(Mathf.Sin(offset_i * step + offset_rh) * rangeNumber + centerOffset);
            int g = (int)(Mathf.Sin(offset_j * step + offset_rk) * rangeNumber + centerOffset);
            int b = (int)(Mathf.Sin(piFraction * step + offset_rj) * rangeNumber + centerOffset);

            r = Mathf.Min(255, Mathf.Max(0, r));
            g = Mathf.Min(255, Mathf.Max(0, g));
            b = Mathf.Min(255, Mathf.Max(0, b));

            return new Color(r / 255f, g / 255f, b / 255f);
        }

        /// <summary>
        /// Strips the prefix, left-pads with zeros to six digits, and turns seven digits into eight
        /// by appending 0, so ColorUtility reads them as RRGGBBAA. Example: "#ff" becomes "#0000ff"
        /// (blue). Note that "abc" becomes "000abc" and is not expanded as shorthand. Unparseable
        /// text is logged and returns opaque black.
        /// </summary>
        public static Color SetFromRgb(this Color instance, string hexColor)
        {
            hexColor.ThrowIfNull(nameof(hexColor));

            // strip off '0x' and '#'
            hexColor = hexColor.ReplaceRegex(@"^(0x|#)", "", true, false);

            // pad start of string to 6 0's
            while (hexColor.Length < 6)
            {
                hexColor = "0" + hexColor;
            }

            // add zero for alpha alignment
            if (hexColor.Length == 7)
            {
                hexColor += "0";
            }

            // add back # so we can use this string with the Unity API
            hexColor = '#' + hexColor;

            if (ColorUtility.TryParseHtmlString(hexColor, out Color unityColor) == false)
            {
                Debug.Log("Bad color: " + hexColor);
                unityColor = new Color(0f, 0f, 0f, 1f);
            }

            return unityColor;
        }

        /// <summary>
        /// Reads 0xRRGGBB from the low 24 bits and ignores the top byte; alpha is 1. Example:
        /// 0xFF8000 gives (1, ≈0.502, 0, 1).
        /// </summary>
        public static Color SetFromRgb(this Color instance, uint hexColor)
        {
            return new Color
            {
                r = ((hexColor >> 16) & 0xff) / 255.0f,
                g = ((hexColor >> 8) & 0xff) / 255.0f,
                b = ((hexColor) & 0xff) / 255.0f,
                a = 1.0f
            };
        }

        /// <summary>
        /// Reads 0xRRGGBBAA with alpha in the lowest byte. Example: 0xFF000080 gives red with alpha
        /// ≈ 0.502.
        /// </summary>
        public static Color SetFromRgba(this Color instance, uint hexColor)
        {
            return new Color
            {
                r = ((hexColor >> 24) & 0xff) / 255.0f,
                g = ((hexColor >> 16) & 0xff) / 255.0f,
                b = ((hexColor >> 8) & 0xff) / 255.0f,
                a = ((hexColor) & 0xff) / 255.0f
            };
        }

        /// <summary>
        /// Channels are truncated, not rounded: 0.5 gives 127.5, then 127, then "7F". The "0x"
        /// prefix is stripped again by SetFromRgb(string).
        /// </summary>
        public static string GetHexColor(this Color instance, bool includeAlpha = false)
        {
            int rHex = (int)(instance.r * 255);
            int gHex = (int)(instance.g * 255);
            int bHex = (int)(instance.b * 255);
            int aHex = (int)(instance.a * 255);

            return
                "0x" +
                rHex.ToString("X2") +
                gHex.ToString("X2") +
                bHex.ToString("X2") +
                (includeAlpha ? aHex.ToString("X2") : "");
        }

        /// <summary>
        /// hexDelta is in 0..255 steps: +51 adds 0.2 to r, g and b, each clamped to 0..1. Alpha is
        /// unchanged.
        /// </summary>
        public static Color AdjustBrightness(this Color instance, int hexDelta)
        {
            float offset = hexDelta / 255f;

            instance.r = Mathf.Clamp01(instance.r + offset);
            instance.g = Mathf.Clamp01(instance.g + offset);
            instance.b = Mathf.Clamp01(instance.b + offset);

            return instance;
        }

        /// <summary>
        /// Only r, g and b are mixed, and the instance's alpha is kept. Weight 0.25 keeps 75% of
        /// the instance.
        /// </summary>
        public static Color Blend(this Color instance, string hexColor, float weight)
        {
            hexColor.ThrowIfNull(nameof(hexColor));
            Color otherColor = hexColor.ToColor();
            weight = Mathf.Clamp(weight, 0f, 1f);
            instance.r = instance.r * (1f - weight) + (otherColor.r * weight);
            instance.g = instance.g * (1f - weight) + (otherColor.g * weight);
            instance.b = instance.b * (1f - weight) + (otherColor.b * weight);
            return instance;
        }

        /// <summary>
        /// Color.Lerp clamps weight to 0..1 and also blends alpha, unlike the string overload.
        /// </summary>
        public static Color Blend(this Color instance, Color other, float weight)
        {
            return Color.Lerp(instance, other, weight);
        }

        /// <summary>
        /// The shorter overloads default to full weight 1 and HSL mode.
        /// </summary>
        public static Color Desaturate(this Color instance)
        {
            return instance.Desaturate(1, DesaturationMode.HSL);
        }

        public static Color Desaturate(this Color instance, float weight)
        {
            return instance.Desaturate(weight, DesaturationMode.HSL);
        }

        public static Color Desaturate(this Color instance, DesaturationMode mode)
        {
            return instance.Desaturate(1, mode);
        }

        /// <summary>
        /// HSL mode scales saturation by 1 - weight and keeps alpha. Other modes compute a weighted
        /// gray and lerp toward opaque gray, so alpha also moves toward 1. Example: BT601 on pure
        /// red gives gray 0.299. Unknown modes average the channels.
        /// </summary>
        public static Color Desaturate(this Color instance, float weight, DesaturationMode mode)
        {
            weight = Mathf.Clamp01(weight);

            if (mode == DesaturationMode.HSL)
            {
                HslColor hslColor = instance.ToHsl();
                hslColor.saturation = hslColor.saturation * (1f - weight);
                Color rgbColor = HslToRgb(hslColor);
                instance.r = rgbColor.r;
                instance.b = rgbColor.b;
                instance.g = rgbColor.g;
            }
            else
            {
                float Ir, Ig, Ib;

                switch (mode)
                {
                    case DesaturationMode.Luma_ITUR_BT601:
                        Ir = 0.299f;
                        Ig = 0.587f;
                        Ib = 0.114f;
                        break;
                    case DesaturationMode.Luma_ITUR_BT709:
                        Ir = 0.2126f;
                        Ig = 0.7152f;
                        Ib = 0.0722f;
                        break;
                    case DesaturationMode.Average:
                        Ir = 1f / 3f;
                        Ig = 1f / 3f;
                        Ib = 1f / 3f;
                        break;
                    case DesaturationMode.RedChannel:
                        Ir = 1;
                        Ig = 0;
                        Ib = 0;
                        break;
                    case DesaturationMode.GreenChannel:
                        Ir = 0;
                        Ig = 1;
                        Ib = 0;
                        break;
                    case DesaturationMode.BlueChannel:
                        Ir = 0;
                        Ig = 0;
                        Ib = 1;
                        break;
                    default:
                        Ir = 1f / 3f;
                        Ig = 1f / 3f;
                        Ib = 1f / 3f;
                        break;
                }

                float gray = Ir * instance.r + Ig * instance.g + Ib * instance.b;
                instance = instance.Blend(new Color(gray, gray, gray), weight);
            }
            return instance;
        }

        /// <summary>
        /// Spreads colorCount angles evenly over the three ranges combined. Angles below
        /// rangeAngle0 stay as they are, the next rangeAngle1 degrees are shifted by offsetAngle1,
        /// and the rest by offsetAngle2. Example: 4 colors over 90+90+90 gives 0 and 67.5
        /// unchanged, 135 + offsetAngle1 and 202.5 + offsetAngle2. Each color keeps the base
        /// saturation and lightness and is opaque. colorCount 0 returns an empty array.
        /// </summary>
        public static Color[] GenerateColorHarmony(this Color instance, int colorCount, float offsetAngle1, float offsetAngle2, float rangeAngle0, float rangeAngle1, float rangeAngle2)
        {
            var colors = new Color[colorCount];
            HslColor hsl = instance.ToHsl();
            float baseHue = hsl.hue * 360;
            
            for (int i = 0; i < colorCount; i++)
            {
                float angle = i * ((rangeAngle0 + rangeAngle1 + rangeAngle2) / colorCount);
                
                if (angle >= rangeAngle0)
                {
                    if (angle < rangeAngle0 + rangeAngle1)
                    {
                        angle += offsetAngle1;
                    }
                    else
                    {
                        angle += offsetAngle2;                        
                    }                    
                }

                var hsl2 = new HslColor();
                hsl2.hue = ((baseHue + angle) / 360) % 1;
                hsl2.saturation = hsl.saturation;
                hsl2.lightness = hsl.lightness;

                // convert from hue to kuler hue, then back to unity
                hsl2.hue = (HueAngleToKulerAngle(hsl2.hue * 360) / 360) % 1;

                colors[i] = HslToRgb(hsl2);
            }

            return colors;
        }

        /// <summary>
        /// All fields are fractions from 0 to 1. Hue is a fraction of a full turn.
        /// </summary>
        public struct HslColor
        {
            public float hue;
            public float saturation;
            public float lightness;
        }

        /// <summary>
        /// Example: (0, 1, 0.5) gives q = 1 and p = 0, so red 1, green 0, blue 0. Zero saturation
        /// returns gray at the lightness.
        /// </summary>
        private static Color HslToRgb(HslColor hslColor)
        {
            float h = hslColor.hue;
            float s = hslColor.saturation;
            float l = hslColor.lightness;
            float r; float g; float b;
            if (s == 0)
            {
                float value = l;
                r = value;
                g = value;
                b = value;
            }
            else
            {
                float q = l < 0.5f ? l * (1 + s) : (l + s) - (l * s);
                float p = 2 * l - q;
                r = hue2rgb(p, q, h + (1f / 3f));
                g = hue2rgb(p, q, h);
                b = hue2rgb(p, q, h - (1f / 3f));
            }
            return new Color(r, g, b);
        }

        /// <summary>
        /// t is wrapped once into 0..1, since callers offset the hue by ±1/3. The output ramps up
        /// from p, holds q, ramps down, then holds p.
        /// </summary>
        private static float hue2rgb(float p, float q, float t)
        {
            if (t < 0) t++;
            if (t > 1) t--;
            if (t < 1f / 6f) return p + (q - p) * 6f * t;
            if (t < 1f / 2f) return q;
            if (t < 2f / 3f) return p + (q - p) * ((2f / 3f) - t) * 6f;
            return p;
        }

        /// <summary>
        /// Private extension form of RgbToHsl so Desaturate and GenerateColorHarmony can call
        /// instance.ToHsl().
        /// </summary>
        private static HslColor ToHsl(this Color instance)
        {
            return RgbToHsl(instance);
        }

        /// <summary>
        /// Luma modes weight channels by the named ITU-R coefficients. The single-channel modes use
        /// that channel alone as the gray.
        /// </summary>
        public enum DesaturationMode
        {
            HSL,
            Luma_ITUR_BT601,
            Luma_ITUR_BT709,
            Average,
            RedChannel,
            GreenChannel,
            BlueChannel
        }

        /// <summary>
        /// Example: (1, 0.5, 0) gives lightness 0.5, saturation 1, and hue 0.5/1/6 ≈ 0.083 (30°).
        /// Equal max and min give hue and saturation 0. Ties pick red, then green, then blue.
        /// </summary>
        private static HslColor RgbToHsl(Color rgbColor)
        {
            float r = rgbColor.r;
            float g = rgbColor.g;
            float b = rgbColor.b;
            float max = Mathf.Max(r, g, b);
            float min = Mathf.Min(r, g, b);
            // h and s start at the lightness but are overwritten in both branches.
            float h = (max + min) / 2f;
            float s = (max + min) / 2f;
            float l = (max + min) / 2f;

            if (max == min)
            {
                h = s = 0;
            }
            else
            {
                float d = max - min;
                s = l > 0.5f ? d / (2 - max - min) : d / (max + min);
                if (max == r)
                {
                    h = (g - b) / d + (g < b ? 6f : 0f);
                }
                else if (max == g)
                {
                    h = (b - r) / d + 2f;
                }
                else if (max == b)
                {
                    h = (r - g) / d + 4f;
                }

                h /= 6f;
            }

            return new HslColor() { hue = h, saturation = s, lightness = l };
        }


        /// <summary>
        /// Piecewise-linear remap in degrees: 0–123 maps to 0–60, 123–176 to 60–120, 176–272 to
        /// 120–240, and 272–360 to 240–360. Segment ends line up, so the curve is continuous.
        /// Example: 150 gives 60 + 27/53 × 60 ≈ 90.6.
        /// </summary>
        private static float HueAngleToKulerAngle(float h)
        {
            if (h < 123)
            {
                h = Translate(h, 0, 123, 0, 60);
            }
            else if (h < 176)
            {
                h = Translate(h, 123, 176, 60, 120);
            }
            else if (h < 272)
            {
                h = Translate(h, 176, 272, 120, 240);
            }
            else
            {
                h = Translate(h, 272, 360, 240, 360);
            }

            return h;
        }

        /// <summary>
        /// Linear remap without clamping. Example: Translate(61.5, 0, 123, 0, 60) gives 30.
        /// </summary>
        private static float Translate(float n, float inMin, float inMax, float outMin, float outMax)
        {
            return ((n - inMin) / (inMax - inMin)) * (outMax - outMin) + outMin;
        }

        #endregion
    }
}
