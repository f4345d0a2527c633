/*
 * Draws a pause symbol as two solid bars, each a quarter of the rect's width, against its left and
 * right edges. For a 40-wide rect the bars cover 0 to 10 and 30 to 40, leaving a half-width gap
 * between them.
 */
namespace UnityEngine.UI
{
	/// <summary>
	/// Raw image pause.
	/// </summary>
	public class RawImagePause : RawImageBase
	{
		#region Constructors
		
		protected RawImagePause()
		{
		}
		
		#endregion

		protected override void OnPopulateMesh (VertexHelper vh)
		{
			var tex = mainTexture;

			vh.Clear();
			
			if (tex)
			{
				var r1 = GetPixelAdjustedRect();

				if (r1.width == 0 || r1.height == 0)
				{
					return;
				}

				var squareWidth = r1.width * 0.25f;
				
				AddVertex(vh, new Vector3(r1.min.x, r1.min.y), color, r1);
				AddVertex(vh, new Vector3(r1.min.x, r1.max.y), color, r1);
				AddVertex(vh, new Vector3(r1.min.x + squareWidth, r1.max.y), color, r1);
				AddVertex(vh, new Vector3(r1.min.x + squareWidth, r1.min.y), color, r1);
				AddVertex(vh, new Vector3(r1.max.x - squareWidth, r1.min.y), color, r1);
				AddVertex(vh, new Vector3(r1.max.x - squareWidth, r1.max.y), color, r1);
				AddVertex(vh, new Vector3(r1.max.x, r1.max.y), color, r1);
				AddVertex(vh, new Vector3(r1.max.x, r1.min.y), color, r1);
				
				// Indices 0 to 7 refer to the eight vertices just added, which is valid because
				// the helper was cleared first; each bar uses two triangles.
				vh.AddTriangle (0, 1, 2);
				vh.AddTriangle (2, 3, 0);
				vh.AddTriangle (4, 5, 6);
				vh.AddTriangle (6, 7, 4);
			}
		}
	}
}
