// Stand-in for the LineWorks vector library (not its code): LW_Point2D, one point of a shape's outline. The
// handles are offsets from the position; a segment whose end points carry handles is a cubic Bézier curve.
// The point type the program passes changes nothing here (the handles say it all).
using UnityEngine;

namespace LineWorks
{
	public struct LW_Point2D
	{
		public Vector2 position;
		public Vector2 handleIn;
		public Vector2 handleOut;

		public LW_Point2D(Vector2 position, Vector2 handleIn = default(Vector2), Vector2 handleOut = default(Vector2), PointType pointType = default(PointType))
		{
			this.position = position;
			this.handleIn = handleIn;
			this.handleOut = handleOut;
		}

		public bool hasHandleIn => handleIn != Vector2.zero;
		public bool hasHandleOut => handleOut != Vector2.zero;

		public static implicit operator Vector2(LW_Point2D point) => point.position;
	}
}
