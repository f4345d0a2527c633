using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Zalnonex.Platform.Extensions
{
    /// <summary>
    /// Provides additions to default RawImage methods
    /// </summary>
    public static class RawImageExtensions
    {
        /// <summary>
        /// Gives the raw image a vertical gradient texture through the colors, evenly spaced from the bottom to the top,
        /// each with its alpha (0-255).
        /// </summary>
        public static RawImage MakeVerticalGradient(this RawImage instance, List<Color> colors, List<int> alphas)
        {
            instance.ThrowIfNull(nameof(instance));

            const int height = 256;
            Texture2D texture = new Texture2D(1, height);
            texture.wrapMode = TextureWrapMode.Clamp;
            for (int y = 0; y < height; y++)
            {
                float position = (float)y / (height - 1) * (colors.Count - 1);
                int stop = Mathf.Min((int)position, colors.Count - 2);
                Color bottom = colors[stop];
                Color top = colors[stop + 1];
                bottom.a = alphas[stop] / 255f;
                top.a = alphas[stop + 1] / 255f;
                texture.SetPixel(0, y, Color.Lerp(bottom, top, position - stop));
            }
            texture.Apply();

            instance.texture = texture;
            return instance;
        }
    }
}
