/*
 * Builds an arrow-shaped mesh inside the graphic's pixel-adjusted rect. Four serialized settings
 * choose the shape: where the tip points, the style (filled head, head plus shaft, or a two-stroke
 * outline of the head), the head length relative to rect height, and the shaft thickness relative
 * to the rect. Each property setter stores its value and marks vertices dirty, so Unity calls
 * OnPopulateMesh again. OnPopulateMesh clears the VertexHelper and emits geometry through
 * AddVertex and AddLine, whose UVs stretch the texture over the rect.
 */
using Zalnonex.Platform.Fonts;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Rendering;
using UnityEngine.UI;

namespace UnityEngine.UI {
  public class RawImageArrow: RawImageBase {
    /// <summary>
    /// The side the tip points to. Unity UI y grows upward, so Down puts the tip on the bottom edge
    /// r.y and Up puts it on the top edge r.y + r.height.
    /// </summary>
    [SerializeField]
    private ArrowDirection     _direction = ArrowDirection.Left;

    [SerializeField]
    private ArrowType          _type = ArrowType.Head;

    /// <summary>
    /// Head length as a multiple of rect height, read only by Full arrows pointing Left or Right:
    /// height 40 and ratio 1.5 give a head 60 units long. Full Down and Up ignore it and make the
    /// head as long as the rect is wide.
    /// </summary>
    [SerializeField]
    private float              _arrowHeadAspectRatio = 1f;

    /// <summary>
    /// Shaft thickness as a fraction of the rect side across the shaft: width for Down and Up,
    /// height for Left and Right. Only Full reads it. It is halved to get the offset from the
    /// centre line, so 0.5 on a 100-wide rect gives a 50-wide shaft.
    /// </summary>
    [SerializeField]
    private float              _shaftThicknessFactor = .5f;

    protected
    RawImageArrow() {
    }

    /// <summary>
    /// None of the four setters compares with the old value or clamps the new one, so every
    /// assignment schedules a mesh rebuild.
    /// </summary>
    public ArrowDirection 
    direction {
      get { return _direction; }
      set {
        _direction = value;
        SetVerticesDirty();
      }
    }

    public ArrowType 
    type {
      get { return        _type; }
      set {
        _type = value;
        SetVerticesDirty();
      }
    }

    public float 
    arrowHeadAspectRatio {
      get { return        _arrowHeadAspectRatio; }
      set {
        _arrowHeadAspectRatio = value;
        SetVerticesDirty();
      }
    }

    public float 
    shaftThicknessFactor {
      get { return        _shaftThicknessFactor; }
      set {
        _shaftThicknessFactor = value;
        SetVerticesDirty();
      }
    }

    /// <summary>
    /// Unity serializes enums by integer value, so reordering these members would change what saved
    /// data means.
    /// </summary>
    public
    enum ArrowDirection {
      Down,
      Left,
      Right,
      Up,
    }

    /// <summary>
    /// Full is a head plus a rectangular shaft, Head is one filled triangle, and StrokedHead is an
    /// open chevron of two 3-unit lines.
    /// </summary>
    public
    enum ArrowType {
      Full,
      Head,
      StrokedHead,
    }

    protected override
    void                       OnPopulateMesh(VertexHelper vh) {
      var tex = mainTexture;
      // Clearing first lets the triangles below use absolute indices from 0, and it leaves the
      // mesh empty whenever this method returns early.
      vh.Clear();

      if (tex != null) {
        var r = GetPixelAdjustedRect();

        // A zero side would be a divisor in AddVertex's UV mapping, so nothing is drawn.
        if (r.width == 0 ||
            r.height == 0) {
          return;
        }

        // The two strokes are separate fixed 3-unit AddLine quads that overlap at the tip with no
        // mitred corner. Neither shaft setting affects them.
        if (_type == ArrowType.StrokedHead) {
          // Down: top-left to bottom-centre to top-right.
          if (_direction == ArrowDirection.Down) {
            AddLine(
              vh,
              new Vector3(r.x,
                          r.y + r.height),
              new Vector3(r.x + r.width * .5f,
                          r.y),
              3f,
              color,
              r
            );
            AddLine(
              vh,
              new Vector3(r.x + r.width * .5f,
                          r.y),
              new Vector3(r.x + r.width,
                          r.y + r.height),
              3f,
              color,
              r
            );
          }
          else if (_direction == ArrowDirection.Left) {
            // Left: bottom-right to mid-left edge to top-right.
            AddLine(
              vh,
              new Vector3(r.x + r.width,
                          r.y),
              new Vector3(r.x,
                          r.y + r.height * .5f),
              3f,
              color,
              r
            );
            AddLine(
              vh,
              new Vector3(r.x,
                          r.y + r.height * .5f),
              new Vector3(r.x + r.width,
                          r.y + r.height),
              3f,
              color,
              r
            );
          }
          else if (_direction == ArrowDirection.Right) {
            // Right: bottom-left to mid-right edge to top-left.
            AddLine(
              vh,
              new Vector3(r.x,
                          r.y),
              new Vector3(r.x + r.width,
                          r.y + r.height * .5f),
              3f,
              color,
              r
            );
            AddLine(
              vh,
              new Vector3(r.x + r.width,
                          r.y + r.height * .5f),
              new Vector3(r.x,
                          r.y + r.height),
              3f,
              color,
              r
            );
          }
          else if (_direction == ArrowDirection.Up) {
            // Up: bottom-left to top-centre to bottom-right.
            AddLine(
              vh,
              new Vector3(r.x,
                          r.y),
              new Vector3(r.x + r.width * .5f,
                          r.y + r.height),
              3f,
              color,
              r
            );
            AddLine(
              vh,
              new Vector3(r.x + r.width * .5f,
                          r.y + r.height),
              new Vector3(r.x + r.width,
                          r.y),
              3f,
              color,
              r
            );
          }
        }
        else {
          // The tip sits at the centre of the edge named by the direction, and the base lies along
          // the opposite edge. Each direction lists its vertices clockwise in y-up space, so all
          // four share one winding.
          if (_type == ArrowType.Head) {
            if (_direction == ArrowDirection.Down) {
              AddVertex(vh,
                        new Vector3(r.x + r.width * .5f,
                                    r.y),
                        color,
                        r
              );
              AddVertex(vh,
                        new Vector3(r.x,
                                    r.y + r.height),
                        color,
                        r
              );
              AddVertex(vh,
                        new Vector3(r.x + r.width,
                                    r.y + r.height),
                        color,
                        r
              );
            }
            else if (_direction == ArrowDirection.Left) {
              AddVertex(vh,
                        new Vector3(r.x,
                                    r.y + r.height * .5f),
                        color,
                        r
              );
              AddVertex(vh,
                        new Vector3(r.x + r.width,
                                    r.y + r.height),
                        color,
                        r
              );
              AddVertex(vh,
                        new Vector3(r.x + r.width,
                                    r.y),
                        color,
                        r
              );
            }
            else if (_direction == ArrowDirection.Right) {
              AddVertex(vh,
                        new Vector3(r.x,
                                    r.y),
                        color,
                        r
              );
              AddVertex(vh,
                        new Vector3(r.x,
                                    r.y + r.height),
                        color,
                        r
              );
              AddVertex(vh,
                        new Vector3(r.x + r.width,
                                    r.y + r.height * .5f),
                        color,
                        r
              );
            }
            else if (_direction == ArrowDirection.Up) {
              AddVertex(vh,
                        new Vector3(r.x,
                                    r.y),
                        color,
                        r
              );
              AddVertex(vh,
                        new Vector3(r.x + r.width * .5f,
                                    r.y + r.height),
                        color,
                        r
              );
              AddVertex(vh,
                        new Vector3(r.x + r.width,
                                    r.y),
                        color,
                        r
              );
            }

            // Indices 0, 1 and 2 match the three vertices just added only because the mesh was
            // cleared above.
            vh.AddTriangle(0, 1, 2);
          }
          else if (_type == ArrowType.Full) {
            // The head base sits at y + r.width, so the head is as tall as the rect is wide.
            // Vertices 0-2 form the head, and 3-6 are the shaft corners in order around the quad.
            if (_direction == ArrowDirection.Down) {
              AddVertex(vh,
                        new Vector3(r.x + r.width * .5f,
                                    r.y),
                        color,
                        r
              );
              AddVertex(vh,
                        new Vector3(r.x,
                                    r.y + r.width),
                        color,
                        r
              );
              AddVertex(vh,
                        new Vector3(r.x + r.width,
                                    r.y + r.width),
                        color,
                        r
              );

              // Half the shaft thickness: width 100 and factor 0.5 give 25, so the shaft spans x +
              // 25 to x + 75.
              float shaftWidth = r.width * ((_shaftThicknessFactor == 0)
                                            ? (0f)
                                            : (_shaftThicknessFactor * .5f));

              AddVertex(vh,
                        new Vector3(r.x + r.width * .5f - shaftWidth,
                                    r.y + r.width),
                        color,
                        r
              );
              // The shaft runs from the head base to y + max(height, width). A 100x300 rect gives
              // a shaft over y+100..y+300. A rect shorter than it is wide gives a zero-length
              // shaft, and the head reaches past the top edge.
              AddVertex(vh,
                        new Vector3(r.x + r.width * .5f - shaftWidth,
                                    r.y + Mathf.Max(r.height,
                                                    r.width)),
                        color,
                        r
              );
              AddVertex(vh,
                        new Vector3(r.x + r.width * .5f + shaftWidth,
                                    r.y + Mathf.Max(r.height,
                                                    r.width)),
                        color,
                        r
              );
              AddVertex(vh,
                        new Vector3(r.x + r.width * .5f + shaftWidth,
                                    r.y + r.width),
                        color,
                        r
              );
            }
            else if (_direction == ArrowDirection.Left) {
              // The head base sits at x + height * ratio, so height 40 and ratio 1 put it 40 units
              // in. The Max on the far x makes the shaft zero-length when the head is longer than
              // the rect is wide.
              AddVertex(vh,
                        new Vector3(r.x,
                                    r.y + r.height * .5f),
                        color,
                        r
              );
              AddVertex(vh,
                        new Vector3(r.x + r.height * _arrowHeadAspectRatio,
                                    r.y + r.height),
                        color,
                        r
              );
              AddVertex(vh,
                        new Vector3(r.x + r.height * _arrowHeadAspectRatio,
                                    r.y),
                        color,
                        r
              );

              // Taken from height because this shaft is horizontal.
              float shaftHeight = r.height * ((_shaftThicknessFactor == 0)
                                              ? (0f)
                                              : (_shaftThicknessFactor * .5f));

              AddVertex(vh,
                        new Vector3(r.x + r.height * _arrowHeadAspectRatio,
                                    r.y + r.height * .5f - shaftHeight),
                        color,
                        r
              );
              AddVertex(vh,
                        new Vector3(r.x + r.height * _arrowHeadAspectRatio,
                                    r.y + r.height * .5f + shaftHeight),
                        color,
                        r
              );
              AddVertex(vh,
                        new Vector3(r.x + Mathf.Max(r.height * _arrowHeadAspectRatio,
                                                    r.width),
                                    r.y + r.height * .5f + shaftHeight),
                        color,
                        r
              );
              AddVertex(vh,
                        new Vector3(r.x + Mathf.Max(r.height * _arrowHeadAspectRatio,
                                                    r.width),
                                    r.y + r.height * .5f - shaftHeight),
                        color,
                        r
              );
            }
            else if (_direction == ArrowDirection.Right) {
              // Mirrors Left. Width 200, height 40 and ratio 1 put the head base at x + 160, and
              // the shaft spans x to x + 160.
              AddVertex(vh,
                        new Vector3(r.x + r.width - r.height * _arrowHeadAspectRatio,
                                    r.y),
                        color,
                        r
              );
              AddVertex(vh,
                        new Vector3(r.x + r.width - r.height * _arrowHeadAspectRatio,
                                    r.y + r.height),
                        color,
                        r
              );
              AddVertex(vh,
                        new Vector3(r.x + r.width,
                                    r.y + r.height * .5f),
                        color,
                        r
              );

              float shaftHeight = r.height * ((_shaftThicknessFactor == 0)
                                              ? (0f)
                                              : (_shaftThicknessFactor * .5f));

              // The Min keeps the shaft start at or left of the head base. When the head is longer
              // than the width, both shaft ends equal the base and the shaft vanishes.
              AddVertex(vh,
                        new Vector3(Mathf.Min(r.x,
                                              r.x + r.width - r.height * _arrowHeadAspectRatio),
                                    r.y + r.height * .5f - shaftHeight),
                        color,
                        r
              );
              AddVertex(vh,
                        new Vector3(Mathf.Min(r.x,
                                              r.x + r.width - r.height * _arrowHeadAspectRatio),
                                    r.y + r.height * .5f + shaftHeight),
                        color,
                        r
              );
              AddVertex(vh,
                        new Vector3(r.x + r.width - r.height * _arrowHeadAspectRatio,
                                    r.y + r.height * .5f + shaftHeight),
                        color,
                        r
              );
              AddVertex(vh,
                        new Vector3(r.x + r.width - r.height * _arrowHeadAspectRatio,
                                    r.y + r.height * .5f - shaftHeight),
                        color,
                        r
              );
            }
            else if (_direction == ArrowDirection.Up) {
              // Mirrors Down: the head base lies r.width below the top edge, and the shaft runs
              // down toward r.y.
              AddVertex(vh,
                        new Vector3(r.x,
                                    r.y + r.height - r.width),
                        color,
                        r
              );
              AddVertex(vh,
                        new Vector3(r.x + r.width * .5f,
                                    r.y + r.height),
                        color,
                        r
              );
              AddVertex(vh,
                        new Vector3(r.x + r.width,
                                    r.y + r.height - r.width),
                        color,
                        r
              );

              float shaftWidth = r.width * ((_shaftThicknessFactor == 0)
                                            ? (0f)
                                            : (_shaftThicknessFactor * .5f));

              AddVertex(vh,
                        new Vector3(r.x + r.width * .5f - shaftWidth,
                                    r.y + r.height - r.width),
                        color,
                        r
              );
              AddVertex(vh,
                        new Vector3(r.x + r.width * .5f + shaftWidth,
                                    r.y + r.height - r.width),
                        color,
                        r
              );
              // The Min collapses the shaft when the rect is shorter than it is wide.
              AddVertex(vh,
                        new Vector3(r.x + r.width * .5f + shaftWidth,
                                    Mathf.Min(r.y,
                                              r.y + r.height - r.width)),
                        color,
                        r
              );
              AddVertex(vh,
                        new Vector3(r.x + r.width * .5f - shaftWidth,
                                    Mathf.Min(r.y,
                                              r.y + r.height - r.width)),
                        color,
                        r
              );
            }

            // 0-1-2 is the head. 3-4-5 and 5-6-3 split the shaft quad along its 3-5 diagonal,
            // which relies on each direction listing its shaft corners in order around the quad.
            vh.AddTriangle(0, 1, 2);
            vh.AddTriangle(3, 4, 5);
            vh.AddTriangle(5, 6, 3);
          }
        }
      }
    }
  }
}
