/*
 * Draws the rect as a filled quad plus a triangular tail centred under its bottom edge. Setting
 * tailLength also sets the tail width to a third of the length.
 */
using Zalnonex.Platform.Fonts;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Rendering;
using UnityEngine.UI;

namespace UnityEngine.UI {
  public class RawImageCaptionBubble: RawImageBase {
    /// <summary>
    /// Not serialized, so after loading it stays 40 until the setter runs.
    /// </summary>
    private float              _tailWidth = 40f;

    [SerializeField]
    private float              _tailLength = 120f;

    protected
    RawImageCaptionBubble() {
    }

    public float 
    tailLength {
      get {
        return                 _tailLength;
      }
      set {
        _tailLength = value;
        _tailWidth = _tailLength / 3f;
        SetVerticesDirty();
      }
    }

    protected override
    void                       OnPopulateMesh(VertexHelper vh) {
      var tex = mainTexture;
      vh.Clear();

      if (tex != null) {
        var r = GetPixelAdjustedRect();
        var v = new Vector4(r.x, r.y, r.x + r.width, r.y + r.height);

        if (r.width == 0 ||
            r.height == 0) {
          return;
        }

        AddVertex(
          vh,
          new Vector3(v.x, v.y),
          color,
          r
        );
        AddVertex(
          vh,
          new Vector3(v.x, v.w),
          color,
          r
        );
        AddVertex(
          vh,
          new Vector3(v.z, v.w),
          color,
          r
        );
        AddVertex(
          vh,
          new Vector3(v.z, v.y),
          color,
          r
        );

        vh.AddTriangle(0, 1, 2);
        vh.AddTriangle(2, 3, 0);

        AddVertex(
          vh,
          new Vector3(r.center.x - _tailWidth * .5f, r.min.y),
          color,
          r
        );
        AddVertex(
          vh,
          new Vector3(r.center.x + _tailWidth * .5f, r.min.y),
          color,
          r
        );
        // With defaults and a bottom edge at y -50, the tip sits at y -170, outside r, so its UVs
        // fall below 0.
        AddVertex(
          vh,
          new Vector3(r.center.x, r.min.y - _tailLength),
          color,
          r
        );

        vh.AddTriangle(4, 5, 6);
      }
    }
  }
}
