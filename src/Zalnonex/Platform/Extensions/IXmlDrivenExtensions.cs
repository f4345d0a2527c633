/*
 * Shrinks a size, or optionally grows it, so it fits twice the width and height given by an
 * IXmlDriven's xml, keeping the aspect ratio.
 */
#define ZALNONEX_PLATFORM_ENABLE_NULL_CHECKING

using Zalnonex.Platform.Theming;
using UnityEngine;

namespace Zalnonex.Platform.Extensions
{
  public static class IXmlDrivenExtensions
  {
    #region Public Functions

    public static Vector2 AdjustMaxSize(this IXmlDriven instance, Vector2 maxSize, bool allowScaleUp = false)
    {
     instance.ThrowIfNull(nameof(instance));

      if (instance.xml.NodeHasValue("@width") && instance.xml.NodeHasValue("@height"))
      {
        // Both axes use the smaller ratio so neither exceeds its limit. For example, width 100,
        // height 50 and maxSize (400, 400) give min(200/400, 100/400) = 0.25, so the result is
        // (100, 100).
        float scale = Mathf.Min((instance.xml.GetFloat("@width") * 2.0f) / maxSize.x,
                                (instance.xml.GetFloat("@height") * 2.0f) / maxSize.y);

        if (!allowScaleUp)
        {
          // Clamping at 1 means the size never grows unless allowScaleUp is set.
          scale = Mathf.Min(scale, 1.0f);
        }

        maxSize.x *= scale;
        maxSize.y *= scale;
      }
      else if (instance.xml.NodeHasValue("@width"))
      {
        float scale = (instance.xml.GetFloat("@width") * 2.0f) / maxSize.x;

        if (!allowScaleUp)
        {
          scale = Mathf.Min(scale, 1.0f);
        }

        maxSize.x *= scale;
        maxSize.y *= scale;
      }
      else if (instance.xml.NodeHasValue("@height"))
      {
        float scale = (instance.xml.GetFloat("@height") * 2.0f) / maxSize.y;

        if (!allowScaleUp)
        {
          scale = Mathf.Min(scale, 1.0f);
        }

        maxSize.x *= scale;
        maxSize.y *= scale;
      }

      // With neither value present, maxSize comes back unchanged.
      return maxSize;
    }


    #endregion
  }
}
