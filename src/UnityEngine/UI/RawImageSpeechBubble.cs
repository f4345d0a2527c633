using System.Collections.Generic;
using UnityEngine;

namespace UnityEngine.UI
{
  /// <summary>
  /// 角丸の吹き出し本体と下部の三角形の尾を、縁取りと任意の塗りつぶしで描画する RawImage です。
  /// VertexHelper へ形状を直接積んで描画します。
  /// </summary>
  public class RawImageSpeechBubble : RawImageBase
  {
    /// <summary>
    /// 描画形状の計算に使う調整用の定数です。
    /// 外部から変更する必要はなく、値を変えると吹き出しの見た目へ影響するため参照するだけにしてください。
    /// </summary>
    private const int MINIMUM_CORNER_SEGMENT_COUNT = 1;
    private const float MINIMUM_POINT_DISTANCE = 0.001f;
    private const float MITER_LIMIT = 4f;

    /// <summary>
    /// RawImageSpeechBubble Serialized Fields
    /// </summary>
    /// <param name="_fillEnabled">本体領域を <see cref="fillColor" /> で塗りつぶすかどうかです。</param>
    /// <param name="_fillColor">本体領域の塗りつぶし色です。尾も同じ領域に含めて塗ります。</param>
    /// <param name="_strokeWidthFactor">外周線と尾の輪郭線の太さを、コンポーネントの短辺に対する比率で指定します。</param>
    /// <param name="_cornerRadiusFactor">本体の角丸半径を、本体の短辺に対する比率で指定します。</param>
    /// <param name="_cornerSegmentCount">角丸を何分割して描くかです。値が大きいほど円弧が滑らかになります。</param>
    /// <param name="_tailWidthFactor">尾の底辺の長さを、本体の横幅に対する比率で指定します。</param>
    /// <param name="_tailHeightFactor">尾の高さを、コンポーネントの短辺に対する比率で指定します。</param>
    /// <param name="_tailPositionFactor">尾の底辺が本体の下辺に対してどこへ置かれるかを、0～1 の割合で指定します。</param>
    [SerializeField] bool _fillEnabled;
    /// <summary>
    /// Setters clamp these values, but the Inspector writes the fields directly. For that reason
    /// OnPopulateMesh clamps them again.
    /// </summary>
    [SerializeField] Color _fillColor = Color.white;
    [SerializeField] float _strokeWidthFactor = 0.08f;
    [SerializeField] float _cornerRadiusFactor = 0.20f;
    [SerializeField] int _cornerSegmentCount = 6;
    [SerializeField] float _tailWidthFactor = 0.22f;
    [SerializeField] float _tailHeightFactor = 0.22f;
    [SerializeField] float _tailPositionFactor = 0.25f;

    /// <summary>
    /// RawImageSpeechBubble を Unity から生成するためのコンストラクタです。
    /// </summary>
    protected RawImageSpeechBubble()
    {
    }

    /// <summary>
    /// RawImageSpeechBubble Properties
    /// </summary>
    /// <param name="fillEnabled">本体領域を <see cref="fillColor" /> で塗りつぶすかどうかです。</param>
    /// <param name="fillColor">本体領域の塗りつぶし色です。尾も同じ領域に含めて塗ります。</param>
    /// <param name="strokeWidthFactor">外周線と尾の輪郭線の太さを、コンポーネントの短辺に対する比率で指定します。</param>
    /// <param name="cornerRadiusFactor">本体の角丸半径を、本体の短辺に対する比率で指定します。</param>
    /// <param name="cornerSegmentCount">角丸を何分割して描くかです。値が大きいほど円弧が滑らかになります。</param>
    /// <param name="tailWidthFactor">尾の底辺の長さを、本体の横幅に対する比率で指定します。</param>
    /// <param name="tailHeightFactor">尾の高さを、コンポーネントの短辺に対する比率で指定します。</param>
    /// <param name="tailPositionFactor">尾の底辺が本体の下辺に対してどこへ置かれるかを、0～1 の割合で指定します。</param>
    public bool fillEnabled { set { _fillEnabled = value; SetVerticesDirty(); } get { return _fillEnabled; } }
    public Color fillColor { set { _fillColor = value; SetVerticesDirty(); } get { return _fillColor; } }
    public float strokeWidthFactor { set { _strokeWidthFactor = Mathf.Clamp(value, 0.01f, 0.5f); SetVerticesDirty(); } get { return _strokeWidthFactor; } }
    public float cornerRadiusFactor { set { _cornerRadiusFactor = Mathf.Clamp(value, 0f, 0.5f); SetVerticesDirty(); } get { return _cornerRadiusFactor; } }
    public int cornerSegmentCount { set { _cornerSegmentCount = Mathf.Max(MINIMUM_CORNER_SEGMENT_COUNT, value); SetVerticesDirty(); } get { return _cornerSegmentCount; } }
    public float tailWidthFactor { set { _tailWidthFactor = Mathf.Clamp(value, 0.01f, 0.75f); SetVerticesDirty(); } get { return _tailWidthFactor; } }
    public float tailHeightFactor { set { _tailHeightFactor = Mathf.Clamp(value, 0f, 0.5f); SetVerticesDirty(); } get { return _tailHeightFactor; } }
    public float tailPositionFactor { set { _tailPositionFactor = Mathf.Clamp01(value); SetVerticesDirty(); } get { return _tailPositionFactor; } }

    /// <summary>
    /// VertexHelper に吹き出しの塗りつぶしと外周線を生成する Unity 標準の処理です。
    /// UI の頂点構築時に Unity から自動的に呼ばれます。
    /// </summary>
    /// <param name="vh">Unity が提供する VertexHelper です。戻り値はなく、引数の VertexHelper に頂点を追加します。</param>
    protected override void OnPopulateMesh(VertexHelper vh)
    {
      var tex = mainTexture;

      vh.Clear();

      if (tex == null)
        return;

      var r = GetPixelAdjustedRect();

      if (r.width == 0 || r.height == 0)
        return;

      // Sizes follow the shorter side. For a 200×100 rect with the default factors, the stroke is
      // 8 and the tail height is 22.
      var dimension = Mathf.Min(r.width, r.height);
      var strokeWidth = dimension * Mathf.Clamp(_strokeWidthFactor, 0.01f, 0.5f);
      var halfStrokeWidth = strokeWidth * 0.5f;
      var tailHeight = dimension * Mathf.Clamp(_tailHeightFactor, 0f, 0.5f);

      // The outline is inset by half the stroke so the centered stroke stays inside the rect, and
      // the bottom also leaves room for the tail. Example 200×100 at the origin: left 4, right
      // 196, bottom 26, top 96, so width 192 and height 70.
      var left = r.xMin + halfStrokeWidth;
      var right = r.xMax - halfStrokeWidth;
      var bottom = r.yMin + tailHeight + halfStrokeWidth;
      var top = r.yMax - halfStrokeWidth;
      var width = right - left;
      var height = top - bottom;

      // A stroke plus tail that fills the whole rect leaves no body, and nothing is drawn.
      if (width <= 0 || height <= 0)
        return;

      // The radius is measured against the body, not the rect. In the example, min(192, 70) × 0.2
      // = 14.
      var cornerRadius = Mathf.Min(width, height) * Mathf.Clamp(_cornerRadiusFactor, 0f, 0.5f);
      var cornerSegments = Mathf.Max(MINIMUM_CORNER_SEGMENT_COUNT, _cornerSegmentCount);
      var tailWidth = width * Mathf.Clamp(_tailWidthFactor, 0.01f, 0.75f);
      // This keeps the tail base on the straight part of the bottom edge, between the two lower
      // arcs. In the example the tail width is 42.24, the center range is 39.12 to 160.88, and a
      // factor of 0.25 puts the center at 69.56.
      var tailCenterMin = left + cornerRadius + tailWidth * 0.5f;
      var tailCenterMax = right - cornerRadius - tailWidth * 0.5f;
      float tailCenter;

      if (tailCenterMax > tailCenterMin)
        tailCenter = Mathf.Lerp(tailCenterMin, tailCenterMax, Mathf.Clamp01(_tailPositionFactor));
      else
      {
        // When the tail does not fit, it is centered and shrunk to the straight bottom span. A
        // span of zero drops the tail.
        tailCenter = (left + right) * 0.5f;
        tailWidth = Mathf.Max(0, width - cornerRadius * 2f);
      }

      var tailLeft = tailCenter - tailWidth * 0.5f;
      var tailRight = tailCenter + tailWidth * 0.5f;
      // The tip sits straight below tailLeft, so the tail's left edge is vertical.
      var lowerLeftTailStart = tailLeft;
      var tailBottom = bottom - tailHeight;
      var points = new List<Vector2>();

      // The outline starts where the lower-left arc ends and runs counterclockwise with y up:
      // along the bottom edge, through the tail, then around the four arcs.
      AddOutlinePoint(points, new Vector2(left + cornerRadius, bottom));

      if (tailHeight > 0f && tailWidth > 0f)
      {
        AddOutlinePoint(points, new Vector2(tailLeft, bottom));
        AddOutlinePoint(points, new Vector2(lowerLeftTailStart, tailBottom));
        AddOutlinePoint(points, new Vector2(tailRight, bottom));
      }

      AddOutlinePoint(points, new Vector2(right - cornerRadius, bottom));
      // Each arc adds only its points after the start angle, because the point before already lies
      // there. The last arc ends on the first point.
      AddArcPoints(points, new Vector2(right - cornerRadius, bottom + cornerRadius), cornerRadius, -90, 0, cornerSegments);
      AddArcPoints(points, new Vector2(right - cornerRadius, top - cornerRadius), cornerRadius, 0, 90, cornerSegments);
      AddArcPoints(points, new Vector2(left + cornerRadius, top - cornerRadius), cornerRadius, 90, 180, cornerSegments);
      AddArcPoints(points, new Vector2(left + cornerRadius, bottom + cornerRadius), cornerRadius, 180, 270, cornerSegments);
      // A closing duplicate would make a zero-length segment, which gives a zero tangent and a
      // wrong miter normal.
      RemoveDuplicateClosingPoint(points);

      if (points.Count < 3)
        return;

      if (_fillEnabled == true)
      {
        // The fan center is the body's center. The tail is filled by fan triangles that reach down
        // to its three points.
        var fillCenter = new Vector2((left + right) * 0.5f, (bottom + top) * 0.5f);
        AddFill(vh, points, fillCenter, _fillColor, r);
      }

      // The outline is added after the fill so its triangles come later in the mesh and cover the
      // fill edge.
      AddConnectedOutline(vh, points, strokeWidth, r);
    }

    /// <summary>
    /// Adds a polygon outline point while skipping duplicate adjacent points.
    /// </summary>
    /// <param name="points">The outline point collection.</param>
    /// <param name="point">The point to add.</param>
    private void AddOutlinePoint(List<Vector2> points, Vector2 point)
    {
      // Near-duplicate points are dropped for the same reason: they would create zero-length
      // segments.
      if (points.Count == 0 || Vector2.Distance(points[points.Count - 1], point) > MINIMUM_POINT_DISTANCE)
        points.Add(point);
    }

    /// <summary>
    /// Adds points along a circular arc.
    /// </summary>
    /// <param name="points">The outline point collection.</param>
    /// <param name="center">The arc center.</param>
    /// <param name="radius">The arc radius.</param>
    /// <param name="startAngle">The zero-based arc start angle in degrees.</param>
    /// <param name="endAngle">The zero-based arc end angle in degrees.</param>
    /// <param name="segmentCount">The number of arc segments.</param>
    private void AddArcPoints(List<Vector2> points, Vector2 center, float radius, float startAngle, float endAngle, int segmentCount)
    {
      // A zero radius turns the arc into its center point, which gives a square corner.
      if (radius <= 0)
      {
        AddOutlinePoint(points, center);
        return;
      }

      for (var index = 1; index <= segmentCount; index++)
      {
        // With 6 segments over 90°, points fall every 15°. The first is at start + 15° and the
        // last at the end angle.
        var t = index / (float)segmentCount;
        var angle = Mathf.Lerp(startAngle, endAngle, t) * Mathf.Deg2Rad;
        var unitPoint = new Vector2(Mathf.Cos(angle), Mathf.Sin(angle));
        AddOutlinePoint(points, center + unitPoint * radius);
      }
    }

    /// <summary>
    /// Removes an end point that duplicates the first outline point.
    /// </summary>
    /// <param name="points">The outline point collection.</param>
    private void RemoveDuplicateClosingPoint(List<Vector2> points)
    {
      if (points.Count > 1 && Vector2.Distance(points[0], points[points.Count - 1]) <= MINIMUM_POINT_DISTANCE)
        points.RemoveAt(points.Count - 1);
    }

    /// <summary>
    /// Draws the bubble interior as a triangle fan around its local bounding center.
    /// </summary>
    /// <param name="vh">The active mesh builder.</param>
    /// <param name="points">The interior outline points.</param>
    /// <param name="center">The local fan center.</param>
    /// <param name="fillColor">The interior fill color.</param>
    /// <param name="r">The rectangle used by Unity UI Core.</param>
    private void AddFill(VertexHelper vh, List<Vector2> points, Vector2 center, Color fillColor, Rect r)
    {
      // Indices are offset from the current count, so the fill can follow other geometry in vh.
      var centerIndex = vh.currentVertCount;
      // Triangle order follows the winding so every fan triangle faces the same way for either
      // outline direction.
      var isPositiveWinding = CalculateSignedArea(points) > 0;

      AddVertex(vh, new Vector3(center.x, center.y), fillColor, r);

      for (var index = 0; index < points.Count; index++)
      {
        var point = points[index];
        AddVertex(vh, new Vector3(point.x, point.y), fillColor, r);
      }

      for (var index = 0; index < points.Count; index++)
      {
        var nextIndex = (index + 1) % points.Count;
        var pointIndex = centerIndex + index + 1;
        var nextPointIndex = centerIndex + nextIndex + 1;

        if (isPositiveWinding == true)
          vh.AddTriangle(centerIndex, pointIndex, nextPointIndex);
        else
          vh.AddTriangle(centerIndex, nextPointIndex, pointIndex);
      }
    }

    /// <summary>
    /// Draws the bubble stroke with miter normals so adjacent stroke rectangles share the same join points.
    /// </summary>
    /// <param name="vh">The active mesh builder.</param>
    /// <param name="points">The outline points.</param>
    /// <param name="strokeWidth">The stroke width in local pixels.</param>
    /// <param name="r">The rectangle used by Unity UI Core.</param>
    private void AddConnectedOutline(VertexHelper vh, List<Vector2> points, float strokeWidth, Rect r)
    {
      var pointCount = points.Count;
      // The vertices are interleaved as inner then outer for each point, so point i uses start +
      // 2i and start + 2i + 1.
      var outlineStartIndex = vh.currentVertCount;
      var halfStrokeWidth = strokeWidth * 0.5f;
      var isPositiveWinding = CalculateSignedArea(points) > 0;

      for (var index = 0; index < pointCount; index++)
      {
        var previousIndex = (index - 1 + pointCount) % pointCount;
        var nextIndex = (index + 1) % pointCount;
        var previousPoint = points[previousIndex];
        var point = points[index];
        var nextPoint = points[nextIndex];
        var previousTangent = (point - previousPoint).normalized;
        var nextTangent = (nextPoint - point).normalized;
        var previousNormal = new Vector2(-previousTangent.y, previousTangent.x);
        var nextNormal = new Vector2(-nextTangent.y, nextTangent.x);
        Vector2 innerOffset;
        Vector2 outerOffset;

        // The left normal (-y, x) points inward on a counterclockwise outline, so inner and outer
        // swap for clockwise outlines.
        if (isPositiveWinding == true)
        {
          innerOffset = CalculateMiterNormal(previousNormal, nextNormal, halfStrokeWidth);
          outerOffset = CalculateMiterNormal(-previousNormal, -nextNormal, halfStrokeWidth);
        }
        else
        {
          innerOffset = CalculateMiterNormal(-previousNormal, -nextNormal, halfStrokeWidth);
          outerOffset = CalculateMiterNormal(previousNormal, nextNormal, halfStrokeWidth);
        }

        var outerPoint = point + outerOffset;
        var innerPoint = point + innerOffset;

        AddVertex(vh, new Vector3(innerPoint.x, innerPoint.y), color, r);
        AddVertex(vh, new Vector3(outerPoint.x, outerPoint.y), color, r);
      }

      for (var index = 0; index < pointCount; index++)
      {
        var nextIndex = (index + 1) % pointCount;
        var pointInnerIndex = outlineStartIndex + index * 2;
        var pointOuterIndex = pointInnerIndex + 1;
        var nextPointInnerIndex = outlineStartIndex + nextIndex * 2;
        var nextPointOuterIndex = nextPointInnerIndex + 1;

        // Each segment is one quad from point i to the next point. The modulo wraps the last point
        // to the first, which closes the loop.
        vh.AddTriangle(pointInnerIndex, pointOuterIndex, nextPointOuterIndex);
        vh.AddTriangle(nextPointOuterIndex, nextPointInnerIndex, pointInnerIndex);
      }
    }

    /// <summary>
    /// Calculates a miter normal that remains shared by the two connected outline strokes.
    /// </summary>
    /// <param name="previousNormal">The normal for the incoming segment.</param>
    /// <param name="nextNormal">The normal for the outgoing segment.</param>
    /// <param name="offset">The half stroke width.</param>
    /// <returns>The scaled normal offset for the joined vertex.</returns>
    private Vector2 CalculateMiterNormal(Vector2 previousNormal, Vector2 nextNormal, float offset)
    {
      var normalSum = previousNormal + nextNormal;

      // Opposite normals, as in a full reversal, sum to zero. In that case the outgoing normal is
      // used without a miter.
      if (normalSum.sqrMagnitude <= Mathf.Epsilon)
        return nextNormal * offset;

      var miterNormal = normalSum.normalized;
      var miterCosine = Vector2.Dot(miterNormal, nextNormal);

      if (Mathf.Abs(miterCosine) <= Mathf.Epsilon)
        return nextNormal * offset;

      // The miter length is half the stroke divided by the cosine of half the turn. A 90° corner
      // with a half stroke of 4 gives about 5.66. The clamp limits sharp joins, such as the tail
      // tip, to 4 × half stroke.
      var miterOffset = offset / miterCosine;
      var maxMiterOffset = offset * MITER_LIMIT;
      miterOffset = Mathf.Clamp(miterOffset, -maxMiterOffset, maxMiterOffset);

      return miterNormal * miterOffset;
    }

    /// <summary>
    /// Calculates the signed area of a polygon.
    /// </summary>
    /// <param name="points">The polygon points.</param>
    /// <returns>Positive values indicate counterclockwise winding, negative values clockwise winding.</returns>
    private float CalculateSignedArea(List<Vector2> points)
    {
      var signedArea = 0f;

      for (var index = 0; index < points.Count; index++)
      {
        var nextIndex = (index + 1) % points.Count;
        var point = points[index];
        var nextPoint = points[nextIndex];
        // Shoelace formula: the result is positive for counterclockwise order with y up.
        signedArea += point.x * nextPoint.y - nextPoint.x * point.y;
      }

      return signedArea * 0.5f;
    }
  }
}
