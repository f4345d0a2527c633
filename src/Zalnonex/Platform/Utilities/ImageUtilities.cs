/*
 * Builds LineWorks point lists for arcs, flow arrows, tags and comic bubbles, offers helpers to
 * turn or shift such lists, and rasterises polygons, ellipses and rectangles into point-filtered
 * RGBA32 mask textures. Every shape point is a PointType.Corner; the thought bubble is the one
 * shape whose perimeter points carry non-zero handle vectors. The pow, speech and thought builders
 * all go through DrawComicBubble, which takes its padding from GetPadding and its vertex count
 * from GetNumberOfSides and NumberOfSegmentsForSmoothEllipse. Tag and bubble builders negate the
 * arrow tip's y before using it. Each mask builder calls MakeMaskTexture, fills a Color array with
 * one of the Fill helpers, then calls SetPixels and Apply.
 */
using LineWorks;
using UnityEngine;
using System.Collections.Generic;
using System;
using System.Linq;
using Zalnonex.Platform.Extensions;

namespace Zalnonex.Platform.Utilities
{
	/// <summary>
	/// Holds no fields. Rotate, Translate, MakePolygonMask and InvertMask change the list or array
	/// passed in, and the thought bubble reseeds UnityEngine.Random, so callers that reuse those
	/// inputs or that generator see the effects.
	/// </summary>
	public static class ImageUtilities
	{
		/// <summary>
		/// Angles are in degrees and the arc always runs with increasing angle from the wrapped
		/// start to the wrapped end. For example, start -90 and end 90 wrap to 270 and 90, and the
		/// end is lifted to 450, giving the right half of the circle. Start 90 and end 0 gives 90
		/// to 360, which is a 270 degree arc and not a quarter turn.
		/// </summary>
		public static List<LW_Point2D> DrawArc (float size, float startAngle, float endAngle, bool skipMoveTo = false, Vector2 center = default(Vector2))
		{		
			var outputList = new List<LW_Point2D> ();

			// Both an infinite radius and a zero or negative radius return an empty list, so
			// callers get no move-to point either.
			if (Single.IsInfinity (size)) {
				return outputList;
			}
			if (size <= 0) {
				return outputList;
			}
			// The sweep is measured before wrapping so that equal wrapped angles can still tell a
			// full turn from nothing. With start 0 and end 360 the sweep is 360 and the end
			// becomes 360, giving a full circle. With start and end both 0 only the move-to point
			// is produced.
			float sweep = endAngle - startAngle;
			// In C#, % keeps the sign of the dividend, so -90 % 360 is -90. The two checks below
			// add 360 to bring both angles into 0 to 360.
			startAngle %= 360;
			endAngle %= 360;
			if (startAngle < 0) {
				startAngle = 360 + startAngle;
			}
			if (endAngle < 0) {
				endAngle = 360 + endAngle;
			}

			// Raising the end by a full turn keeps it at least equal to the start. This way the
			// ascending loop below covers every case that has a positive span.
			if (endAngle < startAngle || (endAngle == startAngle && sweep > 0)) {
				endAngle = startAngle + 360 - (startAngle - endAngle);
			}
			startAngle *= Mathf.Deg2Rad;
			endAngle *= Mathf.Deg2Rad;

			// The step shrinks as the radius grows but is never below 5 degrees. At radius 10, PI
			// / 20 is 9 degrees and is kept. At radius 100, the 0.9 degree result is raised to 5
			// degrees.
			float angleIncrement = Mathf.PI / (size * 2);
			angleIncrement = Mathf.Max (angleIncrement, 5 * Mathf.Deg2Rad);

			// With skipMoveTo set, the list starts one step past the start angle. That lets the
			// arc be appended to a path that already ends at the start point.
			if (!skipMoveTo) {
			    outputList.Add(new LW_Point2D(new Vector2(center.x + size * (Mathf.Cos(startAngle)), center.y + size * Mathf.Sin(startAngle)), new Vector2(), new Vector2(), PointType.Corner));
			}
			if (startAngle > endAngle) {
				while (startAngle > endAngle) {
					startAngle -= angleIncrement;
					if (startAngle < endAngle) {
						startAngle = endAngle;
					}
					outputList.Add(new LW_Point2D(new Vector2(center.x + size * (Mathf.Cos(startAngle)), center.y + size * Mathf.Sin(startAngle)), new Vector2(), new Vector2(), PointType.Corner));
				}
			} else if (startAngle < endAngle) {
				// The last step is clamped so the final point lands exactly on endAngle. For
				// radius 10 from 270 to 450 degrees, the 9 degree step gives roughly 20 points
				// after the start point.
				while (startAngle < endAngle) {
					startAngle += angleIncrement;
					if (startAngle > endAngle) {
						startAngle = endAngle;
					}
					outputList.Add(new LW_Point2D(new Vector2(center.x + size * (Mathf.Cos(startAngle)), center.y + size * Mathf.Sin(startAngle)), new Vector2(), new Vector2(), PointType.Corner));
				}
			}

			return outputList;
		}

		/// <summary>
		/// Returns an open outline, since the last point does not repeat the first. The outline is
		/// a width by height bar with arrowheads on the side or sides chosen by type.
		/// FlowArrow.Right and FlowArrow.Left give 7 points, FlowArrow.Both gives 10, and any other
		/// value gives an empty list.
		/// </summary>
		public static List<LW_Point2D> DrawFlow (float centerX, float centerY, float widthToUse, float heightToUse, FlowArrow type)
		{
			var outputList = new List<LW_Point2D> ();
			float width = widthToUse + 0;
			float height = heightToUse + 0;

			// edgeOffset widens the bar by 2 above, below and at its flat end. edgeHeight is how
			// far the tip sticks out past the bar, and arrowOffset is how far each barb reaches
			// beyond the widened bar's edge.
			float edgeOffset = 2;
			float edgeHeight = height * 0.5f;
			float arrowOffset = height * 0.25f; 
			// Example at centre (0,0) with width 100 and height 20: (-52,-12), (50,-12), (50,-17),
			// (60,0), (50,17), (50,12), (-52,12). The tip is at x 50 + 10, and each barb is 12 + 5
			// from the centre line.
			if (type == FlowArrow.Right) {
				outputList.Add(new LW_Point2D(new Vector2(centerX - width * 0.5f - edgeOffset, centerY - height * 0.5f - edgeOffset), new Vector2(), new Vector2(), PointType.Corner));
				outputList.Add(new LW_Point2D(new Vector2(centerX + width * 0.5f, centerY - height * 0.5f - edgeOffset), new Vector2(), new Vector2(), PointType.Corner));
				outputList.Add(new LW_Point2D(new Vector2(centerX + width * 0.5f, centerY - height * 0.5f - edgeOffset - arrowOffset), new Vector2(), new Vector2(), PointType.Corner));
				outputList.Add(new LW_Point2D(new Vector2(centerX + width * 0.5f + edgeHeight, centerY), new Vector2(), new Vector2(), PointType.Corner));
				outputList.Add(new LW_Point2D(new Vector2(centerX + width * 0.5f, centerY + height * 0.5f + edgeOffset + arrowOffset), new Vector2(), new Vector2(), PointType.Corner));
				outputList.Add(new LW_Point2D(new Vector2(centerX + width * 0.5f, centerY + height * 0.5f + edgeOffset), new Vector2(), new Vector2(), PointType.Corner));
				outputList.Add(new LW_Point2D(new Vector2(centerX - width * 0.5f - edgeOffset, centerY + height * 0.5f + edgeOffset), new Vector2(), new Vector2(), PointType.Corner));
			} else if (type == FlowArrow.Left) {
				outputList.Add(new LW_Point2D(new Vector2(centerX + width * 0.5f + edgeOffset, centerY - height * 0.5f - edgeOffset), new Vector2(), new Vector2(), PointType.Corner));
				outputList.Add(new LW_Point2D(new Vector2(centerX - width * 0.5f, centerY - height * 0.5f - edgeOffset), new Vector2(), new Vector2(), PointType.Corner));
				outputList.Add(new LW_Point2D(new Vector2(centerX - width * 0.5f, centerY - height * 0.5f - edgeOffset - arrowOffset), new Vector2(), new Vector2(), PointType.Corner));
				outputList.Add(new LW_Point2D(new Vector2(centerX - width * 0.5f - edgeHeight, centerY), new Vector2(), new Vector2(), PointType.Corner));
				outputList.Add(new LW_Point2D(new Vector2(centerX - width * 0.5f, centerY + height * 0.5f + edgeOffset + arrowOffset), new Vector2(), new Vector2(), PointType.Corner));
				outputList.Add(new LW_Point2D(new Vector2(centerX - width * 0.5f, centerY + height * 0.5f + edgeOffset), new Vector2(), new Vector2(), PointType.Corner));
				outputList.Add(new LW_Point2D(new Vector2(centerX + width * 0.5f + edgeOffset, centerY + height * 0.5f + edgeOffset), new Vector2(), new Vector2(), PointType.Corner));
			} else if (type == FlowArrow.Both) {
				outputList.Add(new LW_Point2D(new Vector2(centerX - width * 0.5f, centerY - height * 0.5f - edgeOffset), new Vector2(), new Vector2(), PointType.Corner));
				outputList.Add(new LW_Point2D(new Vector2(centerX + width * 0.5f, centerY - height * 0.5f - edgeOffset), new Vector2(), new Vector2(), PointType.Corner));
				outputList.Add(new LW_Point2D(new Vector2(centerX + width * 0.5f, centerY - height * 0.5f - edgeOffset - arrowOffset), new Vector2(), new Vector2(), PointType.Corner));
				outputList.Add(new LW_Point2D(new Vector2(centerX + width * 0.5f + edgeHeight, centerY), new Vector2(), new Vector2(), PointType.Corner));
				outputList.Add(new LW_Point2D(new Vector2(centerX + width * 0.5f, centerY + height * 0.5f + edgeOffset + arrowOffset), new Vector2(), new Vector2(), PointType.Corner));
				outputList.Add(new LW_Point2D(new Vector2(centerX + width * 0.5f, centerY + height * 0.5f + edgeOffset), new Vector2(), new Vector2(), PointType.Corner));
				outputList.Add(new LW_Point2D(new Vector2(centerX - width * 0.5f, centerY + height * 0.5f + edgeOffset), new Vector2(), new Vector2(), PointType.Corner));
				outputList.Add(new LW_Point2D(new Vector2(centerX - width * 0.5f, centerY + height * 0.5f + edgeOffset + arrowOffset), new Vector2(), new Vector2(), PointType.Corner));
				outputList.Add(new LW_Point2D(new Vector2(centerX - width * 0.5f - edgeHeight, centerY), new Vector2(), new Vector2(), PointType.Corner));
				outputList.Add(new LW_Point2D(new Vector2(centerX - width * 0.5f, centerY - height * 0.5f - edgeOffset - arrowOffset), new Vector2(), new Vector2(), PointType.Corner));
			}

			return outputList;
		}

		/// <summary>
		/// Spiky bubble around a width by height box. DrawComicBubble uses 4 units of padding per
		/// side and a quarter of the speech vertex count here.
		/// </summary>
		public static List<LW_Point2D> DrawPow (float arrowX, float arrowY, float centerX, float centerY, float widthToUse, float heightToUse)
		{
		    return DrawComicBubble(arrowX, arrowY, centerX, centerY, widthToUse, heightToUse, Bubble.Pow);
		}

		/// <summary>
		/// Smooth elliptical bubble with a pointed tail. This shape gets the densest vertex count
		/// of the three bubble kinds.
		/// </summary>
		public static List<LW_Point2D> DrawSpeech(float arrowX, float arrowY, float centerX, float centerY, float widthToUse, float heightToUse)
		{
		    return DrawComicBubble(arrowX, arrowY, centerX, centerY, widthToUse, heightToUse, Bubble.Speech);
		}

		/// <summary>
		/// Returns a closed rectangle outline, with the first point repeated at the end. When the
		/// line from the centre to the arrow tip leaves the box, a notch on the crossed edge runs
		/// out to the tip.
		/// </summary>
		public static List<LW_Point2D> DrawTag (float arrowX, float arrowY, float centerX, float centerY, float widthToUse, float heightToUse)
		{
			var outputList = new List<LW_Point2D> ();

			// Adds 4 units of padding on every side.
			var width = widthToUse + 8;
			var height = heightToUse + 8;

			float arrowXToUse = arrowX;
			// The tip's y is negated here, so the edge tests below compare against -arrowY. The
			// two angle terms just below use arrowY as given.
			float arrowYToUse = -arrowY;

			float tagArrowNotchWidth = 10;
			bool angRegardPath = true;
			bool arrowAsCornerNode = true;
            
			// Both angles come from the centre-to-tip direction. Dividing the 10-unit notch width
			// by their cosines gives how long the notch becomes when cut at that slant.
			float firstAngleToRegard = -(Mathf.Atan2((-arrowYToUse - centerY),(arrowXToUse - centerX)) + Mathf.PI / 2.0f);
			float firstAngleDis = tagArrowNotchWidth / Mathf.Cos(firstAngleToRegard);
			float secondAngleToRegard = -(Mathf.Atan2((arrowXToUse - centerX),(-arrowYToUse - centerY)) + Mathf.PI / 2.0f);
			float secondAngleDis = tagArrowNotchWidth / Mathf.Cos(secondAngleToRegard);
			// This keeps only the signed excess over the plain notch width. A cosine of 1 gives
			// 10, so the result is 0. A cosine of 0.5 gives 20, so the result is 10. A cosine of
			// -0.5 gives -20, so the result is -10.
			float widthBotDis = firstAngleDis;
			if(firstAngleDis > 0)
			{
				widthBotDis -= tagArrowNotchWidth;
			}else{
				widthBotDis += tagArrowNotchWidth;
			}

			float heigRigDis = secondAngleDis;
			if(secondAngleDis > 0)
			{
				heigRigDis -= tagArrowNotchWidth;
			}else{
				heigRigDis += tagArrowNotchWidth;
			}


			float notchBefrWid = tagArrowNotchWidth;
			bool angRegTem = angRegardPath;
			bool angArrowAsNode = arrowAsCornerNode;

			// A tip of (-1,-1) after the y flip, that is arrowX -1 and arrowY 1, skips the notch
			// and gives a plain five-point rectangle.
			if(arrowXToUse == -1 && arrowYToUse == -1)
			{
				outputList.Add(new LW_Point2D(new Vector2(centerX - width * 0.5f, centerY + height * 0.5f), new Vector2(), new Vector2(), PointType.Corner));
				outputList.Add(new LW_Point2D(new Vector2(centerX + width * 0.5f, centerY + height * 0.5f), new Vector2(), new Vector2(), PointType.Corner));
				outputList.Add(new LW_Point2D(new Vector2(centerX + width * 0.5f, centerY - height * 0.5f), new Vector2(), new Vector2(), PointType.Corner));
				outputList.Add(new LW_Point2D(new Vector2(centerX - width * 0.5f, centerY - height * 0.5f), new Vector2(), new Vector2(), PointType.Corner));
				outputList.Add(new LW_Point2D(new Vector2(centerX - width * 0.5f, centerY + height * 0.5f), new Vector2(), new Vector2(), PointType.Corner));
			}else{
				Vector2 angleArrowPos;
				// Edges are tested in a fixed order: y = centerY + height/2, then the right side,
				// then y = centerY - height/2, then the left side. The first edge crossed wins, so
				// a line through a corner takes the earlier edge.
				if (MathUtilities.LineSegmentsIntersect (centerX, centerY, arrowXToUse, arrowYToUse, centerX - width * 0.5f, centerY + height * 0.5f, centerX + width * 0.5f,
					centerY + height * 0.5f)) {

					if (angRegTem) {
						// The notch on this edge widens by the slant excess, so a steep tip gets a
						// wider base. The base is then placed around the point where the
						// centre-to-tip segment crosses the edge.
						notchBefrWid += widthBotDis;
						angleArrowPos = MathUtilities.LineSegmentIntersection (centerX, centerY, arrowXToUse, arrowYToUse, centerX - width * 0.5f, centerY + height * 0.5f, centerX + width * 0.5f,
							centerY + height * 0.5f);
					}else{
						angleArrowPos = new Vector2(arrowXToUse,arrowYToUse);
					}
					// The base is centred on the crossing and then kept inside the edge. For
					// example, with a padded width of 108 around x 0, a crossing at 52 shifts to
					// 47 and is clamped to 44, so the notch spans 44 to 54.
					angleArrowPos.x -= notchBefrWid * 0.5f;
					if(angleArrowPos.x > centerX + width * 0.5f - notchBefrWid)
					{
						angleArrowPos.x = centerX + width * 0.5f - notchBefrWid;
					}else if(angleArrowPos.x < centerX - width * 0.5f)
					{
						angleArrowPos.x = centerX - width * 0.5f;
					}
					// The outline runs from this corner along the notched edge: notch start, tip,
					// notch end, then the other three corners, and back to the start.
					outputList.Add(new LW_Point2D(new Vector2(centerX - width * 0.5f, centerY + height * 0.5f), new Vector2(), new Vector2(), PointType.Corner));
					outputList.Add(new LW_Point2D(new Vector2(angleArrowPos.x, centerY + height * 0.5f), new Vector2(), new Vector2(), PointType.Corner));
					if (angArrowAsNode) {
						outputList.Add (new LW_Point2D (new Vector2 (arrowXToUse, arrowYToUse), new Vector2(), new Vector2(), PointType.Corner));
					} else {
						outputList.Add (new LW_Point2D (new Vector2 (angleArrowPos.x + notchBefrWid * 0.5f, angleArrowPos.y), new Vector2(), new Vector2(), PointType.Corner));
					}
					outputList.Add(new LW_Point2D(new Vector2(angleArrowPos.x + notchBefrWid, centerY + height * 0.5f), new Vector2(), new Vector2(), PointType.Corner));
					outputList.Add(new LW_Point2D(new Vector2(centerX + width * 0.5f, centerY + height * 0.5f), new Vector2(), new Vector2(), PointType.Corner));
					outputList.Add(new LW_Point2D(new Vector2(centerX + width * 0.5f, centerY - height * 0.5f), new Vector2(), new Vector2(), PointType.Corner));
					outputList.Add(new LW_Point2D(new Vector2(centerX - width * 0.5f, centerY - height * 0.5f), new Vector2(), new Vector2(), PointType.Corner));
					outputList.Add(new LW_Point2D(new Vector2(centerX - width * 0.5f, centerY + height * 0.5f), new Vector2(), new Vector2(), PointType.Corner));

				} else if (MathUtilities.LineSegmentsIntersect (centerX, centerY, arrowXToUse, arrowYToUse, centerX + width * 0.5f, centerY - height * 0.5f, centerX + width * 0.5f,
					centerY + height * 0.5f)) {

					// Right-side notch. Here the slant excess is subtracted, and the base is
					// centred on the crossing in y.
					if(angRegTem)
					{
						notchBefrWid -= heigRigDis;
						angleArrowPos = MathUtilities.LineSegmentIntersection (centerX, centerY, arrowXToUse, arrowYToUse, centerX + width * 0.5f, centerY - height * 0.5f, centerX + width * 0.5f,
							centerY + height * 0.5f);
					}else{
						angleArrowPos = new Vector2(arrowXToUse,arrowYToUse);
					}
					// The notch's upper end is kept at or below the top corner, and its lower end
					// at or above the bottom corner. The vertex sequence walks down the right side
					// from angleArrowPos.y through the tip to angleArrowPos.y - notchBefrWid.
					angleArrowPos.y += notchBefrWid * 0.5f;
					if(angleArrowPos.y > centerY + height * 0.5f - (0))
					{
						angleArrowPos.y = centerY + height * 0.5f - (0);
					}else if(angleArrowPos.y < centerY - height * 0.5f + notchBefrWid)
					{
						angleArrowPos.y = centerY - height * 0.5f + notchBefrWid;
					}
					outputList.Add(new LW_Point2D(new Vector2(centerX - width * 0.5f, centerY + height * 0.5f), new Vector2(), new Vector2(), PointType.Corner));
					outputList.Add(new LW_Point2D(new Vector2(centerX + width * 0.5f, centerY + height * 0.5f), new Vector2(), new Vector2(), PointType.Corner));
					outputList.Add(new LW_Point2D(new Vector2(centerX + width * 0.5f, angleArrowPos.y), new Vector2(), new Vector2(), PointType.Corner));
					if(angArrowAsNode)
					{
						outputList.Add(new LW_Point2D(new Vector2(arrowXToUse, arrowYToUse), new Vector2(), new Vector2(), PointType.Corner));
					}else{
						outputList.Add(new LW_Point2D(new Vector2(angleArrowPos.x, angleArrowPos.y - notchBefrWid * 0.5f), new Vector2(), new Vector2(), PointType.Corner));
					}
					outputList.Add(new LW_Point2D(new Vector2(centerX + width * 0.5f, angleArrowPos.y - notchBefrWid), new Vector2(), new Vector2(), PointType.Corner));
					outputList.Add(new LW_Point2D(new Vector2(centerX + width * 0.5f, centerY - height * 0.5f), new Vector2(), new Vector2(), PointType.Corner));
					outputList.Add(new LW_Point2D(new Vector2(centerX - width * 0.5f, centerY - height * 0.5f), new Vector2(), new Vector2(), PointType.Corner));
					outputList.Add(new LW_Point2D(new Vector2(centerX - width * 0.5f, centerY + height * 0.5f), new Vector2(), new Vector2(), PointType.Corner));

				} else if (MathUtilities.LineSegmentsIntersect (centerX, centerY, arrowXToUse, arrowYToUse, centerX - width * 0.5f, centerY - height * 0.5f, centerX + width * 0.5f,
					centerY - height * 0.5f)) {

					// Notch on the y = centerY - height/2 edge. The outline reaches this edge
					// after the right side, so the notch is walked from its right end, through the
					// tip, to its left end.
					if(angRegTem)
					{
						notchBefrWid -= widthBotDis;
						angleArrowPos = MathUtilities.LineSegmentIntersection (centerX, centerY, arrowXToUse, arrowYToUse, centerX - width * 0.5f, centerY - height * 0.5f, centerX + width * 0.5f,
							centerY - height * 0.5f);
					}else{
						angleArrowPos = new Vector2(arrowXToUse,arrowYToUse);
					}
					angleArrowPos.x -= notchBefrWid * 0.5f;
					if(angleArrowPos.x > centerX + width * 0.5f - notchBefrWid)
					{
						angleArrowPos.x = centerX + width * 0.5f - notchBefrWid;
					}else if(angleArrowPos.x < centerX - width * 0.5f)
					{
						angleArrowPos.x = centerX - width * 0.5f;
					}
					outputList.Add(new LW_Point2D(new Vector2(centerX - width * 0.5f, centerY + height * 0.5f), new Vector2(), new Vector2(), PointType.Corner));
					outputList.Add(new LW_Point2D(new Vector2(centerX + width * 0.5f, centerY + height * 0.5f), new Vector2(), new Vector2(), PointType.Corner));
					outputList.Add(new LW_Point2D(new Vector2(centerX + width * 0.5f, centerY - height * 0.5f), new Vector2(), new Vector2(), PointType.Corner));
					outputList.Add(new LW_Point2D(new Vector2(angleArrowPos.x + notchBefrWid, centerY - height * 0.5f), new Vector2(), new Vector2(), PointType.Corner));
					if(angArrowAsNode)
					{
						outputList.Add(new LW_Point2D(new Vector2(arrowXToUse, arrowYToUse), new Vector2(), new Vector2(), PointType.Corner));
					}else{
						outputList.Add(new LW_Point2D(new Vector2(angleArrowPos.x + notchBefrWid * 0.5f, angleArrowPos.y), new Vector2(), new Vector2(), PointType.Corner));
					}
					outputList.Add(new LW_Point2D(new Vector2(angleArrowPos.x, centerY - height * 0.5f), new Vector2(), new Vector2(), PointType.Corner));
					outputList.Add(new LW_Point2D(new Vector2(centerX - width * 0.5f, centerY - height * 0.5f), new Vector2(), new Vector2(), PointType.Corner));
					outputList.Add(new LW_Point2D(new Vector2(centerX - width * 0.5f, centerY + height * 0.5f), new Vector2(), new Vector2(), PointType.Corner));

				}
				else if (MathUtilities.LineSegmentsIntersect (centerX, centerY, arrowXToUse, arrowYToUse, centerX - width * 0.5f, centerY - height * 0.5f, centerX - width * 0.5f,
					centerY + height * 0.5f)) {

					// Left-side notch. The outline reaches this side last, so the notch is walked
					// upward from its lower end, through the tip, to its upper end, before closing
					// at the first corner.
					if(angRegTem)
					{
						notchBefrWid += heigRigDis;
						angleArrowPos = MathUtilities.LineSegmentIntersection (centerX, centerY, arrowXToUse, arrowYToUse, centerX - width * 0.5f, centerY - height * 0.5f, centerX - width * 0.5f,
							centerY + height * 0.5f);
					}else{
						angleArrowPos = new Vector2(arrowXToUse,arrowYToUse);
					}
					angleArrowPos.y += notchBefrWid * 0.5f;
					if(angleArrowPos.y > centerY + height * 0.5f - (notchBefrWid))
					{
						angleArrowPos.y = centerY + height * 0.5f - (notchBefrWid);
					}else if(angleArrowPos.y < centerY - height * 0.5f)
					{
						angleArrowPos.y = centerY - height * 0.5f;
					}
					outputList.Add(new LW_Point2D(new Vector2(centerX - width * 0.5f, centerY + height * 0.5f), new Vector2(), new Vector2(), PointType.Corner));
					outputList.Add(new LW_Point2D(new Vector2(centerX + width * 0.5f, centerY + height * 0.5f), new Vector2(), new Vector2(), PointType.Corner));
					outputList.Add(new LW_Point2D(new Vector2(centerX + width * 0.5f, centerY - height * 0.5f), new Vector2(), new Vector2(), PointType.Corner));
					outputList.Add(new LW_Point2D(new Vector2(centerX - width * 0.5f, centerY - height * 0.5f), new Vector2(), new Vector2(), PointType.Corner));
					outputList.Add(new LW_Point2D(new Vector2(centerX - width * 0.5f, angleArrowPos.y - (notchBefrWid)), new Vector2(), new Vector2(), PointType.Corner));
					if(angArrowAsNode)
					{
						outputList.Add(new LW_Point2D(new Vector2(arrowXToUse, arrowYToUse), new Vector2(), new Vector2(), PointType.Corner));
					}else{
						outputList.Add(new LW_Point2D(new Vector2(angleArrowPos.x, angleArrowPos.y - notchBefrWid * 0.5f), new Vector2(), new Vector2(), PointType.Corner));
					}
					outputList.Add(new LW_Point2D(new Vector2(centerX - width * 0.5f, angleArrowPos.y), new Vector2(), new Vector2(), PointType.Corner));
					outputList.Add(new LW_Point2D(new Vector2(centerX - width * 0.5f, centerY + height * 0.5f), new Vector2(), new Vector2(), PointType.Corner));

				}else{
					// When the segment crosses no edge, as when the tip lies inside the box, the
					// outline is a plain rectangle.
					outputList.Add(new LW_Point2D(new Vector2(centerX - width * 0.5f, centerY + height * 0.5f), new Vector2(), new Vector2(), PointType.Corner));
					outputList.Add(new LW_Point2D(new Vector2(centerX + width * 0.5f, centerY + height * 0.5f), new Vector2(), new Vector2(), PointType.Corner));
					outputList.Add(new LW_Point2D(new Vector2(centerX + width * 0.5f, centerY - height * 0.5f), new Vector2(), new Vector2(), PointType.Corner));
					outputList.Add(new LW_Point2D(new Vector2(centerX - width * 0.5f, centerY - height * 0.5f), new Vector2(), new Vector2(), PointType.Corner));
					outputList.Add(new LW_Point2D(new Vector2(centerX - width * 0.5f, centerY + height * 0.5f), new Vector2(), new Vector2(), PointType.Corner));
				}
			}

			return outputList;
		}

		public static List<LW_Point2D> DrawThought(float arrowX, float arrowY, float centerX, float centerY, float widthToUse, float heightToUse)
		{
		    return DrawComicBubble(arrowX, arrowY, centerX, centerY, widthToUse, heightToUse, Bubble.Thought);
		}
       

		/// <summary>
		/// The ellipse has semi-axes width/√2 and height/√2 around the centre. A tail of
		/// sidesForArrow segments is centred on the eccentric angle of the point that
		/// SegmentEllipseIntersection returns for the tip.
		/// </summary>
		private static List<LW_Point2D> DrawComicBubble(float arrowX, float arrowY, float centerX, float centerY, float widthToUse, float heightToUse, Bubble bubbleType)
		{
		    bool isPow = (bubbleType == Bubble.Pow);
		    bool isSpeech = (bubbleType == Bubble.Speech);
		    bool isThought = (bubbleType == Bubble.Thought);
		    
		    var outputList = new List<LW_Point2D>();
		    
		    // Pow and speech add 4 units per side. Thought adds none.
		    float padding = GetPadding(bubbleType);
		    float width = widthToUse + padding * 2;
		    float height = heightToUse + padding * 2;
		    float arrowXToUse = arrowX;
		    float arrowYToUse = -arrowY;

		    // Dividing by √2 makes the ellipse pass through the padded box's corners. At (width/2,
		    // height/2), each term of the ellipse equation is 1/2, and they sum to 1.
		    float a = width / Mathf.Sqrt(2);
		    float b = height / Mathf.Sqrt(2);
		    var numberOfSides = GetNumberOfSides(bubbleType, a, b);
		    // One segment spans this many radians of eccentric angle. The perimeter loops below
		    // advance march by exactly this amount.
		    var angleIncrement = (Mathf.PI * 2) / numberOfSides;
		    var arrowEdgeClosestToBubble =
		        MathUtilities.SegmentEllipseIntersection(centerX, centerY, a, b, arrowXToUse, arrowYToUse);

		    var eccentricAngle = MathUtilities.EccentricAngleOfPointOnEllipse(centerX, centerY, a, b,
		        arrowEdgeClosestToBubble.x, arrowEdgeClosestToBubble.y);

		    // By default, the tail takes as many segments as needed to cover at least 10 degrees.
		    // With 72 sides (5 degrees each) that is 2. Pow fixes it at 2 and thought fixes it at
		    // 1.
		    int sidesForArrow = Mathf.CeilToInt(10 * Mathf.Deg2Rad / angleIncrement);
		    if (isPow)
		    {
		        sidesForArrow = 2;
		    }
		    else if (isSpeech)
		    {
		        
		    }
		    else if (isThought)
		    {
		        sidesForArrow = 1;
		    }
		    var arrowAngleDelta = angleIncrement * sidesForArrow;
		    // march starts half a tail-width past the tail centre. A walk that covers the full
		    // turn minus the tail therefore stops half a tail-width before the centre, which
		    // leaves the tail's base as the gap.
		    var startArrowEccentricAngle = eccentricAngle + arrowAngleDelta*0.5f;
		    float march = startArrowEccentricAngle;
		    // When the tip's distance from the centre is below what RadiusOfEllipseAtAngle returns
		    // for the starting angle, each bubble kind is drawn without a tail.
		    float arrowRadius = Mathf.Sqrt(Mathf.Pow(arrowXToUse - centerX, 2) + Mathf.Pow(arrowYToUse - centerY, 2));
		    float radiusAtAngle = MathUtilities.RadiusOfEllipseAtAngle(march, a, b);

			if (isPow) {
			    // Spikes reach this far past the ellipse: at most 20 units, and a quarter of the
			    // shorter semi-axis. With a = b = 40, that is 10, so spikes sit at radius 50.
			    float maxRadiusForTIP = Mathf.Min(20, Mathf.Min(a, b) / 4f);


			    // Without a tail, the first point is an outer spike at the start angle. With a
			    // tail, the tip takes that spike's place.
			    if (arrowRadius < radiusAtAngle) {
			        outputList.Add(
			            new LW_Point2D(
			                new Vector2(
			                    centerX + (a + maxRadiusForTIP) * (Mathf.Cos(march)),
			                    centerY + (b + maxRadiusForTIP) * Mathf.Sin(march)),
			                new Vector2(), new Vector2(), PointType.Corner));
			    } else {
			        outputList.Add(
			            new LW_Point2D(
			                new Vector2(
			                    arrowXToUse,
			                    arrowYToUse),
			                new Vector2(), new Vector2(), PointType.Corner));	
			    }

			    // Each pass adds an inner point half a step on and an outer spike a full step on,
			    // so spikes and valleys alternate.
			    for (int i = 0; i < numberOfSides -1; i++) {
			        outputList.Add (
			            new LW_Point2D (
			                new Vector2 (
			                    centerX + (a) * (Mathf.Cos (march + angleIncrement * 0.5f)),
					            centerY + (b) * Mathf.Sin (march + angleIncrement * 0.5f)),
			                new Vector2(), new Vector2(), PointType.Corner));

			        outputList.Add (
			            new LW_Point2D (
			                new Vector2 (
			                    centerX + (a + maxRadiusForTIP) * (Mathf.Cos(march + angleIncrement)),
				                centerY + (b + maxRadiusForTIP) * Mathf.Sin(march + angleIncrement)),
			                new Vector2(), new Vector2(), PointType.Corner));
			        march += angleIncrement;
			    }

			    // After n-1 passes march is start + (n-1) steps, so this last valley and the spike
			    // after it close the star. That final spike lands a full turn after the first
			    // point, or is again the tip.
			    outputList.Add(
			        new LW_Point2D(
			            new Vector2(
			                centerX + (a) * (Mathf.Cos(march + angleIncrement*0.5f)),
			                centerY + (b) * Mathf.Sin(march + angleIncrement*0.5f)),
			            new Vector2(), new Vector2(),
			            PointType.Corner));

			    if (arrowRadius < radiusAtAngle) {
			        outputList.Add(
			            new LW_Point2D(
			                new Vector2(
			                    centerX + (a + maxRadiusForTIP) * (Mathf.Cos(march + angleIncrement)),
			                    centerY + (b + maxRadiusForTIP) * Mathf.Sin(march + angleIncrement)),
			                new Vector2(), new Vector2(), PointType.Corner));
			    } else {
			        outputList.Add(
			            new LW_Point2D(
			                new Vector2(
			                    arrowXToUse,
			                    arrowYToUse),
			                new Vector2(), new Vector2(), PointType.Corner));
			    }

			} else if (isSpeech) {
				
				// Without a tail, the points form a plain polygon of numberOfSides points. The
				// first point is not repeated.
				if (arrowRadius < radiusAtAngle) {
					for (int i = 0; i < numberOfSides; i++) {
					    outputList.Add (
					        new LW_Point2D (
					            new Vector2 (
					                centerX + (a) * (Mathf.Cos (march)),
							        centerY + (b) * Mathf.Sin (march)),
					            new Vector2(), new Vector2(), PointType.Corner));

						march += angleIncrement;
					}
				} else {
					// Taking n - sidesForArrow + 1 points walks start + (n - sidesForArrow) steps,
					// which ends at tail centre - half tail + 2π. The open gap left is the tail's
					// base.
					for (int i = 0; i < numberOfSides-sidesForArrow+1; i++) {
					    outputList.Add (
					        new LW_Point2D (
					            new Vector2 (
					                centerX + (a) * (Mathf.Cos (march)),
					                centerY + (b) * Mathf.Sin (march)),
					            new Vector2(), new Vector2(), PointType.Corner));

						march += angleIncrement;
					}

				    // The tip is added, then the point at startArrowEccentricAngle. That point has
				    // the same position as the first vertex, so the outline closes through the
				    // tail.
				    outputList.Add(
				        new LW_Point2D(
				            new Vector2(
				                arrowXToUse,
				                arrowYToUse),
				            new Vector2(), new Vector2(), PointType.Corner));
				    
				    outputList.Add(
				        new LW_Point2D(
				            new Vector2(
				                centerX + (a) * (Mathf.Cos (startArrowEccentricAngle)),
				                centerY + (b) * Mathf.Sin (startArrowEccentricAngle)),
				            new Vector2(), new Vector2(),
				            PointType.Corner));

				}
			    
			} else if (isThought) {
				// Reseeding with 0 makes every thought bubble draw the same sequence of handle
				// sizes and skews. It also resets the shared UnityEngine.Random state for any
				// other code that uses it.
				UnityEngine.Random.InitState (0);
				if (arrowRadius < radiusAtAngle) {
					for (int i = 0; i < numberOfSides; i++) {
						// The handle length is min(shorter semi-axis / 2, 20) plus up to 10 at
						// random. With a = b = 30, it falls between 15 and 25.
						float handleScaleCoefficient = Mathf.Min (Mathf.Min (a, b) * 0.5f, 20) + 
							UnityEngine.Random.value * 20 * 0.5f;

					    // The skew lies between -1 and 0. The in-handle points toward march + skew
					    // steps and the out-handle toward march - skew steps, so the two lean
					    // opposite ways by up to one step.
					    var skew = -UnityEngine.Random.value;
						float handleInX = handleScaleCoefficient * Mathf.Cos (march + angleIncrement * skew);
						float handleInY = handleScaleCoefficient * Mathf.Sin (march + angleIncrement * skew);
						float handleOutX = handleScaleCoefficient * Mathf.Cos (march - angleIncrement * skew);
						float handleOutY = handleScaleCoefficient * Mathf.Sin (march - angleIncrement * skew);
						var position = new Vector2 (centerX + (a) * (Mathf.Cos (march)), centerY + (b) * Mathf.Sin (march));
						outputList.Add (
						    new LW_Point2D (
						        position,
						        new Vector2 (handleInX, handleInY),
						        new Vector2 (handleOutX, handleOutY),
						        PointType.Corner));

						march += angleIncrement;
					}
				} else {
					
					// With sidesForArrow fixed at 1, this gives exactly numberOfSides points and
					// leaves a one-step gap for the tail.
					for (int i = 0; i < numberOfSides-sidesForArrow+1; i++) {
						float handleScaleCoefficient = Mathf.Min (Mathf.Min (a, b) * 0.5f, 20) + 
							UnityEngine.Random.value * 20 * 0.5f;

					    var skew = -UnityEngine.Random.value;
						float handleInX = handleScaleCoefficient * Mathf.Cos (march + angleIncrement * skew);
						float handleInY = handleScaleCoefficient * Mathf.Sin (march + angleIncrement * skew);
						float handleOutX = handleScaleCoefficient * Mathf.Cos (march - angleIncrement * skew);
						float handleOutY = handleScaleCoefficient * Mathf.Sin (march - angleIncrement * skew);
						var position = new Vector2 (centerX + (a) * (Mathf.Cos (march)), centerY + (b) * Mathf.Sin (march));
						outputList.Add (
						    new LW_Point2D (
						        position, 
						        new Vector2 (handleInX, handleInY), 
						        new Vector2 (handleOutX, handleOutY), 
						        PointType.Corner));
						march += angleIncrement;
					}
				    
				    // The last perimeter point is repeated with zero handles, so the tail leaves
				    // the bumpy outline from a point with no handles.
				    outputList.Add (
				        new LW_Point2D (outputList [outputList.Count - 1].position, new Vector2 (0, 0), new Vector2 (0, 0),
				            PointType.Corner));

				    var rotatedControlPosition = (outputList [0].position);
				    var pointOnPerimeter =
				        new Vector2 (outputList [outputList.Count - 1].position.x, outputList [outputList.Count - 1].position.y);
				    // This unit vector runs from the tip to that duplicated perimeter point and is
				    // scaled to 20 units.
				    var pointOnArrowDirection =
				        new Vector2 (pointOnPerimeter.x - arrowXToUse, pointOnPerimeter.y - arrowYToUse).normalized;
				    float arrowRandomDelta = 20;
				    var arrowOffsetX = pointOnArrowDirection.x * arrowRandomDelta;
				    var arrowOffsetY = pointOnArrowDirection.y * arrowRandomDelta;
				    // (-y, x) turns the offset 90 degrees counterclockwise. For a direction of
				    // (1,0), the tip's in-handle is (0,20).
				    outputList.Add (new LW_Point2D (
				        new Vector2 (arrowXToUse, arrowYToUse),
				        new Vector2 (-arrowOffsetY, arrowOffsetX),
				        new Vector2 (0, 0),
				        PointType.Corner));

				    var controlPointOnArrowDirection =
				        new Vector2 (rotatedControlPosition.x - arrowXToUse, rotatedControlPosition.y - arrowYToUse)
				            .normalized;
				    float controlArrowOffsetX = controlPointOnArrowDirection.x * arrowRandomDelta;
				    float controlArrowOffsetY = controlPointOnArrowDirection.y * arrowRandomDelta;

				    // This point has the same position as the first perimeter point. Its in-handle
				    // is the 90 degree turn of the 20-unit vector from the tip toward that point.
				    outputList.Add (
				        new LW_Point2D (
				            new Vector2 (centerX + (a) * (Mathf.Cos (startArrowEccentricAngle)), centerY + (b) * Mathf.Sin (startArrowEccentricAngle)),
				            new Vector2 (-controlArrowOffsetY, controlArrowOffsetX),
				            new Vector2 (0, 0), 
				            PointType.Corner));
				}
			}

			return outputList;
		}

		/// <summary>
		/// The padding is added on each side. DrawComicBubble doubles it when growing the box.
		/// </summary>
		static float GetPadding(Bubble bubbleType)
		{
			switch (bubbleType)
			{
					case Bubble.Pow:
					case Bubble.Speech:
					return 4;
				default:
					return 0;
			}
		}

		/// <summary>
		/// Pow skips subpixel sampling, so it gets a quarter of the speech count. Thought uses
		/// subpixel sampling but divides the result by 8, so its bumps are fewer and wider.
		/// </summary>
		static int GetNumberOfSides(Bubble bubbleType, float a, float b)
		{
			switch (bubbleType)
			{
					case Bubble.Pow:
					return NumberOfSegmentsForSmoothEllipse(a, b, false, false);
					case Bubble.Speech:
					return NumberOfSegmentsForSmoothEllipse(a, b);
					case Bubble.Thought:
					return NumberOfSegmentsForSmoothEllipse(a, b, true, true);
				default:
					return 0;
			}
		}

		/// <summary>
		/// Changes the caller's list in place and returns that same list. Positions pivot on
		/// origin, while present handles pivot on the zero vector, so they turn by theta without
		/// picking up the origin offset.
		/// </summary>
		public static List<LW_Point2D> Rotate(List<LW_Point2D> points, Vector2 origin, float theta)
		{
			for (int i = 0; i < points.Count; i++)
			{
				// Each element is read into a local, changed, and written back into the same slot.
				var v = points[i];
				v.position = points[i].position.Rotate(origin, theta);
				if (v.hasHandleIn)
					v.handleIn = points[i].handleIn.Rotate(new Vector2(), theta);
				if (v.hasHandleOut)
					v.handleOut = points[i].handleOut.Rotate(new Vector2(), theta);
				points[i] = v;
			}
			return points;
		}

		/// <summary>
		/// Shifts only positions, in place. Handles are left alone, so the curve shape around each
		/// point is unchanged.
		/// </summary>
		public static List<LW_Point2D> Translate(List<LW_Point2D> points, float offsetX, float offsetY)
		{
			for (int i = 0; i < points.Count; i++)
			{
		        var p = points[i];
		        p.position = new Vector2(points[i].position.x + offsetX, points[i].position.y + offsetY);
				points[i] = p;
			}
			return points;
		}

		public static int NumberOfSegmentsForSmoothCircle(float radius, bool useSubpixelSampling = true)
		{
			// Despite its name, this holds one full turn in radians, 2π.
			float points = Mathf.Deg2Rad * 360;
			float circumference = Mathf.PI * radius * 2;

			// This works out to 360 / (2π²r). For r = 100 the step is about 0.182, so 2π divided
			// by it gives 34.45, rounded up to 35. With the divide by four it becomes 138.
			float radialStepAngle = 360f / Mathf.PI / circumference;

			// For subpixel sampling, the step is divided by four
			if (useSubpixelSampling)
			{
				radialStepAngle /= 4f;
			}

			// The result is never below 3, so even a tiny or zero radius gives a triangle.
			return (int)Mathf.Max (3, Mathf.Ceil(points / radialStepAngle));
		}

		public static int NumberOfSegmentsForSmoothEllipse(float xRadius, float yRadius, bool useSubpixelSampling = true, bool computeForThought = false)
		{
			float points = Mathf.Deg2Rad * 360;
			float circumference = MathUtilities.CircumferenceOfEllipse(xRadius, yRadius);
            
			float radialStepAngle = 360f / Mathf.PI / circumference;

			// For subpixel sampling, the step is divided by four
			if (useSubpixelSampling)
			{
				radialStepAngle /= 4f;
			}

			// The division for thought happens after rounding up, and the int cast then truncates.
			// For example, 138 / 8 is 17.25, which becomes 17. The floor of 3 still applies.
			return (int)Mathf.Max (3, Mathf.Ceil(points / radialStepAngle) / (computeForThought ? 8f : 1f));
		}

		#region MakeMask
		/// <summary>
		/// Returns a width by height pixel array. Pixels inside the polygon get fillColor, and
		/// every other pixel keeps the default Color (0,0,0,0).
		/// </summary>
		public static Color[] FillPolygon(Vector2[] poly, int width, int height, Color fillColor)
		{
			Color[] ret = new Color[width * height];

			int MIN_X=0;
			int MIN_Y=0;
			int MAX_X=width;
			int MAX_Y=height;

			// Each polygon edge can cross a row at most once, so one slot per vertex holds every
			// crossing of a row.
			var edges = new int[poly.Length];

			// ------------------------------------------------------------------
			// Loop through the rows of the image.
			for ( int pixel_y = MIN_Y; pixel_y < MAX_Y; ++pixel_y )
			{
				// Build a list of the intersections.
				int intersectCount = 0;
				int j = poly.Length - 1;
				for ( var k = 0; k < poly.Length; ++k )
				{
					// The edge runs from vertex j to vertex k, with j starting at the last vertex
					// so the closing edge is included. One end must be strictly below the row and
					// the other at or above it, so a vertex shared by two edges is counted once.
					if (poly[k].y < pixel_y && poly[j].y >= pixel_y
						|| poly[j].y < pixel_y && poly[k].y >= pixel_y)
					{
						// The crossing x is found by linear interpolation and truncated to an
						// integer. For the square with corners (2,2), (6,2), (6,6), (2,6), row 3
						// crosses at x 6 and x 2.
						edges[ intersectCount++ ] = (int)( poly[k].x +(pixel_y-poly[k].y)/(poly[j].y-poly[k].y)*(poly[j].x-poly[k].x));
					}
					j = k;
				}
				// Sort the intersections in ascending X order.
				for ( j = 0; j < intersectCount-1; )
				{
					if ( edges[j] > edges[j+1] )
					{
						var swap = edges[j];
						edges[j] = edges[j+1];
						edges[j+1] = swap;
						// After a swap the scan steps back one place, which carries a small value
						// left until it is in order.
						if(j!= 0 ) j--;
					}
					else
					{
						j++;
					}
				}
				for ( j = 0; j < intersectCount; j += 2 )
				{
					// Crossings are sorted, so once a left end is at or beyond the width, every
					// later pair is too.
					if ( edges[j] >= MAX_X ){
						// Intersection is off the right side of the window,整个连线都不用着色
						break;
					}

					if ( edges[j+1] > MIN_X )
					{
						if ( edges[j] < MIN_X ){
							// Intersection is off the left side of the window.
							edges[j] = MIN_X;
						}
						if ( edges[j+1] > MAX_X ){
							// Intersection is off the right side of the window.
							edges[j+1] = MAX_X;
						}
						
						// Each pair fills from its left crossing up to, but not including, its
						// right one. In the square example, pixels 2 to 5 of row 3 are filled.
						for ( int pixel_x = edges[j]; pixel_x < edges[j+1]; ++pixel_x )
						{
							// Unity's SetPixels puts the first row at the bottom, so writing row
							// height-1-y puts polygon y = 0 at the top of the texture.
							ret[(height-1-pixel_y) * width + pixel_x] = fillColor;
						}
					}
				}
			}


			return ret;
		}

		/// <summary>
		/// The ellipse is centred at (width/2, height/2) and tested at integer pixel indices. A
		/// pixel is filled when the ellipse equation gives at most 1; the rest stay transparent
		/// black.
		/// </summary>
		static Color[] FillEllipse(int width, int height, Color fillColor)
		{
			Color[] pixels = new Color[width * height];

			float a = width * 0.5f;
			float b = height * 0.5f;
		
			float x2 = 0 + a;
			float y2 = 0 + b;
			for (int j = 0; j < height; j++)
			{
				for (int i = 0; i < width; i++)
				{
					if (((i - x2) * (i-x2)) / (a * a) + ((j - y2)*(j-y2)) / (b*b) <= 1)
					{
                    
						pixels [j * width + i] = fillColor;
					}
				}
			}
       
			return pixels;
		}

		/// <summary>
		/// Fills every pixel, giving a fully covered mask.
		/// </summary>
		static Color[] FillRectangle(int width, int height, Color fillColor)
		{
			Color[] pixels = new Color[width * height];

			for (int i = 0; i < width*height; i++)
			{
				pixels [i] = fillColor;
			}

			return pixels;
		}

		/// <summary>
		/// The polygon is moved so its bounding box starts at (0,0), then scaled, and the caller's
		/// array is changed in both steps. The filled area is opaque white.
		/// </summary>
		public static Texture2D MakePolygonMask(Vector2[] poly, float scale = 1)
		{
			float minX = float.MaxValue;
			float maxX = float.MinValue;
			float minY = float.MaxValue;
			float maxY = float.MinValue;

			for (int i = 0; i < poly.Length; i++)
			{
				minX = Mathf.Min(minX, poly[i].x);
				maxX = Mathf.Max(maxX, poly[i].x);
	
				minY = Mathf.Min(minY, poly[i].y);
				maxY = Mathf.Max(maxY, poly[i].y);
			}

			for (int i = 0; i < poly.Length; i++)
			{
				poly [i].x += -minX;
				poly [i].y += -minY;
			}

			// The box size is truncated and then truncated again after scaling. For example, x
			// from 10.5 to 110.9 gives 100, and a scale of 0.5 gives 50.
			var width = (int)(maxX - minX);
			var height = (int)(maxY - minY);

			width = (int)(width * scale);
			height = (int)(height * scale);

			for (int i = 0; i < poly.Length; i++)
			{
				poly[i].x *= scale;
				poly[i].y *= scale;
			}

			Texture2D maskTexture = MakeMaskTexture (width, height);

			maskTexture.SetPixels (FillPolygon (poly, width, height, new Color (1, 1, 1)));
			maskTexture.Apply ();

			return maskTexture;
		}

		/// <summary>
		/// Point filtering and clamp wrapping keep mask edges hard and stop border pixels from
		/// sampling the opposite side. The texture has no mipmaps.
		/// </summary>
		public static Texture2D MakeMaskTexture(int width, int height)
		{
			var maskTexture = new Texture2D (width, height, TextureFormat.RGBA32, false);
			maskTexture.filterMode = FilterMode.Point;
			maskTexture.wrapMode = TextureWrapMode.Clamp;
			return maskTexture;
		}

		/// <summary>
		/// The size is scaled and truncated before filling, so the ellipse always spans the whole
		/// scaled texture.
		/// </summary>
		public static Texture2D MakeEllipseMask(int width, int height, float scale = 1)
		{
			width = (int)(width * scale);
			height = (int)(height * scale);

			Texture2D maskTexture = MakeMaskTexture (width, height);
			maskTexture.SetPixels (FillEllipse (width, height, new Color (1, 1, 1)));
			maskTexture.Apply ();

			return maskTexture;
		}

		/// <summary>
		/// The size is scaled and truncated, then every pixel is set to opaque white.
		/// </summary>
		public static Texture2D MakeRectangleMask(int width, int height, float scale = 1)
		{
			width = (int)(width * scale);
			height = (int)(height * scale);

			var maskTexture = MakeMaskTexture (width, height);
			maskTexture.SetPixels (FillRectangle (width, height, new Color (1, 1, 1)));
			maskTexture.Apply ();

			return maskTexture;
		}

		/// <summary>
		/// Works in place. Only pixels whose alpha is exactly 0 become opaque white, and every
		/// other pixel, including partly transparent ones, becomes fully transparent black.
		/// </summary>
		public static void InvertMask(Color[] pixels)
		{
			for(int i = 0 ; i < pixels.Length; i++)
			{
				if(pixels[i].a == 0)
				{
					pixels[i] = new Color(1,1,1);
				}else{
					pixels[i] = new Color(0,0,0,0);
				}
			}
		}

		#endregion
         

		/// <summary>
		/// Selects the padding, the vertex count, the tail width and the outline style inside
		/// DrawComicBubble.
		/// </summary>
		private enum Bubble
		{
		    Pow,
		    Speech,
            Thought
		}
		/// <summary>
		/// Picks which end or ends of the DrawFlow bar get an arrowhead.
		/// </summary>
		public enum FlowArrow
		{
			Both,
			Left,
			Right,
		}
	
	}
}
