/*
 * Fills the rect with an ellipse that fades from the graphic colour at its centre to transparent
 * at the rim, or a circle when fitUniform is set.
 */
using Zalnonex.Platform.Utilities;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;


namespace UnityEngine.UI {
  public class RawImageAura: RawImageBase {
    private bool _fitUniform = false;

    protected
    RawImageAura() {
    }

    public bool
    fitUniform {
      set {
        _fitUniform = value;
        SetAllDirty();
      }
    }

    protected override
    void                       OnPopulateMesh(VertexHelper vh) {
      var tex = mainTexture;
      vh.Clear();
      
      if (tex != null) {
        var r = GetPixelAdjustedRect();

        if (r.width == 0 ||
            r.height == 0) {
          return;
        }
        else {
          float xRadius = r.width * .5f;
          float yRadius = r.height * .5f;

          if (_fitUniform) {
            // Takes the smaller half-side: a 200x100 rect gives radii 100 and 50, or 50 and 50
            // with fitUniform.
            xRadius = yRadius = Mathf.Min(xRadius,
                                          yRadius);
          }

          var colorOuter = (Color32)color;

          colorOuter.a = 0;
          
          AddEllipse(vh,
                     xRadius,
                     yRadius,
                     color,
                     colorOuter,
                     r
          );
        }
      }
    }

  }
}
