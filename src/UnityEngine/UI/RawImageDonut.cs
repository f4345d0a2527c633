/*
 * Draws a filled elliptical ring, or an arc of one, as a UI mesh sized from the graphic's
 * pixel-adjusted rect, with optional strokes along its inner and outer curves and its two straight
 * end edges, and tests whether a screen point lands on the ring. Every property setter stores its
 * value and calls SetVerticesDirty so Unity rebuilds the mesh through OnPopulateMesh; the weight
 * setters refresh the _hasStrokes flag before that. OnPopulateMesh appends vertex blocks in a
 * fixed order (fill, inner-curve stroke, outer-curve stroke, begin edge, end edge), and its final
 * joining triangles index back into the earlier blocks, so that order must be kept.
 * IsRaycastLocationValid checks the same angle range and hole fraction but ignores strokes.
 */
using Zalnonex.Platform.Extensions;
using UnityEngine.EventSystems;
using Zalnonex.Platform.Utilities;

namespace UnityEngine.UI
{
	public class RawImageDonut : RawImageBase
	{
		/// <summary>
		/// beginEdge and endEdge color the straight strips at _beginAngle and _endAngle;
		/// outerRadius and innerRadius color the strips along the outer and inner curves.
		/// </summary>
		public struct StrokeColors
		{
			public Color beginEdge;
			public Color endEdge;
			public Color outerRadius;
			public Color innerRadius;
		}

		/// <summary>
		/// Stroke thicknesses in mesh units. Once any of the four is non-zero, all four strips are
		/// built, so a zero weight gives a zero-width strip rather than no strip.
		/// </summary>
		public struct StrokeWeights
		{
			public float beginEdge;
			public float endEdge;
			public float outerRadius;
			public float innerRadius;
		}

		/// <summary>
		/// Center straddles the followed edge with half the weight on each side, Inner and Outer
		/// put the full weight on one side, and None skips the whole stroke pass even when weights
		/// are set.
		/// </summary>
		public enum StrokeType
        {
			Center,
			Inner,
			Outer,
			None
        }

		/// <summary>
		/// Colors for the edges of the donut
		/// </summary>
		private RawImageDonut.StrokeColors _strokeColors;
		/// <summary>
		/// Weights for the edges of the donut.
		/// </summary>
		private RawImageDonut.StrokeWeights _strokeWeights;
		/// <summary>
		/// Controls if the strokes (traditional) are drawn in the Center, the Inner, or the Outer part of the shape.
		/// </summary>
		private RawImageDonut.StrokeType _strokeType;
		/// <summary>
		/// Does this donut have strokes.
		/// </summary>
		private bool _hasStrokes;
		/// <summary>
		/// Keeps the stroke weights the same even when the image is scaled
		/// </summary>
		private bool _constantStrokeWeight;
		/// <summary>
		/// The beginning angle of the donut.
		/// </summary>
		private float _beginAngle;
		/// <summary>
		/// The end angle of the donut
		/// </summary>
		private float _endAngle;
		/// <summary>
		/// This donut is now defined in terms of edges, and begin/end angles
		/// The hole percent is a number from [0,1]. It will generate a void
		/// from [0, holePercent).
		/// </summary>
		private float _holePercent;

		/// <summary>
		/// The defaults give a full solid ellipse (0 to 2π, no hole) with black, zero-weight
		/// strokes. SetHasStrokes runs after the weights are zeroed, so _hasStrokes starts false
		/// and no stroke geometry is built until a weight is set.
		/// </summary>
		protected RawImageDonut()
        {

			this._beginAngle = 0F;
			this._endAngle = 2 * Mathf.PI;
			this._holePercent = 0F;
			this._strokeColors.beginEdge = new Color(0F, 0F, 0F, 1F);
			this._strokeColors.outerRadius = new Color(0F, 0F, 0F, 1F);
			this._strokeColors.endEdge = new Color(0F, 0F, 0F, 1F);
			this._strokeColors.innerRadius = new Color(0F, 0F, 0F, 1F);
			this._strokeWeights.innerRadius = 0F;
			this._strokeWeights.beginEdge = 0F;
			this._strokeWeights.endEdge = 0F;
			this._strokeWeights.outerRadius = 0F;
			this._strokeType = RawImageDonut.StrokeType.Center;
			this.SetHasStrokes();
			this._constantStrokeWeight = false;
		}
		/// <summary>
		/// Forces the stroke weights to be the same even when the image is scaled.
		/// </summary>
		public bool constantStrokeWeight
        {
            set
            {
				this._constantStrokeWeight = value;
				this.SetVerticesDirty();
            }
			get
            {
				return this._constantStrokeWeight;
            }
		}

		/// <summary>
		/// None keeps the stored weights but makes OnPopulateMesh skip all stroke geometry.
		/// </summary>
		public RawImageDonut.StrokeType strokeType
        {
			set
            {
				this._strokeType = value;
				this.SetVerticesDirty();
            }

			get
            {
				return this._strokeType;
            }
		}

		/// <summary>
		/// StrokeColors is a struct, so the getter returns a copy; changing a field on that copy
		/// does nothing until the whole struct is assigned back through this setter.
		/// </summary>
		public RawImageDonut.StrokeColors strokeColors
        {
            set
            {
				this._strokeColors = value;
				this.SetVerticesDirty();
            }

            get
            {
				return this._strokeColors;
            }
        }

		/// <summary>
		/// Write-only shortcut that gives all four strokes the same color; colors never affect
		/// _hasStrokes, so SetHasStrokes is not needed here.
		/// </summary>
		public Color strokeColor
        {
            set
            {
				this._strokeColors.beginEdge = value;
				this._strokeColors.outerRadius = value;
				this._strokeColors.endEdge = value;
				this._strokeColors.innerRadius = value;
				this.SetVerticesDirty();
            }
        }

        public Color beginEdgeStrokeColor
        {
			set
            {
				this._strokeColors.beginEdge = value;
				this.SetVerticesDirty();
            }

            get
            {
				return this._strokeColors.beginEdge;
            }
        }

        public Color endEdgeStrokeColor
        {
			set
            {
				this._strokeColors.endEdge = value;
				this.SetVerticesDirty();
            }

			get
            {
				return this._strokeColors.endEdge;
            }
        }

        public Color outerRadiusStrokeColor
        {
            set
            {
				this._strokeColors.outerRadius = value;
				this.SetVerticesDirty();
            }

            get
            {
				return this._strokeColors.outerRadius;
            }
        }

        public Color innerRadiusStrokeColor
        {
			set
            {
				this._strokeColors.innerRadius = value;
				this.SetVerticesDirty();

            }

			get
            {
				return this._strokeColors.innerRadius;
            }
        }

		/// <summary>
		/// The weight for each stroke
		/// </summary>
		public RawImageDonut.StrokeWeights strokeWeights
        {
			// Assigning the whole struct must recompute _hasStrokes before the rebuild, because
			// OnPopulateMesh reads that flag rather than the weights.
			set
            {
				this._strokeWeights = value;
				this.SetHasStrokes();
				this.SetVerticesDirty();
			}
			get
            {
				return this._strokeWeights;
            }
        }

        /// <summary>
        /// Write-only shortcut that sets all four weights at once; setting 0 turns the stroke pass
        /// off.
        /// </summary>
        public float strokeWeight
        {
			set
            {
				this._strokeWeights.beginEdge = value;
				this._strokeWeights.outerRadius = value;
				this._strokeWeights.endEdge = value;
				this._strokeWeights.innerRadius = value;
				this.SetHasStrokes();
				this.SetVerticesDirty();
			}
        }

        public float beginEdgeStrokeWeight
        {
			set
            {
				this._strokeWeights.beginEdge = value;
				this.SetHasStrokes();
				this.SetVerticesDirty();
			}
			get
            {
				return this._strokeWeights.beginEdge;
            }
        }

		public float endEdgeStrokeWeight
        {
			set
            {
				this._strokeWeights.endEdge = value;
				this.SetHasStrokes();
				this.SetVerticesDirty();
			}

			get
            {
				return this._strokeWeights.endEdge;
            }
        }

		public float outerRadiusStrokeWeight
        {
			set
            {
				this._strokeWeights.outerRadius = value;
				this.SetHasStrokes();
				this.SetVerticesDirty();
			}

			get
            {
				return this._strokeWeights.outerRadius;
            }
        }

		public float innerRadiusStrokeWeight
        {
			set
            {
				this._strokeWeights.innerRadius = value;
				this.SetHasStrokes();
				this.SetVerticesDirty();
			}

			get
            {
				return this._strokeWeights.innerRadius;
            }
        }

		/// <summary>
		/// Any non-zero weight, negative included, enables the stroke pass. Each weight setter
		/// calls this, so the flag always matches the current weights.
		/// </summary>
		private void SetHasStrokes()
        {
			this._hasStrokes = this._strokeWeights.innerRadius != 0F || this._strokeWeights.beginEdge != 0F || this._strokeWeights.endEdge != 0F || this._strokeWeights.outerRadius != 0F;
        }

		/// <summary>
		/// Radians from the local +x axis, with no wrapping or clamping. endAngle minus beginAngle
		/// sets both the arc length and its direction, and a negative difference sweeps clockwise.
		/// </summary>
		public float beginAngle
        {
            set
            {
				this._beginAngle = value;
				this.SetVerticesDirty();
            }
			get
            {
				return this._beginAngle;
            }
        }

		/// <summary>
		/// With the default begin of 0 and end of 2π the ring closes, and the first and last vertex
		/// pairs land on the same positions as separate vertices.
		/// </summary>
		public float endAngle
        {
            set
            {
				this._endAngle = value;
				this.SetVerticesDirty();
            }
            get
            {
				return this._endAngle;
            }
        }

		/// <summary>
		/// A percent from [0,1] - defines hole size.
		/// </summary>
        public float holePercent
        {
			// Stored without clamping. OnPopulateMesh multiplies both half-extents by it, so 0.5
			// on a 200 by 100 rect gives a hole with radii 50 by 25.
			set
            {
				this._holePercent = value;
				this.SetVerticesDirty();
            }
			get
            {
				return this._holePercent;
            }
        }
		/// <summary>
		/// Positions are computed around the local origin, with rx and ry as the outer
		/// half-extents, and every vertex is handed to AddVertex together with pixelAdjustedRect.
		/// </summary>
		protected override void OnPopulateMesh(VertexHelper vh)
        {
			Texture texture = base.mainTexture;

			// Clearing first is required because the triangle indices below assume the fill ring
			// starts at vertex 0.
			vh.Clear();

			if (texture != null)
			{
				//Pixel adjusted x and y
				var pixelAdjustedRect = base.GetPixelAdjustedRect();
				if (pixelAdjustedRect.width == 0.0F || pixelAdjustedRect.height == 0.0F) // If zero would break everything after. Some Unity object types may pass zero width/height and throw this exception.
				{
					return;
				}

				// Half extents: a 200 by 100 rect gives rx 100 and ry 50.
				var rx = pixelAdjustedRect.width * 0.5F;
				var ry = pixelAdjustedRect.height * 0.5F;

				// The hole scales both axes by the same fraction, so the inner edge is a smaller
				// copy of the outer ellipse; a holePercent of 0 collapses every inner vertex onto
				// the center.
				var radiusInner = rx * _holePercent;
				var radiusY_2 = ry * _holePercent;

				// The segment count comes from ImageUtilities using the half-extents, and the
				// sweep is split into that many equal steps; 4 segments over the default 2π give
				// steps of π/2.
				var numSegments = ImageUtilities.NumberOfSegmentsForSmoothEllipse(rx, ry, true, false);

				var segmentFraction = (_endAngle - _beginAngle) / numSegments;

				// Emits numSegments+1 pairs so the last pair lands exactly on _endAngle. Each pair
				// puts the inner point at the even index and the outer point at the odd index,
				// which the triangle loop relies on.
				for (var segment = 0; segment < numSegments + 1; ++segment)
				{
					float radians = this._beginAngle + segmentFraction * segment;

					AddVertex(vh, new Vector3(radiusInner * Mathf.Cos(radians), radiusY_2 * Mathf.Sin(radians)), color, pixelAdjustedRect);
					AddVertex(vh, new Vector3(rx * Mathf.Cos(radians), ry * Mathf.Sin(radians)), color, pixelAdjustedRect);
				}

				//Begin looping over and adding triangles anticlockwise. We always add 2.
				//0 1 2
				//1 3 2
				//2 3 4
				//3 5 4
				//4 5 6
				//5 7 6
				//6 7 8
				//7 9 8
				for (var segment = 0; segment < numSegments * 2; segment += 2)
				{
					// Each step joins pair k to pair k+1 with two triangles. With 4 segments, the
					// ten vertices 0–9 give the eight triangles listed above.
					vh.AddTriangle(segment, segment + 1, segment + 2);
					vh.AddTriangle(segment + 1, segment + 3, segment + 2);
				}

				//Add stroke (if any).
				if (this._hasStrokes && this._strokeType != StrokeType.None)
                {
					//Don't scale stroke weights
					StrokeWeights strokeWeights = this._strokeWeights;
					// Weights are divided by the transform's effective scale on each axis, so a
					// 4-unit weight under x scale 2 becomes 2 mesh units. A zero scale component
					// gives a factor of 0, and so a zero weight, instead of a division by zero.
					if (_constantStrokeWeight)
                    {
						//Get the scale factor
						var scale_2 = gameObject.transform.GetEffectiveScale();
						var xinv = scale_2.x == 0F ? 0F : 1F / scale_2.x;
						var yinv = scale_2.y == 0F ? 0F : 1F / scale_2.y;

						// The edge strips take the x factor and both curve strips take the y
						// factor, so under non-uniform scale the curve strokes are corrected along
						// y only.
						strokeWeights.beginEdge *= xinv;
						strokeWeights.endEdge *= xinv;
						strokeWeights.outerRadius *= yinv;
						strokeWeights.innerRadius *= yinv;
					}

					// The inner-curve stroke block starts right after the fill ring, at
					// 2*(numSegments+1). This index is reused for the joining triangles at the
					// end.
					var innerStrokeVertLoopStart = vh.currentVertCount;
					//Add vertices inner stroke ellipse
					var innerStrokeVertLoopEnd = vh.currentVertCount;

					float radiusInnerX, radius_2Y, ra, rb;

					// ra/rb are the smaller radii and radiusInnerX/radius_2Y the larger radii of
					// the inner-curve strip. The weight is added to both axes, so the strip is
					// equally thick in x and y. For a hole radius of 50 and weight 4: Center spans
					// 48–52, Inner spans 50–54 into the ring, and Outer spans 46–50 into the hole.
					if(_strokeType == StrokeType.Center)
                    {
						radiusInnerX = radiusInner + strokeWeights.innerRadius * 0.5F;
						radius_2Y = radiusY_2 + strokeWeights.innerRadius * 0.5F;
						ra = radiusInner - strokeWeights.innerRadius * 0.5F;
						rb = radiusY_2 - strokeWeights.innerRadius * 0.5F;
					}
                    else if (_strokeType == StrokeType.Inner)
                    {
						radiusInnerX = radiusInner + strokeWeights.innerRadius;
						radius_2Y = radiusY_2 + strokeWeights.innerRadius;
						ra = radiusInner;
						rb = radiusY_2;
                    }
                    else if (_strokeType == StrokeType.Outer)
                    {
						radiusInnerX = radiusInner;
						radius_2Y = radiusY_2;
						ra = radiusInner - strokeWeights.innerRadius;
						rb = radiusY_2 - strokeWeights.innerRadius;
                    }
					else
					{
						radiusInnerX = radiusInner + strokeWeights.innerRadius * 0.5F;
						radius_2Y = radiusY_2 + strokeWeights.innerRadius * 0.5F;
						ra = radiusInner - strokeWeights.innerRadius * 0.5F;
						rb = radiusY_2 - strokeWeights.innerRadius * 0.5F;
					}

					// Uses the same pair layout as the fill ring, with the smaller radius at the
					// even index, so the loop below can reuse the fill pattern.
					for (int segment = 0; segment < numSegments + 1; ++segment)
					{
						float radians = this._beginAngle + segmentFraction * segment;
						//Inner
						AddVertex(vh, new Vector3(ra * Mathf.Cos(radians), rb * Mathf.Sin(radians)), this._strokeColors.innerRadius, pixelAdjustedRect);
						AddVertex(vh, new Vector3(radiusInnerX * Mathf.Cos(radians), radius_2Y * Mathf.Sin(radians)), this._strokeColors.innerRadius, pixelAdjustedRect);
					}

					// Indices here are absolute, so the loop starts at innerStrokeVertLoopStart
					// rather than 0.
					for (int segment = innerStrokeVertLoopStart; segment < innerStrokeVertLoopStart + numSegments * 2; segment += 2)
					{
						vh.AddTriangle(segment, segment + 1, segment + 2);
						vh.AddTriangle(segment + 1, segment + 3, segment + 2);
					}

					// The outer-curve stroke block follows the inner one, at 4*(numSegments+1).
					var outerStrokeVertLoopStart = vh.currentVertCount;

					var outerStrokeVertLoopEnd = vh.currentVertCount;
					//outer ellipse stroke
					float radiusOuterX, radius_2OuterY,  ahx, bhy;

					// Mirrors the inner-curve choice. With rx 100 and weight 4, Center spans
					// 98–102, Inner spans 96–100 inside the shape, and Outer spans 100–104 outside
					// it.
					if (_strokeType == StrokeType.Center)
                    {
						radiusOuterX = rx + strokeWeights.outerRadius * 0.5F;
						radius_2OuterY = ry + strokeWeights.outerRadius * 0.5F;
						ahx = rx - strokeWeights.outerRadius * 0.5F;
						bhy = ry - strokeWeights.outerRadius * 0.5F;
					}
					else if (_strokeType == StrokeType.Inner)
                    {
						radiusOuterX = rx;
						radius_2OuterY = ry;
						ahx = rx - strokeWeights.outerRadius;
						bhy = ry - strokeWeights.outerRadius;
                    }
                    else if (_strokeType == StrokeType.Outer)
                    {
						radiusOuterX = rx + strokeWeights.outerRadius;
						radius_2OuterY = ry + strokeWeights.outerRadius;
						ahx = rx;
						bhy = ry;
                    }
					else
					{
						radiusOuterX = rx + strokeWeights.outerRadius * 0.5F;
						radius_2OuterY = ry + strokeWeights.outerRadius * 0.5F;
						ahx = rx - strokeWeights.outerRadius * 0.5F;
						bhy = ry - strokeWeights.outerRadius * 0.5F;
					}

					for (int segment = 0; segment < numSegments + 1; ++segment)
					{
						float radians = this._beginAngle + segmentFraction * segment;
						//Outer
						AddVertex(vh, new Vector3(ahx * Mathf.Cos(radians), bhy * Mathf.Sin(radians)), this._strokeColors.outerRadius, pixelAdjustedRect);
						AddVertex(vh, new Vector3(radiusOuterX * Mathf.Cos(radians), radius_2OuterY * Mathf.Sin(radians)), this._strokeColors.outerRadius, pixelAdjustedRect);
					}

					// Absolute indices again, offset by outerStrokeVertLoopStart.
					for (int segment = outerStrokeVertLoopStart; segment < outerStrokeVertLoopStart + numSegments * 2; segment += 2)
					{
						vh.AddTriangle(segment, segment + 1, segment + 2);
						vh.AddTriangle(segment + 1, segment + 3, segment + 2);
					}

					//Add vertex at beginning angle and end angle. 2 triangles per edge required.
					//Add two vertices for the first edge.
					var firstEdgeStrokeVertexStart = vh.currentVertCount;
					var firstEdgeStrokeVertexEnd = vh.currentVertCount;

					// v0 is the outer point and v1 the inner point on the begin ray; the edge
					// strip is a rectangle built along the segment between them.
					Vector2 v0 = new Vector2(rx * Mathf.Cos(this._beginAngle), ry * Mathf.Sin(this._beginAngle));
					Vector2 v1 = new Vector2(radiusInner * Mathf.Cos(this._beginAngle), radiusY_2 * Mathf.Sin(this._beginAngle));
					//Common
					//0-1-2
					//2-3-0
					Vector2 v0Inner, v1Inner, v0Outer, v1Outer;
					// GetNormalOffset offsets from its second argument, so each corner is v0 or v1
					// moved along n, the unit normal of v0−v1. At begin angle 0 with rx 100 and
					// hole 50: v0=(100,0), v1=(50,0), n=(0,1). Center gives v1+n·w/2, v0+n·w/2,
					// v0−n·w/2, v1−n·w/2. Inner gives v1, v0, v0−n·w, v1−n·w. Outer gives v1+n·w,
					// v0+n·w, v0, v1.
					if(this._strokeType == StrokeType.Center)
                    {
						v0Inner = GetNormalOffset(v0, v1, strokeWeights.beginEdge * 0.5F);
						v1Inner = GetNormalOffset(v1, v0, strokeWeights.beginEdge * 0.5F, true);
						v0Outer = GetNormalOffset(v1, v0, strokeWeights.beginEdge * 0.5F);
						v1Outer = GetNormalOffset(v0, v1, strokeWeights.beginEdge * 0.5F, true);
					}
					else if(this._strokeType == StrokeType.Inner)
                    {
						v0Inner = v1;
						v1Inner = v0;
						v0Outer = GetNormalOffset(v1, v0, strokeWeights.beginEdge);
						v1Outer = GetNormalOffset(v0, v1, strokeWeights.beginEdge, true);
                    }
                    else if (this._strokeType == StrokeType.Outer)
                    {
						v0Inner = GetNormalOffset(v0, v1, strokeWeights.beginEdge);
						v1Inner = GetNormalOffset(v1, v0, strokeWeights.beginEdge, true);
						v0Outer = v0;
						v1Outer = v1;
					}
					else
					{
						v0Inner = GetNormalOffset(v0, v1, strokeWeights.beginEdge * 0.5F);
						v1Inner = GetNormalOffset(v1, v0, strokeWeights.beginEdge * 0.5F, true);
						v0Outer = GetNormalOffset(v1, v0, strokeWeights.beginEdge * 0.5F);
						v1Outer = GetNormalOffset(v0, v1, strokeWeights.beginEdge * 0.5F, true);
					}
					// The corners are added in loop order so that triangles 0-1-2 and 2-3-0 cover
					// the rectangle; this block starts at 6*(numSegments+1).
					AddVertex(vh, v0Inner, this._strokeColors.beginEdge, pixelAdjustedRect);
					AddVertex(vh, v1Inner, this._strokeColors.beginEdge, pixelAdjustedRect);
					//Common to both
					AddVertex(vh, v0Outer, this._strokeColors.beginEdge, pixelAdjustedRect);
					AddVertex(vh, v1Outer, this._strokeColors.beginEdge, pixelAdjustedRect);
					//Common
					vh.AddTriangle(firstEdgeStrokeVertexEnd, firstEdgeStrokeVertexEnd + 1, firstEdgeStrokeVertexEnd + 2);
					vh.AddTriangle(firstEdgeStrokeVertexEnd + 2, firstEdgeStrokeVertexEnd + 3, firstEdgeStrokeVertexEnd);
					//Add two vertices for the second edge.
					var secondEdgeStrokeVertexStart = vh.currentVertCount;
					var secondEdgeStrokeVertexEnd = vh.currentVertCount;
					// v2 is the outer point and v3 the inner point on the end ray; the strip is
					// built as for the begin edge, with n now the unit normal of v2−v3.
					Vector2 v2 = new Vector2(rx * Mathf.Cos(this._endAngle), ry * Mathf.Sin(this._endAngle));
					Vector2 v3 = new Vector2(radiusInner * Mathf.Cos(this._endAngle), radiusY_2 * Mathf.Sin(this._endAngle));
					//Common
					//0-1-2
					//2-3-0
					Vector2 v2Inner, v3Inner, v2Outer, v3Outer;

					// The signs differ from the begin edge. Here Inner keeps v2 and v3 and shifts
					// the other side by +n·w, while Outer keeps v3 and v2 and shifts by −n·w.
					if (this._strokeType == StrokeType.Center)
					{
						v2Inner = GetNormalOffset(v2, v3, strokeWeights.endEdge * 0.5F);
						v3Inner = GetNormalOffset(v3, v2, strokeWeights.endEdge * 0.5F, true);
						v2Outer = GetNormalOffset(v3, v2, strokeWeights.endEdge * 0.5F);
						v3Outer = GetNormalOffset(v2, v3, strokeWeights.endEdge * 0.5F, true);
					}
                    else if (this._strokeType == StrokeType.Inner)
                    {
						v2Inner = GetNormalOffset(v2, v3, strokeWeights.endEdge);
						v3Inner = GetNormalOffset(v3, v2, strokeWeights.endEdge, true);
						v2Outer = v2;
						v3Outer = v3;
					}
                    else if (this._strokeType == StrokeType.Outer)
                    {
						v2Inner = v3;
						v3Inner = v2;
						v2Outer = GetNormalOffset(v3, v2, strokeWeights.endEdge);
						v3Outer = GetNormalOffset(v2, v3, strokeWeights.endEdge, true);
					}
					else
					{
						v2Inner = GetNormalOffset(v2, v3, strokeWeights.endEdge * 0.5F);
						v3Inner = GetNormalOffset(v3, v2, strokeWeights.endEdge * 0.5F, true);
						v2Outer = GetNormalOffset(v3, v2, strokeWeights.endEdge * 0.5F);
						v3Outer = GetNormalOffset(v2, v3, strokeWeights.endEdge * 0.5F, true);
					}
					AddVertex(vh, v2Inner, this._strokeColors.endEdge, pixelAdjustedRect);
					AddVertex(vh, v3Inner, this._strokeColors.endEdge, pixelAdjustedRect);
					//Common to both
					AddVertex(vh, v2Outer, this._strokeColors.endEdge, pixelAdjustedRect);
					AddVertex(vh, v3Outer, this._strokeColors.endEdge, pixelAdjustedRect);
					//Common
					vh.AddTriangle(secondEdgeStrokeVertexEnd, secondEdgeStrokeVertexEnd + 1, secondEdgeStrokeVertexEnd + 2);
					vh.AddTriangle(secondEdgeStrokeVertexEnd + 2, secondEdgeStrokeVertexEnd + 3, secondEdgeStrokeVertexEnd);
					//Add 8 triangles to connect the edge strokes with the ellipse strokes
					//First edge: first two vertices of the inner and outer stroke loops
					int firstEdgeInnerV0 = innerStrokeVertLoopStart, firstEdgeInnerV1 = firstEdgeInnerV0 + 1;
					int firstEdgeOuterV0 = outerStrokeVertLoopStart, firstEdgeOuterV1 = firstEdgeOuterV0 + 1;
					//Second edge: last two vertices of the inner and outer stroke loops
					int secondEdgeInnerV2 = outerStrokeVertLoopStart - 1 - 1, secondEdgeInnerV3 = secondEdgeInnerV2 + 1;
					// The outer stroke's last pair sits just before the begin-edge block, hence
					// firstEdgeStrokeVertexStart minus 2; the inner stroke's last pair likewise
					// sits just before the outer block.
					int secondEdgeOuterV2 = firstEdgeStrokeVertexStart - 1 - 1, secondEdgeOuterV3 = secondEdgeOuterV2 + 1;
					int firstEdgeStrokeV0 = firstEdgeStrokeVertexStart, firstEdgeStrokeV1 = firstEdgeStrokeVertexStart + 1;
					int firstEdgeStrokeV2 = firstEdgeStrokeVertexStart + 2, firstEdgeStrokeV3 = firstEdgeStrokeVertexStart + 3;
					int secondEdgeStrokeV0 = secondEdgeStrokeVertexStart, secondEdgeStrokeV1 = secondEdgeStrokeVertexStart + 1;
					int secondEdgeStrokeV2 = secondEdgeStrokeVertexStart + 2, secondEdgeStrokeV3 = secondEdgeStrokeVertexStart + 3;
					// Each pair of triangles fills the gap between one curve strip's end and a
					// corner of an edge rectangle: two per curve per edge, eight in all.
					vh.AddTriangle(firstEdgeInnerV0, firstEdgeStrokeV0, firstEdgeInnerV1);
					vh.AddTriangle(firstEdgeInnerV1, firstEdgeInnerV0, firstEdgeStrokeV3);

					vh.AddTriangle(firstEdgeOuterV0, firstEdgeStrokeV1, firstEdgeOuterV1);
					vh.AddTriangle(firstEdgeOuterV1, firstEdgeOuterV0, firstEdgeStrokeV2);

					vh.AddTriangle(secondEdgeInnerV2, secondEdgeStrokeV0, secondEdgeInnerV3);
					vh.AddTriangle(secondEdgeInnerV3, secondEdgeInnerV2, secondEdgeStrokeV3);

					vh.AddTriangle(secondEdgeOuterV2, secondEdgeStrokeV1, secondEdgeOuterV3);
					vh.AddTriangle(secondEdgeOuterV3, secondEdgeOuterV2, secondEdgeStrokeV2);
				}
			}
		}

		/// <summary>
		/// Returns v1 moved by distance along the unit perpendicular of v0−v1, turned a quarter
		/// turn anticlockwise by default or clockwise when left is true. For v0 (100,0), v1 (50,0)
		/// and distance 2 it returns (50,2), or (50,-2) with left. The two points must differ,
		/// because equal points give a zero magnitude and the division produces non-finite
		/// components.
		/// </summary>
		private Vector2 GetNormalOffset(Vector2 v0, Vector2 v1, float distance, bool left = false)
		{
			Vector2 normal;
			if (left)
			{
				normal = new Vector2(v0.y - v1.y, -(v0.x - v1.x));
			}
			else
			{
				normal = new Vector2(-(v0.y - v1.y), v0.x - v1.x);
			}

			var magnitude = Mathf.Sqrt(normal.x * normal.x + normal.y * normal.y);
			normal.x /= magnitude;
			normal.y /= magnitude;
			normal.x *= distance;
			normal.y *= distance;
			normal.x += v1.x;
			normal.y += v1.y;

			return normal;
		}

		/// <summary>
		/// Is the screen point inside the drawn part of the donut.
		/// </summary>
		public bool IsRaycastLocationValid(RectTransform rectTransform, UnityEngine.Vector2 sp, Camera eventCamera)
		{
			// The rectTransform argument is replaced by this object's own transform, so the value
			// the caller passes is not used.
			rectTransform = this.transform as RectTransform;
			Vector2 localPoint;
			RectTransformUtility.ScreenPointToLocalPointInRectangle((RectTransform)rectTransform, sp, eventCamera, out localPoint);
			
			// Atan2 measures the angle of the pivot-relative local point from local +x, in the
			// range −π to π.
			float angle = Mathf.Atan2(localPoint.y, localPoint.x);

			//normalize radians
			Zalnonex.Platform.Extensions.FloatExtensions.NormalizeRadians(angle);
            
			float start, end;
			// Swapping ensures start ≤ end, so a negative sweep is tested over the same range as
			// the matching positive one.
			if(this._endAngle < this._beginAngle)
            {
				start = this._endAngle;
				end = this._beginAngle;
            }
			else
            {
				start = this._beginAngle;
				end = this._endAngle;
            }
			//normalize radians
			angle = start + Zalnonex.Platform.Extensions.FloatExtensions.NormalizeRadians(angle - start);
			Zalnonex.Platform.Extensions.FloatExtensions.NormalizeRadians(end);

			// The angle test includes both ends of the range.
			if (angle >= start && angle <= end)
            {
				var hitRect = ((RectTransform)rectTransform).rect;
				// Dividing by the rect's half-width and half-height maps the ellipse onto the unit
				// circle. On a 200 by 100 rect, the point (50,0) gives 0.5, which a holePercent of
				// 0.6 rejects as inside the hole.
				var nx = localPoint.x / (hitRect.width * 0.5f);
				var ny = localPoint.y / (hitRect.height * 0.5f);
				var distanceFromCenter = Mathf.Sqrt(nx * nx + ny * ny);
				if(distanceFromCenter > 1f)
                {
					return false;
                }
				// Points exactly on the hole boundary or on the outer edge count as hits; stroke
				// extents beyond these bounds do not.
				if(distanceFromCenter < this._holePercent)
                {
					return false;
                }

				return true;
			}

			return false;
		}
	}
}
