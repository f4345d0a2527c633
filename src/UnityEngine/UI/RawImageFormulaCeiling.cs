/*
 * Draws two bracket marks in the graphic's color at the top corners of its pixel-adjusted rect.
 * Each side gets a 2-unit-wide bar running the full height and an 8-unit-long, 2-unit-tall tab
 * along the top edge, four quads in all. Nothing is drawn when mainTexture is null or the rect has
 * zero width or height.
 */
namespace UnityEngine.UI
{
	public class RawImageFormulaCeiling : RawImageBase
	{
		protected RawImageFormulaCeiling()
		{
		}

		protected override void OnPopulateMesh(VertexHelper vh)
		{
			Texture texture = base.mainTexture;

			// Clearing is needed because the triangle indices below are hard-coded from 0 to 15.
			vh.Clear();

			if (texture != null)
			{
				//Pixel adjusted x and y
				var pixelAdjustedRect = base.GetPixelAdjustedRect();

				// If zero would break everything after. Some Unity object types may pass zero width/height and throw this exception.
				if (pixelAdjustedRect.width == 0.0F || pixelAdjustedRect.height == 0.0F)
				{
					return;
				}

				//Border is always scaled by 2 regardless.
				var borderY_2 = 2.0F;
				// borderY_2 serves as both the bar width along x and the tab height along y, and
				// borderX_2 as the tab length. With xMin 0 and yMax 20, the left bar spans x 0–2
				// over the full height and its tab spans x 0–8, y 18–20.
				var borderX_2 = 8.0F;

				// The trailing numbers count vertices from 1, so //1 is index 0 and //5 is index 4
				// in the AddTriangle calls.
				AddVertex(vh, new Vector3(pixelAdjustedRect.xMin, pixelAdjustedRect.yMin), color, pixelAdjustedRect);					//1
				AddVertex(vh, new Vector3(pixelAdjustedRect.xMin, pixelAdjustedRect.yMax), color, pixelAdjustedRect);					//2
				AddVertex(vh, new Vector3(pixelAdjustedRect.xMin + borderY_2, pixelAdjustedRect.yMax), color, pixelAdjustedRect);		//3
				AddVertex(vh, new Vector3(pixelAdjustedRect.xMin + borderY_2, pixelAdjustedRect.yMin), color, pixelAdjustedRect);		//4

				vh.AddTriangle(0, 1, 2);
				vh.AddTriangle(2, 3, 0);

				AddVertex(vh, new Vector3(pixelAdjustedRect.xMin, pixelAdjustedRect.yMax - borderY_2), color, pixelAdjustedRect);		//5
				AddVertex(vh, new Vector3(pixelAdjustedRect.xMin, pixelAdjustedRect.yMax), color, pixelAdjustedRect);					//6
				AddVertex(vh, new Vector3(pixelAdjustedRect.xMin + borderX_2, pixelAdjustedRect.yMax), color, pixelAdjustedRect);		//7
				AddVertex(vh, new Vector3(pixelAdjustedRect.xMin + borderX_2, pixelAdjustedRect.yMax - borderY_2), color, pixelAdjustedRect);		//8

				// The tab and the bar overlap in the 2 by 2 corner square.
				vh.AddTriangle(4, 5, 6);
				vh.AddTriangle(6, 7, 4);

				//Other side

				//Border is always scaled by 2 regardless.
				borderY_2 = 2.0F;
				// The same sizes are reassigned for the right side, so the two brackets mirror
				// each other.
				borderX_2 = 8.0F;

				// With xMax 100, the right bar spans x 98–100 and its tab spans x 92–100, y 18–20.
				AddVertex(vh, new Vector3(pixelAdjustedRect.xMax - borderY_2, pixelAdjustedRect.yMin), color, pixelAdjustedRect);		//9
				AddVertex(vh, new Vector3(pixelAdjustedRect.xMax - borderY_2, pixelAdjustedRect.yMax), color, pixelAdjustedRect);		//10
				AddVertex(vh, new Vector3(pixelAdjustedRect.xMax, pixelAdjustedRect.yMax), color, pixelAdjustedRect);					//11
				AddVertex(vh, new Vector3(pixelAdjustedRect.xMax, pixelAdjustedRect.yMin), color, pixelAdjustedRect);					//12

				vh.AddTriangle(8, 9, 10);
				vh.AddTriangle(10, 11, 8);

				AddVertex(vh, new Vector3(pixelAdjustedRect.xMax - borderX_2, pixelAdjustedRect.yMax - borderY_2), color, pixelAdjustedRect);		//13
				AddVertex(vh, new Vector3(pixelAdjustedRect.xMax - borderX_2, pixelAdjustedRect.yMax), color, pixelAdjustedRect);				//14
				AddVertex(vh, new Vector3(pixelAdjustedRect.xMax, pixelAdjustedRect.yMax), color, pixelAdjustedRect);							//15
				AddVertex(vh, new Vector3(pixelAdjustedRect.xMax, pixelAdjustedRect.yMax - borderY_2), color, pixelAdjustedRect);				//16

				vh.AddTriangle(12, 13, 14);
				vh.AddTriangle(14, 15, 12);
			}
		}
	}
}
