/*
 * Abstract RawImage base that gives shape graphics a set of mesh-building helpers. Subclasses
 * override OnPopulateMesh, clear the VertexHelper, then call these helpers. Each helper that
 * builds triangles first reads vh.currentVertCount, so its indices stay relative and several
 * shapes can share one mesh. All vertices pass through AddVertex, which derives each UV from the
 * vertex position so the texture spans the rect.
 */
using Zalnonex.Platform.Utilities;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Rendering;
using UnityEngine.UI;

namespace UnityEngine.UI {
  public abstract class RawImageBase: RawImage {

    protected
    RawImageBase() {
    }


    /// <summary>
    /// A triangle fan: one centre vertex in colorInner, then segments + 1 rim vertices in
    /// colorOuter, so colour blends toward the rim. The fan is always centred on r.center, and the
    /// segment count follows the larger radius.
    /// </summary>
    protected
    void                      AddEllipse (VertexHelper vh,
                                          float        xRadius,
                                          float        yRadius,
                                          Color32      colorInner,
                                          Color32      colorOuter,          
                                          Rect         r) {

      int vertexIndex = vh.currentVertCount;

      var c = new Vector2(r.center.x,
                          r.center.y);

      int segments = NumberOfSegmentsForSmoothCircle(
                                                    Mathf.Max(xRadius,
                                                              yRadius));

      // Center Vertice
      AddVertex(vh,
                c,
                colorInner,
                r
                );

      // Rim Vertices
      for (int i = 0; i < (segments + 1); ++i) {
        // t runs from 0 to 1 inclusive, so the last rim vertex repeats the first at 2π and closes
        // the ring without wrapping an index. With 4 segments the rim vertices sit at 0, 90, 180,
        // 270 and 360 degrees.
        var t = i / (float)segments;

        float tau = Mathf.Lerp(0,
                               2 * Mathf.PI,
                               t);

        float tx = Mathf.Cos(tau);
        float ty = Mathf.Sin(tau);

        var v = new Vector3(c.x + xRadius * tx,
                            c.y + yRadius * ty);
          
        AddVertex(vh,
                  v,
                  colorOuter,
                  r
                  );

      }

      // Triangels
      for (int i = vertexIndex; i < (vertexIndex + segments); ++i) {
        // Rim vertex k is at vertexIndex + 1 + k, so 4 segments give 4 triangles, the last ending
        // on the repeated first rim vertex.
        vh.AddTriangle(vertexIndex, // center vertice
                       i + 1,       // first rim vertice
                       i + 2        // second rim vertice
                       );
      }
    }

    /// <summary>
    /// Builds a band centred on the ellipse: radius 50 with thickness 4 spans 48 to 52. Vertices
    /// alternate inner and outer per angle, so even offsets are inner and odd offsets are outer.
    /// </summary>
    protected
    void                      AddEllipseOutline (VertexHelper vh,
                                                 float        xRadius,
                                                 float        yRadius,
                                                 float        thickness,
                                                 Color32      color,
                                                 Rect         r
                                                 )  {

      int vertexIndex = vh.currentVertCount;

      var c = new Vector2(r.center.x,
                          r.center.y);

      int segments = NumberOfSegmentsForSmoothCircle(
                                                    Mathf.Max(xRadius,
                                                              yRadius));

      // Rim Vertices
      for (int i = 0; i < (segments + 1); ++i) {
        var t = i / (float)segments;

        float tau = Mathf.Lerp(0,
                               2 * Mathf.PI,
                               t);

        float tx = Mathf.Cos(tau);
        float ty = Mathf.Sin(tau);

        var v = new Vector3(c.x + (xRadius - thickness * .5f) * tx,
                            c.y + (yRadius - thickness * .5f) * ty);
          
        AddVertex(vh,
                  v,
                  color,
                  r
                  );

        v = new Vector3(c.x + (xRadius + thickness * .5f) * tx,
                        c.y + (yRadius + thickness * .5f) * ty);
          
        AddVertex(vh,
                  v,
                  color,
                  r
                  );

      }

      // Triangels
      for (int i = vertexIndex; i < (vertexIndex + segments * 2); i += 2) {
        // Each step of 2 fills the quad between successive angles. The last step reaches
        // vertexIndex + 2*segments + 1, the outer vertex of the closing angle.
        vh.AddTriangle(i,        // "innder" rim vertice
                       i + 1,    // "outter" rim vertice
                       i + 2 // next "inner" rim vertice
                       );
        vh.AddTriangle(i + 1,    // "outter" rim vertice
                       i + 3, // next "outter" rim vertice
                       i + 2 // next "inner" rim vertice
                       );
      }
    }

    /// <summary>
    /// A thickness-wide quad with square ends exactly at start and end. Lines that meet just
    /// overlap, since no caps or joins are added.
    /// </summary>
    protected 
    void                      AddLine (VertexHelper vh,
                                       Vector2      start,
                                       Vector2      end,
                                       float        thickness, 
                                       Color32      color,
                                       Rect         r
                                       ) {

      int vertexIndex = vh.currentVertCount;

      float a = Mathf.Atan2(end.y - start.y,
                            end.x - start.x);
      // These reduce to t/2*sin(a) and t/2*cos(a), so (-width, +height) is the left normal scaled
      // by half the thickness. For a horizontal line, width is 0 and height is t/2.
      float width = thickness * Mathf.Cos(a - Mathf.PI * .5f) * .5f;
      float height = thickness * Mathf.Sin(a + Mathf.PI * .5f) * .5f;

      AddVertex(vh,
                new Vector3(start.x - width,
                            start.y + height),
                color,
                r
                );

      AddVertex(vh,
                new Vector3(end.x - width,
                            end.y + height),
                color,
                r
                );

      AddVertex(vh,
                new Vector3(end.x + width,
                            end.y - height),
                color,
                r
                );

      AddVertex(vh,
                new Vector3(start.x + width,
                            start.y - height),
                color,
                r
                );

      // The two triangles split the quad along the start-left to end-right diagonal.
      vh.AddTriangle(vertexIndex,
                     vertexIndex + 1,
                     vertexIndex + 2);

      vh.AddTriangle(vertexIndex + 2,
                     vertexIndex + 3,
                     vertexIndex);

    }

    /// <summary>
    /// Approximates a quadratic Bézier from start to end, bent toward control, with chained AddLine
    /// segments.
    /// </summary>
    protected 
    void                      AddCurve (VertexHelper vh,
                                        Vector2      start,
                                        Vector2      end,
                                        Vector2      control,
                                        float        thickness, 
                                        Color32      color,
                                        Rect         r
                                        ) {


      void DrawQuadSpline(Vector2 p0, Vector2 p1, Vector2 p2, int  steps) {
        Vector2 prevPosition = p0;

        // loop through curve to draw each line segment
        float stepSize = 1f / steps;
        float currentStep = 0;
        // Makes steps + 1 AddLine calls of 4 vertices each. The first call, at t = 0, runs from p0
        // to p0.
        for (int i = 0; i <= steps; ++i) {
          // given param 0.0 -> 1.0, interpolate curve x value
          float interpX = CalculateQuadSpline(p0.x, p1.x, p2.x, currentStep);
          float interpY = CalculateQuadSpline(p0.y, p1.y, p2.y, currentStep);

          var newPosition = new Vector2(interpX,
                                        interpY);

          AddLine(vh, 
                  prevPosition,
                  newPosition,
                  thickness, 
                  color,
                  r
                 );

          // set up for next line segment
          prevPosition = newPosition;
          currentStep += stepSize;
        }
      }

      float CalculateQuadSpline(float z0, float z1, float z2, float t) {
        // Quadratic Bézier on one coordinate: t = 0.5 gives 0.25*z0 + 0.5*z1 + 0.25*z2.
        return (1 - t) * (1 - t) * z0 + 2 * (1 - t) * t * z1 + t * t * z2;
      }

      // One step per 2 units of straight distance, at least 3: 100 units apart gives 50 steps, and
      // 4 units apart gives 3.
      DrawQuadSpline(start,
                     control,
                     end,
                     Mathf.Max(3,
                               (int)(Vector2.Distance(start,
                                                      end) / 2))
                     );
    }

    /// <summary>
    /// The two triangles share no vertices, so the min-min and max-max corners are added twice, six
    /// vertices in all. r only feeds the UV mapping.
    /// </summary>
    protected
    void                      AddRectangle (VertexHelper vh,
                                            Rect         rectangle,
                                         Color32      color,
                                         Rect         r
                                         ) {

      int vertexIndex = vh.currentVertCount;

      AddVertex(vh,
                new Vector3(rectangle.min.x,
                            rectangle.min.y),
                color,
                r
                );

      AddVertex(vh,
                new Vector3(rectangle.min.x,
                            rectangle.max.y),
                color,
                r
                );

      AddVertex(vh,
                new Vector3(rectangle.max.x,
                            rectangle.max.y),
                color,
                r
                );

      AddVertex(vh,
                new Vector3(rectangle.min.x,
                            rectangle.min.y),
                color,
                r
                );

      AddVertex(vh,
                new Vector3(rectangle.max.x,
                            rectangle.max.y),
                color,
                r
                );

      AddVertex(vh,
                new Vector3(rectangle.max.x,
                            rectangle.min.y),
                color,
                r
                );

      vh.AddTriangle(vertexIndex,
                     vertexIndex + 1,
                     vertexIndex + 2);

      vh.AddTriangle(vertexIndex + 3,
                     vertexIndex + 4,
                     vertexIndex + 5);

    }

    /// <summary>
    /// The band lies inside the rectangle, unlike AddEllipseOutline, whose band is centred on the
    /// edge. Vertices 0-3 are the outer corners and 4-7 the inner corners inset by thickness, both
    /// in the order min-min, min-max, max-max, max-min.
    /// </summary>
    protected
    void                      AddRectangleOutline (VertexHelper vh,
                                                   Rect         rectangle,
                                                   float        thickness,
                                                   Color32      color,
                                                   Rect         r
                                                   ) {

      int vertexIndex = vh.currentVertCount;

      AddVertex(vh,
                new Vector3(rectangle.min.x,
                            rectangle.min.y),
                color,
                r
                );

      AddVertex(vh,
                new Vector3(rectangle.min.x,
                            rectangle.max.y),
                color,
                r
                );

      AddVertex(vh,
                new Vector3(rectangle.max.x,
                            rectangle.max.y),
                color,
                r
                );

      AddVertex(vh,
                new Vector3(rectangle.max.x,
                            rectangle.min.y),
                color,
                r
                );

      AddVertex(vh,
                new Vector3(rectangle.min.x + thickness,
                            rectangle.min.y + thickness),
                color,
                r
                );
      AddVertex(vh,
        new Vector3(rectangle.min.x + thickness,
                            rectangle.max.y - thickness),
                color,
                r
                );
      AddVertex(vh,
                new Vector3(rectangle.max.x - thickness,
                            rectangle.max.y - thickness),
                color,
                r
                );
      AddVertex(vh,
                new Vector3(rectangle.max.x - thickness,
                            rectangle.min.y + thickness),
                color,
                r
                );

      // Each side joins outer corners k and k+1 with inner corners 4+k and 4+k+1, going left, top,
      // right, then bottom, which wraps 3 to 0 and 7 to 4. A thickness over half the smaller side
      // makes the inner corners cross.
      vh.AddTriangle(vertexIndex,
                     vertexIndex + 1,
                     vertexIndex + 5);

      vh.AddTriangle(vertexIndex + 5,
                     vertexIndex + 4,
                     vertexIndex);

      vh.AddTriangle(vertexIndex + 1,
                     vertexIndex + 2,
                     vertexIndex + 6);

      vh.AddTriangle(vertexIndex + 6,
                     vertexIndex + 5,
                     vertexIndex + 1);

      vh.AddTriangle(vertexIndex + 2,
                     vertexIndex + 3,
                     vertexIndex + 7);

      vh.AddTriangle(vertexIndex + 7,
                     vertexIndex + 6,
                     vertexIndex + 2);

      vh.AddTriangle(vertexIndex + 3,
                     vertexIndex,
                     vertexIndex + 4);

      vh.AddTriangle(vertexIndex + 4,
                     vertexIndex + 7,
                     vertexIndex + 3);
    }

    /// <summary>
    /// The caller's vertex order sets the winding.
    /// </summary>
    protected
    void                      AddTriangle (VertexHelper vh,
                                           Vector3      v0,
                                           Vector3      v1,
                                           Vector3      v2,
                                           Color32      color,
                                           Rect         r
                                           ) {

      int vertexIndex = vh.currentVertCount;

      AddVertex(vh,
                v0,
                color,
                r
                );

      AddVertex(vh,
                v1,
                color,
                r
                );

      AddVertex(vh,
                v2,
                color,
                r
                );

      vh.AddTriangle(vertexIndex,
                     vertexIndex + 1,
                     vertexIndex + 2);

    }

    protected 
    void                      AddVertex (VertexHelper vh, 
                                         Vector3      vertex,
                                         Color32      color,
                                         Rect         r) {
      Vector2 MakeUvFromVertex(Vector3 c, float w, float h) {
        // Adding w*pivot maps the left edge to 0 and the right edge to 1, then the result is
        // scaled into uvRect. With w 100 and pivot 0.5, x -50 gives uvRect.xMin. This only lines
        // up when r is anchored at the pivot, and points outside r get UVs outside uvRect.
        var u = (c.x + w * rectTransform.pivot.x) / w * uvRect.width + uvRect.xMin;
        var v = (c.y + h * rectTransform.pivot.y) / h * uvRect.height + uvRect.yMin;

        return(new Vector2(u,
                           v));
      }

      vh.AddVert(vertex,
                 color,
                 MakeUvFromVertex(vertex,
                                  r.width,
                                  r.height));
    }

    protected
    int                       NumberOfSegmentsForSmoothCircle(float radius) {
      // The true argument passes to ImageUtilities unchanged.
      return(ImageUtilities.NumberOfSegmentsForSmoothCircle(radius,
                                                            true));
    }

  }
}
