using Zalnonex.Platform.Pooling;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Zalnonex.Platform.Extensions {

  /// <summary>
  ///   Texture extension routines
  /// </summary>
  public static class TextureExtensions {
    /// <summary>
    /// DestroySafe skips any texture with this exact name, so a texture given this name is never
    /// destroyed by it.
    /// </summary>
    public const string LOADED_TEXTURE2D_RESOURCE_NAME = "LOADED_TEXTURE2D_RESOURCE";

    #region Static Methods

    /// <summary>
    ///   Destroy this texture
    /// </summary>
    ///
    /// <param name="instance">
    ///   The instance reference
    /// </param>
    public static void DestroySafe(this Texture instance) {
      // Null textures and textures named LOADED_TEXTURE2D_RESOURCE_NAME are left as they are.
      if (instance != null && instance.name != LOADED_TEXTURE2D_RESOURCE_NAME) {
        if (instance is RenderTexture) {
          ((RenderTexture)instance).Release();
          if (!instance.name.StartsWith("TempBuffer")) {
            UnityEngine.Object.Destroy(instance);
          }
        }
        else {
          UnityEngine.Object.Destroy(instance);
        }
      }
    }
    /// <summary>
    ///   Get the average color in the texture
    /// </summary>
    /// 
    /// <param name="instance">
    ///   The instance reference.
    /// </param>
    public static Color GetAverageColor(this Texture instance) {
      instance.ThrowIfNull(nameof(instance));
      // The average is weighted by how often each sampled colour appears, so it reflects the
      // sampled pixels rather than the distinct colours.
      var histogram = instance.GetHistogram();
      var averageColor = new Color(0.0f, 0.0f, 0.0f);
      float totalSamples = 0.0f;
      foreach (KeyValuePair<Color, int> entry in histogram) {
        averageColor += entry.Key * entry.Value;
        totalSamples += entry.Value;
      }
      // An empty histogram skips the division and returns black. Example: red counted 3 times and
      // blue once gives (0.75, 0, 0.25).
      if (totalSamples > 0.0f) {
        averageColor /= totalSamples;
      }
      return averageColor;
    }
    /// <summary>
    ///   Get the most used color in the texture
    /// </summary>
    /// 
    /// <param name="instance">
    ///   The instance reference.
    /// </param>
    /// 
    /// <returns>
    ///   Returns the most used color.
    /// </returns>
    public static Color GetMostUsedColor(this Texture instance) {
      instance.ThrowIfNull(nameof(instance));
      var histogram = instance.GetHistogram();
      // White is returned when the histogram is empty. Because the test is a strict greater-than,
      // a tie keeps the first colour enumerated.
      Color color = new Color(1.0f, 1.0f, 1.0f);
      int maxUsed = 0;
      foreach(KeyValuePair<Color, int> entry in histogram) {
        if(entry.Value > maxUsed) {
          color = entry.Key;
          maxUsed = entry.Value;
        }
      }
      return color;
    }
    /// <summary>
    ///   Get the percent of most used color
    /// </summary>
    /// 
    /// <param name="instance">
    ///   The instance reference.
    /// </param>
    /// 
    /// <returns>
    ///   Returns the percent of the texture that is the most used color.
    /// </returns>
    public static float GetPercentOfMostUsedColor(this Texture instance) {
      instance.ThrowIfNull(nameof(instance));
      var histogram = instance.GetHistogram();
      int sum = 0;
      int maxUsed = 0;
      foreach(KeyValuePair<Color, int> entry in histogram) {
        sum += entry.Value;
        if(entry.Value > maxUsed) {
          maxUsed = entry.Value;
        }
      }
      // Max(1, sum) avoids dividing by zero, so an empty histogram gives 0. Example: a top count
      // of 30 out of 120 samples gives 0.25.
      return (float)maxUsed / (float)Mathf.Max(1, sum);
    }
    #endregion

    #region Static Private Methods

    /// <summary>
    ///   Get the histogram of color usage by count
    /// </summary>
    /// 
    /// <param name="instance">
    ///   The instance reference.
    /// </param>
    /// 
    /// <returns>
    ///   Returns the dictionary of color usage based on sample sources.
    /// </returns>
    private static Dictionary<Color, int> GetHistogram(this Texture instance) {
      instance.ThrowIfNull(nameof(instance));
      Dictionary<Color, int> histogram = new Dictionary<Color, int>();
      Texture2D rtex = GetTexture(instance.width, instance.height);
      rtex.Blit(instance);

      // On this path sampleSize equals pix.Length, so the stride works out to 1 and every pixel of
      // the loaded mip level is counted.
      if (!SAMPLE_ENTIRE_IMAGE && rtex.HasMipmap(MAX_MIP_DIMENSION, MAX_MIP_DIMENSION)) {
        rtex.LoadWithMipMap(MAX_MIP_DIMENSION, MAX_MIP_DIMENSION);
        Color[] pix = rtex.GetPixels();
        int sampleSize = pix.Length;
        int sampleSizePlusOne = Mathf.Max(1, Mathf.CeilToInt((float)pix.Length / (float)sampleSize));
        for (int i = 0; i < pix.Length; i += sampleSizePlusOne) {
          if (histogram.ContainsKey(pix[i])) {
            histogram[pix[i]]++;
          }
          else {
            histogram.Add(pix[i], 1);
          }
        }
      }
      else if(instance.width * instance.height > MAX_SIZE_TO_USE_GETPIXELS) {
        int downScaleX = Mathf.CeilToInt(rtex.width * (SAMPLE_ENTIRE_IMAGE ? 1.0f : SIZE_FACTOR));
        int downScaleY = Mathf.CeilToInt(rtex.height * (SAMPLE_ENTIRE_IMAGE ? 1.0f : SIZE_FACTOR));
        for (int x = 0; x < rtex.width; x += downScaleX) {
          for (int y = 0; y < rtex.height; y += downScaleY) {
            Color pixelColor = rtex.GetPixel(x, y);
            if (histogram.ContainsKey(pixelColor)) {
              histogram[pixelColor]++;
            }
            else {
              histogram.Add(pixelColor, 1);
            }
          }
        }
      }
      else {
        Color[] pix = rtex.GetPixels();
        // The stride is ceil(pixels / MAX_SAMPLES), which keeps the count near MAX_SAMPLES.
        // Example: 2000 pixels gives a stride of 1.
        int sampleSize = SAMPLE_ENTIRE_IMAGE ? pix.Length : MAX_SAMPLES;
        int sampleSizePlusOne = Mathf.Max(1, Mathf.CeilToInt((float)pix.Length / (float)sampleSize));
        for (int i = 0; i < pix.Length; i += sampleSizePlusOne) {
          if (histogram.ContainsKey(pix[i])) {
            histogram[pix[i]]++;
          }
          else {
            histogram.Add(pix[i], 1);
          }
        }
      }

      // The working texture is released before returning. The histogram keeps only Color values,
      // not references to the texture.
      ReleaseTexture(rtex);

      return histogram;
    }
    /// <summary>
    ///   Get a texture of the specified size.
    /// </summary>
    /// 
    /// <param name="width">
    ///   Width of Texture2D
    /// </param>
    /// 
    /// <param name="height">
    ///   Height of Texture2D
    /// </param>
    /// 
    /// <returns>
    ///   Returns a new Texture2D of the specified size.
    /// </returns>
    private static Texture2D GetTexture(int width, int height) {
      Texture2D texture;

      // ReleaseTexture branches on the same flag, so a texture is always returned the same way it
      // was obtained.
      if (USE_TEXTURE_2D_POOL) {
        texture = Texture2DPool.Get(width, height);
      }
      else {
        texture = new Texture2D(width, height);
      }

      return texture;
    }
    /// <summary>
    ///   Release the texture
    /// </summary>
    ///
    /// <param name="texture">
    ///   The texture to be released.
    /// </param>
    private static void ReleaseTexture(Texture2D texture) {
      if (USE_TEXTURE_2D_POOL) {
        Texture2DPool.Release(texture);
      }
      else {
        UnityEngine.Object.Destroy(texture);
      }
    }
    #endregion

    #region Fields
    /// <summary>
    /// This is about 1/30. It sets both the grid step and the pixel threshold below.
    /// </summary>
    public static readonly float SIZE_FACTOR = 0.033333335f;
    /// <summary>
    /// 1600 × SIZE_FACTOR × 1200 × SIZE_FACTOR ≈ 53.33 × 40, which floors to 2133 pixels.
    /// </summary>
    public static readonly int MAX_SIZE_TO_USE_GETPIXELS = Mathf.FloorToInt(1600.0f * SIZE_FACTOR * (1200.0f * SIZE_FACTOR));
    private static readonly bool USE_TEXTURE_2D_POOL = false;
    private static readonly bool SAMPLE_ENTIRE_IMAGE = false;
    private static readonly int MAX_SAMPLES = 2500; // 50x50
    private static readonly int MAX_MIP_DIMENSION = 100;
    #endregion
  }
}
