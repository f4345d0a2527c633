namespace UnityEngine.UI
{
	/// <summary>
	/// Only a full-width strip at the top of the rect is drawn; the rest of the rect stays empty.
	/// </summary>
	public class RawImageFormulaBar : RawImageBase
	{
		protected RawImageFormulaBar()
		{
		}

		protected override void OnPopulateMesh(VertexHelper vh)
		{
			Texture texture = base.mainTexture;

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

				//Gets the bounds of the pixel adjusted rectangle
				var pixelAdjustedRectOffset = pixelAdjustedRect;

				//Bar thickness is always 2 regardless.
				var border = 2.0F;

				// The height is fixed, so on a rect under 2 units tall the bar reaches below yMin.
				AddVertex(vh, new Vector3(pixelAdjustedRectOffset.xMin, pixelAdjustedRectOffset.yMax - border), color, pixelAdjustedRect);
				AddVertex(vh, new Vector3(pixelAdjustedRectOffset.xMax, pixelAdjustedRectOffset.yMax - border), color, pixelAdjustedRect);
				AddVertex(vh, new Vector3(pixelAdjustedRectOffset.xMax, pixelAdjustedRectOffset.yMax), color, pixelAdjustedRect);
				AddVertex(vh, new Vector3(pixelAdjustedRectOffset.xMin, pixelAdjustedRectOffset.yMax), color, pixelAdjustedRect);

				vh.AddTriangle(0, 1, 2);
				vh.AddTriangle(2, 3, 0);
			}
		}
	}
}
