using UnityEngine.EventSystems;

using Zalnonex.Platform.Extensions;

namespace UnityEngine.UI
{
	/// <summary>
	/// Draws an editing handle. The Rotation style gets a curved arrow; every other style gets a
	/// filled rect with an optional border inset by the stroke weight.
	/// </summary>
	public class RawImageEditingHandle : RawImageBase
	{
        /// <summary>
        /// The Style of the Image (Anchor, Registration, or Rotation).
        /// </summary>
        public enum Style
        {
            Anchor,
            Normal,
            RectangleCornerAnchor,
            Registration,
            Rotation
        }
        /// <summary>
        /// Outline stroke color.
        /// </summary>
        [SerializeField] Color _strokeColor;
        /// <summary>
        /// Stoke weight, don't scale.
        /// </summary>
        [SerializeField] float _strokeWeight;
        /// <summary>
        /// The style of the Image - anchor, registration, or rotation.
        /// </summary>
        [SerializeField] Style _style;

		protected RawImageEditingHandle()
		{
			this._strokeColor = Color.black;
			this._strokeWeight = 0.0F;
			// Normal style with zero weight draws only the background rect, with no border.
			this._style = Style.Normal;
		}

        public float strokeWeight
        {
            set
            {
				this._strokeWeight = value;
				this.SetVerticesDirty();
            }

			get
            {
				return this._strokeWeight;
            }
        }

		public Color strokeColor
        {
			set
            {
				this._strokeColor = value;
				this.SetVerticesDirty();
            }

			get
            {
				return this._strokeColor;
            }
        }

		/// <summary>
		/// Set the style of the image. Normal, Anchor, Registration, or Rotation
		/// </summary>
		public Style style
        {
            set
            {
				this._style = value;
				this.SetVerticesDirty();
            }

			get
            {
				return this._style;
            }
        }

		protected override void OnPopulateMesh(VertexHelper vh)
		{
			Texture texture = base.mainTexture;

			vh.Clear();

			if (texture != null)
			{
				this.DrawGridlines(vh);
			}
		}

        /// <summary>
        /// This function accepts the verticies and draws the grid lines
        /// </summary>
        /// <param name="vh"></param>
		private void DrawGridlines(VertexHelper vh)
		{
			//Pixel adjusted x and y
			var pixelAdjustedRect = base.GetPixelAdjustedRect();

			// If zero would break everything after. Some Unity object types may pass zero width/height and throw this exception.
			if (pixelAdjustedRect.width == 0.0F || pixelAdjustedRect.height == 0.0F)
			{
				return;
			}

			// The arrow is a short line into min, a curve from min to max and a short line out of
			// max. It is drawn twice: first at width tot in strokeColor, then at the narrower
			// strokeWeightMax in color. The later body covers the middle and leaves an outline
			// strokeWeight wide on each side.
			if (this._style == Style.Rotation)
            {
				//Draw an arrow
				Vector2 dimensions = new Vector2(pixelAdjustedRect.width, pixelAdjustedRect.height);
				//How far out before the lines need to curve
				var offset = Mathf.Min(dimensions.x, dimensions.y) * 0.25f;
				//The angle on each
				var angle = 60.0f;
				//Radian conversions
				var rotationArrowAngle = angle * Mathf.Deg2Rad;
				// The arrowheads sit at 60 and 30 degrees, each a quarter of the smaller rect side
				// long, e.g. 10 for a 40x40 rect.
				var rotationArrowAngle_2 = (90.0f - angle) * Mathf.Deg2Rad;
				//Vertex and weights
				float strokeWeightMax = Mathf.Max(2.0f, this._strokeWeight, this._strokeWeight * 2.0f);
				// strokeWeightMax is at least 2, and for a non-negative weight equals max(2, 2 *
				// weight). Weight 3 gives 6 and tot 12. Weight 0 gives 2 and tot 2, so the outline
				// is fully covered.
				var tot = this._strokeWeight * 2.0f + strokeWeightMax;
				// Inset by half the widest line so the line stays inside the rect.
				Vector2 min = new Vector2(pixelAdjustedRect.min.x + tot * 0.5f, pixelAdjustedRect.min.y + tot * 0.5f);
				Vector2 max = new Vector2(pixelAdjustedRect.max.x - tot * 0.5f, pixelAdjustedRect.max.y - tot * 0.5f);
				// Top-left corner, passed as the curve's third point.
				Vector2 mid = new Vector2(pixelAdjustedRect.min.x, pixelAdjustedRect.max.y);

				AddLine(vh, min + new Vector2(offset * Mathf.Cos(rotationArrowAngle), offset * Mathf.Sin(rotationArrowAngle)), min, tot, strokeColor, pixelAdjustedRect);
				AddCurve(vh, min, max, mid, tot, strokeColor, pixelAdjustedRect);
				AddLine(vh, max, max + new Vector2(-offset * Mathf.Cos(rotationArrowAngle_2), -offset * Mathf.Sin(rotationArrowAngle_2)), tot, strokeColor, pixelAdjustedRect);

				AddLine(vh, min + new Vector2(offset * Mathf.Cos(rotationArrowAngle), offset * Mathf.Sin(rotationArrowAngle)), min, strokeWeightMax, color, pixelAdjustedRect);
				AddCurve(vh, min, max, mid, strokeWeightMax, color, pixelAdjustedRect);
				AddLine(vh, max, max + new Vector2(-offset * Mathf.Cos(rotationArrowAngle_2), -offset * Mathf.Sin(rotationArrowAngle_2)), strokeWeightMax, color, pixelAdjustedRect);
			}
			else
            {
				Vector4 border = new Vector4(pixelAdjustedRect.x, pixelAdjustedRect.y, pixelAdjustedRect.x + pixelAdjustedRect.width, pixelAdjustedRect.y + pixelAdjustedRect.height);
				//"Background" first
				//  x,  y
				//  x,  w
				//  z,  w
				//  z,  y
				AddVertex(vh, new Vector3(border.x, border.y), color, pixelAdjustedRect);
				// The background fills the whole rect first, so the border quads added after it
				// lie over it.
				AddVertex(vh, new Vector3(border.x, border.w), color, pixelAdjustedRect);
				AddVertex(vh, new Vector3(border.z, border.w), color, pixelAdjustedRect);
				AddVertex(vh, new Vector3(border.z, border.y), color, pixelAdjustedRect);

				//  0,  1,  2
				//  2,  3,  0
				vh.AddTriangle(0, 1, 2);
				vh.AddTriangle(2, 3, 0);

				// Zero or negative weights draw no border.
				if (this._strokeWeight > 0.0f)
				{
					//Last four verts are going to be:
					//  x + w, y + h
					//  x + w, h - h
					//  z - w, h - h
					//  z - w, y + h
					Vector4 borderM = new Vector4(pixelAdjustedRect.x + this._strokeWeight,
					pixelAdjustedRect.y + this._strokeWeight,
					pixelAdjustedRect.x + pixelAdjustedRect.width - this._strokeWeight,
					pixelAdjustedRect.y + pixelAdjustedRect.height - this._strokeWeight);

					// Each side appends four vertices, so its base index is read before adding
					// them. The background took indices 0 to 3, so the first side starts at 4.
					var m = vh.currentVertCount;

					//Left border
					//  x,  y
					//  x,              w
					//  x + w,          h - h
					//  x + w,          y + h
					AddVertex(vh, new Vector3(border.x, border.y), this._strokeColor, pixelAdjustedRect);
					AddVertex(vh, new Vector3(border.x, border.w), this._strokeColor, pixelAdjustedRect);
					AddVertex(vh, new Vector3(borderM.x, borderM.w), this._strokeColor, pixelAdjustedRect);
					AddVertex(vh, new Vector3(borderM.x, borderM.y), this._strokeColor, pixelAdjustedRect);

					// Each side is a trapezoid from the outer edge to the inset edge, so
					// neighbouring sides meet on the corner diagonals without overlap. A weight
					// above half the smaller side makes the inset edges cross.
					vh.AddTriangle(m, m + 1, m + 3);
					vh.AddTriangle(m + 1, m + 2, m + 3);

					m = vh.currentVertCount;

					//Top border
					//  x,              w
					//  z,              w
					//  z - w,          h - h
					//  x + w,          h - h
					AddVertex(vh, new Vector3(border.x, border.w), this._strokeColor, pixelAdjustedRect);
					AddVertex(vh, new Vector3(border.z, border.w), this._strokeColor, pixelAdjustedRect);
					AddVertex(vh, new Vector3(borderM.z, borderM.w), this._strokeColor, pixelAdjustedRect);
					AddVertex(vh, new Vector3(borderM.x, borderM.w), this._strokeColor, pixelAdjustedRect);

					vh.AddTriangle(m, m + 1, m + 3);
					vh.AddTriangle(m + 1, m + 2, m + 3);

					m = vh.currentVertCount;

					//Right border
					//  z,              w
					//  z,              y
					//  z - w,          y + h
					//  z - w,          h - h
					AddVertex(vh, new Vector3(border.z, border.w), this._strokeColor, pixelAdjustedRect);
					AddVertex(vh, new Vector3(border.z, border.y), this._strokeColor, pixelAdjustedRect);
					AddVertex(vh, new Vector3(borderM.z, borderM.y), this._strokeColor, pixelAdjustedRect);
					AddVertex(vh, new Vector3(borderM.z, borderM.w), this._strokeColor, pixelAdjustedRect);

					vh.AddTriangle(m, m + 1, m + 3);
					vh.AddTriangle(m + 1, m + 2, m + 3);

					m = vh.currentVertCount;

					//Bottom border
					//  z,              y
					//  x,              y
					//  x + w,          y + h
					//  z - w,          y + h
					AddVertex(vh, new Vector3(border.z, border.y), this._strokeColor, pixelAdjustedRect);
					AddVertex(vh, new Vector3(border.x, border.y), this._strokeColor, pixelAdjustedRect);
					AddVertex(vh, new Vector3(borderM.x, borderM.y), this._strokeColor, pixelAdjustedRect);
					AddVertex(vh, new Vector3(borderM.z, borderM.y), this._strokeColor, pixelAdjustedRect);

					vh.AddTriangle(m, m + 1, m + 3);
					vh.AddTriangle(m + 1, m + 2, m + 3);
				}
			}
		}
	}
}
