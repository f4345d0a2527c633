namespace UnityEngine.UI
{
	/// <summary>
	/// Draws a fixed 6x6 square centred horizontally and touching the top of the rect. Its size
	/// does not follow the rect.
	/// </summary>
	public class RawImageFormulaDot : RawImageBase
	{
		protected RawImageFormulaDot()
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

				//Area of the dot is 6x6
				var dotDimensions = 6.0f;

				// On a rect smaller than 6 units the dot extends past the rect's edges.
				AddVertex(vh, new Vector3(pixelAdjustedRect.center.x - dotDimensions * 0.5f, pixelAdjustedRect.yMax - dotDimensions), color, pixelAdjustedRect);
				AddVertex(vh, new Vector3(pixelAdjustedRect.center.x + dotDimensions * 0.5f, pixelAdjustedRect.yMax - dotDimensions), color, pixelAdjustedRect);
				AddVertex(vh, new Vector3(pixelAdjustedRect.center.x + dotDimensions * 0.5f, pixelAdjustedRect.yMax), color, pixelAdjustedRect);
				AddVertex(vh, new Vector3(pixelAdjustedRect.center.x - dotDimensions * 0.5f, pixelAdjustedRect.yMax), color, pixelAdjustedRect);

				vh.AddTriangle(0, 1, 2);
				vh.AddTriangle(2, 3, 0);
			}
		}
	}
}
