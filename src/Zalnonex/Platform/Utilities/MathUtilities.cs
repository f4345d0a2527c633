using Zalnonex.Platform.Extensions;
using System;
using UnityEngine;

namespace Zalnonex.Platform.Utilities
{
	/// <summary>
	/// Utility and helpers methods for math calculations
	/// </summary>
	public static class MathUtilities
	{
		private static System.Random randomNumberGenerator;
		public const float kHALF_PI = Mathf.PI / 2f;
		public const float Rad2Deg = Mathf.Rad2Deg;
		public const float Deg2Rad = Mathf.Deg2Rad;

		static MathUtilities()
		{
			randomNumberGenerator = new System.Random();
		}

		/// <summary>
		/// Calculates the chord length from a central angle
		/// </summary>
		/// <param name="centralAngle">The central angle in radians</param>
		/// <param name="radius">The radius</param>
		/// <returns>The chord length</returns>
		public static float ChordLength(float centralAngle, float radius)
		{
			//google "Math.SegmentChord.Area.calculation"
			return 2.0f * radius * Mathf.Sin(centralAngle / 2.0f);
		}

		/// <summary>
		/// Calculates the central angle of a chord
		/// </summary>
		/// <param name="chordLength">The chord length</param>
		/// <param name="radius">The radius</param>
		/// <returns>The central angle in radians</returns>
		public static float CentralAngleOfChord(float chordLength, float radius)
		{
			//google "Math.SegmentChord.Area.calculation"
			return 2.0f * Mathf.Asin(chordLength / (2.0f * radius));
		}

		/// <summary>
		/// Calculates the outer tangents between two circles
		/// </summary>
		/// <param name="x1">The center x position of the first circle</param>
		/// <param name="y1">The center y position of the first circle</param>
		/// <param name="radius1">The radius of the first circle</param>
		/// <param name="x2">The center x position of the second circle</param>
		/// <param name="y2">The center y position of the second circle</param>
		/// <param name="radius2">The radius of the second circle</param>
		/// <returns>An array of four Vectors representing the start and endpoints of the two outer tangent lines</returns>
		public static Vector2[] GetOuterTangents(float x1, float y1, float radius1, float x2, float y2, float radius2)
		{
			//From https://www.embedded.com/programming-contact-and-separation-points-of-tangent-circles-%E2%80%93-part-1-of-2/

			// Outer Tangents
			Vector2[] outerTangentCoordinates = new Vector2[4];

			// Entries 0 and 1 are the point on circle 1, then the point on circle 2.
			Vector2[] outerTangent1 = GetOuterTangent(x1, y1, radius1, x2, y2, radius2);
            outerTangentCoordinates[0] = outerTangent1[0];
            outerTangentCoordinates[1] = outerTangent1[1];

			// Swapping the circles flips the angle signs, which yields the tangent on the opposite
			// side. Entry 2 is on circle 2 and entry 3 is on circle 1.
			Vector2[] outerTangent2 = GetOuterTangent(x2, y2, radius2, x1, y1, radius1);
			outerTangentCoordinates[2] = outerTangent2[0];
			outerTangentCoordinates[3] = outerTangent2[1];

			return outerTangentCoordinates;
		}

		private static Vector2[] GetOuterTangent(float x1, float y1, float radius1, float x2, float y2, float radius2)
		{
			// POLAR TRANSFORM
			float theta = -Mathf.Atan2(y2 - y1, x2 - x1);

			// Outer Tangents
			Vector2[] outerTangentCoordinates = new Vector2[2];

			// NaN when the centres coincide or when one circle lies inside the other (|radius2 −
			// radius1| greater than the centre distance).
			float phi = Mathf.Asin((radius2 - radius1) / Mathf.Sqrt(Mathf.Pow(x2 - x1, 2) + Mathf.Pow(y2 - y1, 2)));
			float delta = theta - phi;

			// Outer-tangent radii are parallel, so both touch points use the same direction.
			// Example: equal radii 1 at (0,0) and (10,0) give (0,1) and (10,1).
			float x1Tangent = x1 + radius1 * Mathf.Cos(Mathf.PI / 2f - delta);
			float y1Tangent = y1 + radius1 * Mathf.Sin(Mathf.PI / 2f - delta);

			float x2Tangent = x2 + radius2 * Mathf.Cos(Mathf.PI / 2f - delta);
			float y2Tangent = y2 + radius2 * Mathf.Sin(Mathf.PI / 2f - delta);

			outerTangentCoordinates[0] = new Vector2(x1Tangent, y1Tangent);
			outerTangentCoordinates[1] = new Vector2(x2Tangent, y2Tangent);

			return outerTangentCoordinates;
		}

		/// <summary>
		/// Calculates the length of a line segment from two points 
		/// </summary>
		/// <param name="x1">The x position of the first point</param>
		/// <param name="y1">The y position of the first point</param>
		/// <param name="x2">The x position of the second point</param>
		/// <param name="y2">The y position of the second point</param>
		/// <returns>The length of the line segment</returns>
		public static float LineLength(float x1, float y1, float x2, float y2)
		{
			//Google "pythagorean theorem"
			float xComponentSquared = (x1 - x2) * (x1 - x2);
			float yComponentSquared = (y1 - y2) * (y1 - y2);
			return Mathf.Sqrt(xComponentSquared + yComponentSquared);
		}

		/// <summary>
		/// Calculates the distance from a line segment to a point
		/// </summary>
		/// <param name="startPoint">The start point of the line</param>
		/// <param name="endPoint">The end point of the line</param>
		/// <param name="testPoint">The test point</param>
		/// <returns>The distance of the line segment and test point</returns>
		public static float LineSegmentToPointDistance(Vector2 startPoint, Vector2 endPoint, Vector2 testPoint)
		{
			//From https://stackoverflow.com/questions/2233143/how-do-i-get-which-line-a-mouse-click-was-nearest-to
			float Dot(Vector2 vec1, Vector2 vec2)
			{
				return vec1.x * vec2.x + vec1.y * vec2.y;
			}

			Vector2 line = new Vector2(endPoint.x - startPoint.x, endPoint.y - startPoint.y);

			Vector2 z;
			float dot = Dot(line, testPoint - startPoint);
			float len_sq = Dot(line, line);

			// A zero-length segment makes dot 0 and lands here, so there is never a division by a
			// zero len_sq.
			if (dot <= 0)
			{
				z = startPoint;
			}
			else if (dot >= len_sq)
			{
				z = startPoint + line;
			}
			else
			{
				// Example: segment (0,0)–(10,0) and point (5,3) give dot 50 and len_sq 100. interp
				// is 0.5, z is (5,0), and the distance is 3.
				float interp = dot / len_sq;
				Vector2 dir = new Vector2(line.x * interp, line.y * interp);
				z = startPoint + dir;
			}

			return (testPoint - z).magnitude;
		}

		/// <summary>
		/// Returns true if two line segments intersect
		/// </summary>
		/// <param name="X1">The x position of the first point of the first line</param>
		/// <param name="Y1">The y position of the first point of the first line</param>
		/// <param name="X2">The x position of the second point of the first line</param>
		/// <param name="Y2">The y position of the second point of the first line</param>
		/// <param name="A1">The x position of the first point of the second line</param>
		/// <param name="B1">The y position of the first point of the second line</param>
		/// <param name="A2">The x position of the second point of the second line</param>
		/// <param name="B2">The y position of the second point of the second line</param>
		/// <returns>True if the line segments intersect</returns>
		public static bool LineSegmentsIntersect(float X1, float Y1, float X2, float Y2, float A1, float B1, float A2, float B2)
		{
			float
			v1,
			v2,
			v3,
			v4,
			v5,
			v6;

			v1 = X2 - X1;
			v2 = Y2 - Y1;
			v3 = A2 - A1;
			v4 = B2 - B1;

			// A zero cross product covers parallel and collinear segments, including overlapping
			// ones, and zero-length segments. All of these return false. Only an exact float zero
			// is caught.
			if ((v3 * v2 - v4 * v1) == 0.0f)
			{
				//These two segments are paralell to one another
				return false;
			}

			// v5 is the parameter along the second segment and v6 the parameter along the first.
			// The inclusive bounds count touching endpoints as intersecting.
			v5 = (v1 * (B1 - Y1) + v2 * (X1 - A1)) / (v3 * v2 - v4 * v1);
			v6 = (v3 * (Y1 - B1) + v4 * (A1 - X1)) / (v4 * v1 - v3 * v2);

			return ((v5 >= 0.0f) && (v5 <= 1.0f) && (v6 >= 0.0f) && (v6 <= 1.0f));
		}

		/// <summary>
		/// Gets the intersection point of two line segments
		/// </summary>
		/// <param name="X1">The x position of the first point of the first line</param>
		/// <param name="Y1">The y position of the first point of the first line</param>
		/// <param name="X2">The x position of the second point of the first line</param>
		/// <param name="Y2">The y position of the second point of the first line</param>
		/// <param name="A1">The x position of the first point of the second line</param>
		/// <param name="B1">The y position of the first point of the second line</param>
		/// <param name="A2">The x position of the second point of the second line</param>
		/// <param name="B2">The y position of the second point of the second line</param>
		/// <returns>(NaN, NaN) if the lines are paralell, otherwise the point where the line segments intersect</returns>
		public static Vector2 LineSegmentIntersection(float X1, float Y1, float X2, float Y2, float A1, float B1, float A2, float B2)
		{
			float
			v1,
			v2,
			v3,
			v4,
			v5;

			v1 = X2 - X1;
			v2 = Y2 - Y1;
			v3 = A2 - A1;
			v4 = B2 - B1;

			if ((v3 * v2 - v4 * v1) == 0.0f)
			{
				//These two segments are paralell to one another
				return new Vector2(float.NaN, float.NaN);
			}

			// v5 is not range-checked, so the result is the crossing of the infinite lines.
			// Example: (0,0)–(2,2) with (0,2)–(2,0) gives v5 0.5 and the point (1,1).
			v5 = (v3 * (Y1 - B1) + v4 * (A1 - X1)) / (v4 * v1 - v3 * v2);

			float intersectX = X1 + v5 * v1;
			float intersectY = Y1 + v5 * v2;
			return new Vector2(intersectX, intersectY);
		}

		/// <summary>
		/// Gets the intersection point on a rectangle of a line segment
		/// </summary>
		/// <param name="startX">The start x position of the line segment</param>
		/// <param name="startY">The start y position of the line segment</param>
		/// <param name="endX">The end x position of the line segment</param>
		/// <param name="endY">The end y position of the line segment</param>
		/// <param name="left">The x position of left bound of the rectangle</param>
		/// <param name="right">The x position of right bound of the rectangle</param>
		/// <param name="top">The y position of top bound of the rectangle</param>
		/// <param name="bottom">The y position of bottom bound of the rectangle</param>
		/// <param name="theta">The rotation in radians to rotate the bounds</param>
		/// <returns>(NaN, NaN) if the lines are paralell, otherwise the point where the line segments intersect</returns>
		public static Vector2 LineSegmentRectangleIntersection(float startX, float startY, float endX, float endY, float left, float right, float top, float bottom, float theta = 0f)
		{
			// Parametric clipping: each p/q pair tests one edge, and q[i] ≥ 0 means the start is
			// inside that edge. This assumes right > left and top > bottom.
			float tangentX, tangentY;
			tangentX = endX - startX;
			tangentY = endY - startY;

			float[] p = new float[4];
			p[0] = -tangentX;
			p[1] = tangentX;
			p[2] = -tangentY;
			p[3] = tangentY;

			// Zero and exact float multiples of 2π skip the rotation.
			if (theta % (2f * Mathf.PI) != 0f)
			{
				Vector2 origin = Vector2.zero;

				Vector2 p0 = new Vector2(p[0], p[2]);
				p0 = p0.Rotate(origin, theta);
				p[0] = p0.x;
				p[2] = p0.y;

				p0 = new Vector2(p[1], p[3]);
				p0 = p0.Rotate(origin, theta);
				p[1] = p0.x;
				p[3] = p0.y;
			}

			float[] q = new float[4];
			q[0] = startX - left;
			q[1] = right - startX;
			q[2] = startY - bottom;
			q[3] = top - startY;

			float u1 = float.NegativeInfinity;
			float u2 = float.PositiveInfinity;

			for (int i = 0; i < 4; i++)
			{
				// A segment parallel to an edge and outside it can never cross the rectangle.
				if (p[i] == 0)
				{
					if (q[i] < 0)
					{
						return new Vector2(float.NaN, float.NaN);
					}
				}
				else
				{
					float t = q[i] / p[i];
					// u1 collects the latest entry parameter and u2 the earliest exit parameter.
					if ((p[i] < 0) && (u1 < t))
					{
						u1 = t;
					}
					else if ((p[i] > 0) && (u2 > t))
					{
						u2 = t;
					}
				}
			}

			if (u1 > u2)
			{
				return new Vector2(float.NaN, float.NaN);
			}
			else
			{
				// Both ends inside the rectangle means the boundary is never crossed.
				if (u1 < 0f && 1f < u2)
				{
					return new Vector2(float.NaN, float.NaN);
				}
				else if (0f < u1 && u1 < u2 && u2 < 1f)
				{
					Vector2 intersect1 = new Vector2(startX + u1 * tangentX, startY + u1 * tangentY);
					Vector2 intersect2 = new Vector2(startX + u2 * tangentX, startY + u2 * tangentY);
					float dist1Squared = (startX - intersect1.x) * (startX - intersect1.x) + (startY - intersect1.y) * (startY - intersect1.y);
					float dist2Squared = (startX - intersect2.x) * (startX - intersect2.x) + (startY - intersect2.y) * (startY - intersect2.y);
					if (dist2Squared > dist1Squared)
					{
						return intersect2;
					}
					else
					{
						return intersect1;
					}
				}
				else if (0f < u1 && u1 < 1f)
				{
					return new Vector2(startX + u1 * tangentX, startY + u1 * tangentY);
				}
				else if (0 < u2 && u2 < 1f)
				{
					return new Vector2(startX + u2 * tangentX, startY + u2 * tangentY);
				}
			}

			return new Vector2(float.NaN, float.NaN);
		}

		/// <summary>
		/// Gets the intersection point on a rounded rectangle of a line segment
		/// </summary>
		/// <param name="startX">The start x position of the line segment</param>
		/// <param name="startY">The start y position of the line segment</param>
		/// <param name="endX">The end x position of the line segment</param>
		/// <param name="endY">The end y position of the line segment</param>
		/// <param name="left">The x position of left bound of the rectangle</param>
		/// <param name="right">The x position of right bound of the rectangle</param>
		/// <param name="top">The y position of top bound of the rectangle</param>
		/// <param name="bottom">The y position of bottom bound of the rectangle</param>
		/// <param name="radius">The radius of corners of counds</param>
		/// <param name="theta">The rotation in radians to rotate the bounds</param>
		/// <returns>(NaN, NaN) if the lines are paralell, otherwise the point where the line segments intersect</returns>
		public static Vector2 LineSegmentRoundRectangleIntersection(float startX, float startY, float endX, float endY, float left, float right, float top, float bottom, float radius, float theta = 0f)
		{
			//From http://mathworld.wolfram.com/Circle-LineIntersection.html and https://mathworld.wolfram.com/Circle-RectangleIntersection.html

			Vector2 intersect = LineSegmentRectangleIntersection(startX, startY, endX, endY, left, right, top, bottom, theta);

			if (float.IsNaN(intersect.x) && float.IsNaN(intersect.y))
			{
				return intersect;
			}

			// With no rounding, the plain rectangle hit is already the answer.
			if (radius <= 0f)
			{
				return intersect;	
			}

			float centerX, centerY;
			Vector2 rectangleIntersect;

			float startCX, startCY, endCX, endCY;
			startCX = startX;
			startCY = startY;
			endCX = endX;
			endCY = endY; 
			// The segment is rotated about the rectangle centre into the unrotated frame, only to
			// decide which corner region was hit.
			if (theta % (2f * Mathf.PI) != 0f)
			{
				Vector2 origin = new Vector2((right + left) * 0.5f, (top + bottom) * 0.5f);

				Vector2 p0 = new Vector2(startCX, startCY);
				p0 = p0.Rotate(origin, theta);
				startCX = p0.x;
				startCY = p0.y;

				p0 = new Vector2(endCX, endCY);
				p0 = p0.Rotate(origin, theta);
				endCX = p0.x;
				endCY = p0.y;

				rectangleIntersect = LineSegmentRectangleIntersection(startCX, startCY, endCX, endCY, left, right, top, bottom, 0f);
			}
			else
			{
				rectangleIntersect = intersect;
			}

			// Only a hit within radius of both a vertical and a horizontal edge lies in a rounded
			// corner. Edge hits return unchanged.
			if (rectangleIntersect.x < left + radius)
			{
				if (rectangleIntersect.y > top - radius)
				{
					centerX = left + radius;
					centerY = top - radius;
				}
				else if (rectangleIntersect.y < bottom + radius)
				{
					centerX = left + radius;
					centerY = bottom + radius;
				}
				else
				{
					return intersect;
				}
			}
			else if (rectangleIntersect.x > right - radius)
			{
				if (rectangleIntersect.y > top - radius)
				{
					centerX = right - radius;
					centerY = top - radius;
				}
				else if (rectangleIntersect.y < bottom + radius)
				{
					centerX = right - radius;
					centerY = bottom + radius;
				}
				else
				{
					return intersect;
				}
			}
			else
			{
				return intersect;
			}

			// The corner centre is rotated back by −theta into the caller's frame before the
			// circle test.
			if (theta % (2f * Mathf.PI) != 0f)
			{
				Vector2 origin = new Vector2((right + left) * 0.5f, (top + bottom) * 0.5f);

				Vector2 p0 = new Vector2(centerX, centerY);
				p0 = p0.Rotate(origin, -theta);
				centerX = p0.x;
				centerY = p0.y;
			}

			startX = startX - centerX;
			startY = startY - centerY;

			endX = endX - centerX;
			endY = endY - centerY;

			float dx = endX - startX;
			float dy = endY - startY;
			float dr = Mathf.Sqrt(dx * dx + dy * dy);
			float D = startX * endY - endX * startY;

			// Circle–line intersection around the corner centre. When D² exceeds radius²·dr², the
			// line misses the arc and Sqrt yields NaN.
			intersect.x = (D * dy + dx * Mathf.Sqrt(radius * radius * dr * dr - D * D)) / (dr * dr) + centerX;
			intersect.y = (-D * dx + Mathf.Sign(dy) * Mathf.Abs(dy) * Mathf.Sqrt(radius * radius * dr * dr - D * D)) / (dr * dr) + centerY;

			return intersect;
		}

		/// <summary>
		/// Gets random number within the given range
		/// </summary>
		/// <param name="min">The minimum number, inclusivew</param>
		/// <param name="max">The maxiumum number, inclusive</param>
		/// <param name="spacing">How big the spacing allowed between numbers</param>
		/// <returns>Double representing the random number</returns>
		public static double RandomRange(double min = 0, double max = 1, double spacing = 0.000001)
		{
			double value = randomNumberGenerator.NextDouble();
			double returnValue;
			// Adding 1 makes max reachable. Example: range 0–1 with spacing 0.25 gives 5 slots, so
			// the results are 0, 0.25, 0.5, 0.75 and 1.
			double maximumValue = ((int)((max - min) / spacing)) + 1;
			returnValue = (int)(value * maximumValue) * spacing + min;

			// Rounds to as many decimals as spacing has, clearing float noise. For example,
			// spacing 0.25 rounds to 2 places.
			string spacingString = spacing.ToString("0.###############");
			if (spacingString.Contains("."))
			{
				double numberOfDecimalPlaces = spacingString.Substring(spacingString.LastIndexOf('.') + 1).Length;
				returnValue = returnValue.ToString("N" + numberOfDecimalPlaces).ToDouble();
			}
			else
			{
				returnValue = returnValue.ToString("N0").ToDouble();
			}

			return returnValue;
		}

		/// <summary>
		/// Gets the number of decimal points in a number string
		/// </summary>
		/// <param name="number">The number as a string</param>
		/// <returns>The number of decimal places</returns>
		public static int NumberOfDecimalPlaces(string number)
		{
			// Counts the characters after the last '.'. For example, "3.140" gives 3. Null input
			// throws.
			if (number.Contains("."))
			{
				return number.Substring(number.LastIndexOf(".") + 1).Length;
			}
			else
			{
				return 0;
			}
		}

		/// <summary>
		/// Gets the point on an ellipse for a given eccentric angle from a line segment
		/// </summary>
		/// <param name="centerX">The center x position of the ellipse</param>
		/// <param name="centerY">The center y position of the ellipse</param>
		/// <param name="a">The major axis</param>
		/// <param name="b">The minor axis</param>
		/// <param name="px">The test x position</param>
		/// <param name="py">The test y position</param>
		/// <returns>The point on the ellipse</returns>
		public static Vector2 SegmentEllipseIntersection(float centerX, float centerY, float a, float b, float px, float py)
		{
			Vector2 point = new Vector2();
			px -= centerX;
			py -= centerY;
			// Scales the ray from the centre through p onto the ellipse, with a on x and b on y.
			// Example: a 2, b 1, p (4,0) give (2,0).
			point.x = (a * b) / Mathf.Sqrt(a * a * py * py + b * b * px * px) * px;
			point.y = (a * b) / Mathf.Sqrt(a * a * py * py + b * b * px * px) * py;
			point.x += centerX;
			point.y += centerY;
			// p at the centre gives 0/0, so the point falls back to the centre.
			if (float.IsNaN(point.x))
			{
				point.x = centerX;
			}
			if (float.IsNaN(point.y))
			{
				point.y = centerY;
			}

			return point;
		}

		/// <summary>
		/// Gets the eccentric angle from the center of an ellipse to a point graph
		/// </summary>
		/// <param name="centerX">The center x position of the ellipse</param>
		/// <param name="centerY">The center y position of the ellipse</param>
		/// <param name="a">The major axis</param>
		/// <param name="b">The minor axis</param>
		/// <param name="px">The test x position</param>
		/// <param name="py">The test y position</param>
		/// <returns>The eccentric angle of the ellipse representing the tests point</returns>
		public static float EccentricAngleOfPointOnEllipse(float centerX, float centerY, float a, float b, float px, float py)
		{
			// Handles px == centerX directly to avoid dividing by zero.
			if (px == centerX)
			{
				if (py < centerY)
				{
					return -Mathf.PI / 2f;
				}
				else
				{
					return Mathf.PI / 2f;
				}
			}
			float theta = Mathf.Atan((py - centerY) / (px - centerX) * (a / b));
			if (px < centerX)
			{
				// Left-half points are shifted by −π, so results lie in (−3π/2, π/2].
				theta = theta - Mathf.PI;
			}
			return theta;
		}

		/// <summary>
		/// Gets the approximate circumference of an ellipse
		/// </summary>
		/// <param name="a">The major axis</param>
		/// <param name="b">The minor axis</param>
		/// <returns>The perimeter of the ellipse</returns>
		public static float CircumferenceOfEllipse(float a, float b)
		{
			// Example: a = b = 1 gives π(6 − 4) = 2π, the exact circle circumference.
			return Mathf.PI * (3 * (a + b) - Mathf.Sqrt((3 * a + b) * (a + 3 * b)));
		}

		/// <summary>
		/// Gets the radius of an ellipse at an angle
		/// </summary>
		/// <param name="theta">The angle in radians</param>
		/// <param name="a">The major axis</param>
		/// <param name="b">The minor axis</param>
		/// <returns>The radius of the ellipse at the given angle</returns>
		public static float RadiusOfEllipseAtAngle(float theta, float a, float b)
		{
			// Radius measured from the centre: theta 0 gives a and theta π/2 gives b.
			return (a * b) / Mathf.Sqrt((a * a) * (Mathf.Sin(theta) * Mathf.Sin(theta)) + (b * b) * (Mathf.Cos(theta) * Mathf.Cos(theta)));
		}

		/// <summary>
		/// Gets the test winding 
		/// </summary>
		/// <param name="p0">The first Vector</param>
		/// <param name="p1">The second Vector</param>
		/// <param name="p2">The third Vector</param>
		/// <returns>The test winding</returns>
		public static float Winding(Vector3 p0, Vector3 p1, Vector3 p2)
		{
			//From https://math.stackexchange.com/questions/1324179/how-to-tell-if-3-connected-points-are-connected-clockwise-or-counter-clockwise
			return (((p1.x - p0.x) * (p2.y - p0.y)) - ((p2.x - p0.x) * (p1.y - p0.y)));
		}

		/// <summary>
		/// Gets the closest point on a line segment from a pointd
		/// </summary>
		/// <param name="A">The start Vector of the line</param>
		/// <param name="B">The end Vector of the line</param>
		/// <param name="P">The test Vector out side of the line segment</param>
		/// <returns>The closest Vector on the given line segment from the test point</returns>
		public static Vector2 GetClosestPointOnLineSegment(Vector2 A, Vector2 B, Vector2 P)
		{
			Vector2 AP = new Vector2(P.x - A.x, P.y - A.y);
			Vector2 AB = new Vector2(B.x - A.x, B.y - A.y);
			float ab2 = AB.x * AB.x + AB.y * AB.y;
			float ap_ab = AP.x * AB.x + AP.y * AB.y;
			float t = ap_ab / ab2;
			// Clamping keeps the result between A and B.
			t = Mathf.Clamp01(t);
			return new Vector2(A.x + AB.x * t, A.y + AB.y * t);
		}

		/// <summary>
		/// Gets the t value of the closest point on a line segment from a point
		/// </summary>
		/// <param name="A">The start Vector of the line</param>
		/// <param name="B">The end Vector of the line</param>
		/// <param name="P">The test Vector out side of the line segment</param>
		/// <returns>The t value of the closest Vector on the given line segment from the test point</returns>
		public static float GetT(Vector2 A, Vector2 B, Vector2 P)
		{
			// = A + AB * t

			Vector2 AP = new Vector2(P.x - A.x, P.y - A.y);
			Vector2 AB = new Vector2(B.x - A.x, B.y - A.y);
			float ab2 = AB.x * AB.x + AB.y * AB.y;
			float ap_ab = AP.x * AB.x + AP.y * AB.y;
			// 0 means A and 1 means B.
			return Mathf.Clamp01(ap_ab / ab2);
		}

		/// <summary>
		/// Determines if a point is in a rectangle
		/// </summary>
		/// <param name="X">The first Vector of one of the corners</param>
		/// <param name="Y">The second Vector of one of the corners</param>
		/// <param name="Z">The third Vector of one of the corners</param>
		/// <param name="W">The fourth Vector of one the corners in a clock wise fasion</param>
		/// <param name="P">The test point</param>
		/// <returns>True if the test point is in the rectangle</returns>
		public static bool PointIsInRectangle(Vector2 X, Vector2 Y, Vector2 Z, Vector2 W, Vector2 P)
		{
			float IsLeft(Vector2 P0, Vector2 P1, Vector2 P2)
			{
				return ((P1.x - P0.x) * (P2.y - P0.y) - (P2.x - P0.x) * (P1.y - P0.y));
			}
			// Strict > excludes points on an edge. The corners must be ordered so the interior is
			// on the positive side of every edge, or the result is always false.
			return (IsLeft(X, Y, P) > 0 && IsLeft(Y, Z, P) > 0 && IsLeft(Z, W, P) > 0 && IsLeft(W, X, P) > 0);
		}
	}
}
