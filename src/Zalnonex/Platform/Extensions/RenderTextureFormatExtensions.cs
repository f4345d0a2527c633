/*
 * Maps a Unity render texture format to the texture format used for CPU-side textures, picking a
 * close match where the names differ and falling back to RGBA32 otherwise.
 */
#define ZALNONEX_PLATFORM_ENABLE_NULL_CHECKING

using UnityEngine;

namespace Zalnonex.Platform.Extensions
{
    /// <summary>
    /// Represents a class containing cs RenderTextureFormat extension methods.
    /// </summary>
    public static class RenderTextureFormatExtensions
    {
        #region Methods

        /// <summary>
        /// Converts the specified <paramref name="instance"/> to a <see cref="TextureFormat"/>.
        /// </summary>
        /// <param name="instance">The instance.</param>
        /// <returns>The specified <paramref name="instance"/>, represented as a <see cref="TextureFormat"/>.
        /// </returns>
        public static TextureFormat ToTextureFormat(this RenderTextureFormat instance)
        {
            switch (instance)
            {
                // The cases from here down to RGHalf pair each render format with the texture
                // format of the same name, so channel layout and bit depth carry over unchanged.
                case RenderTextureFormat.ARGB32:
                    return TextureFormat.ARGB32;
                case RenderTextureFormat.ARGB4444:
                    return TextureFormat.ARGB4444;
                case RenderTextureFormat.BGRA32:
                    return TextureFormat.BGRA32;
                case RenderTextureFormat.R16:
                    return TextureFormat.R16;
                case RenderTextureFormat.R8:
                    return TextureFormat.R8;
                case RenderTextureFormat.RFloat:
                    return TextureFormat.RFloat;
                case RenderTextureFormat.RG16:
                    return TextureFormat.RG16;
                case RenderTextureFormat.RG32:
                    return TextureFormat.RG32;
                case RenderTextureFormat.RGB565:
                    return TextureFormat.RGB565;
                case RenderTextureFormat.RHalf:
                    return TextureFormat.RHalf;
                // DefaultHDR has no same-named texture format, so it maps to RGBAHalf, giving four
                // half-precision float channels.
                case RenderTextureFormat.DefaultHDR:
                    return TextureFormat.RGBAHalf;
                // ARGBFloat and RGBAFloat both hold four 32-bit float channels; only the channel
                // order in the name differs.
                case RenderTextureFormat.ARGBFloat:
                    return TextureFormat.RGBAFloat;
                case RenderTextureFormat.RGFloat:
                    return TextureFormat.RGFloat;
                case RenderTextureFormat.RGHalf:
                    return TextureFormat.RGHalf;
                // These listed formats and any value not named above all return RGBA32, so the
                // method never throws, but a result of RGBA32 does not show whether the input had
                // a direct match.
                case RenderTextureFormat.Depth:
                case RenderTextureFormat.Shadowmap:
                case RenderTextureFormat.ARGB1555:
                case RenderTextureFormat.ARGB2101010:
                case RenderTextureFormat.ARGB64:
                case RenderTextureFormat.ARGBInt:
                case RenderTextureFormat.RInt:
                case RenderTextureFormat.RGB111110Float:
                case RenderTextureFormat.RGBAUShort:
                case RenderTextureFormat.BGRA10101010_XR:
                case RenderTextureFormat.BGR101010_XR:
                default:
                    return TextureFormat.RGBA32;
            }
        }

        #endregion
    }
}
