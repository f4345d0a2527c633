/*
 * Draws an I-beam mesh: horizontal 2-unit lines along the bottom and top edges, each one unit
 * inside the rect, joined by a vertical line through the horizontal centre; nothing is drawn
 * without a main texture or for an empty rect.
 */
namespace UnityEngine.UI
{
	/// <summary>
	/// Raw image ibeam.
	/// </summary>
	public class RawImageIBeam : RawImageBase
	{
		#region Constructors
		
		protected RawImageIBeam()
		{
		}
		
		#endregion
		
		#region Event Handlers
		
		/// <summary>
		/// Paint the specified RawImageBase mesh.
		/// </summary>
		protected override void OnPopulateMesh (VertexHelper vh)
		{
			var tex = mainTexture;

			vh.Clear();
			
			if (tex)
			{
				var r4 = GetPixelAdjustedRect();

				if (r4.width == 0 || r4.height == 0)
				{
					return;
				}

				AddLine(vh, new Vector2(r4.min.x, r4.min.y + 1), new Vector2(r4.max.x, r4.min.y + 1), 2f, color, r4);
				AddLine(vh, new Vector2(r4.min.x, r4.max.y - 1), new Vector2(r4.max.x, r4.max.y - 1), 2f, color, r4);
				// The stem runs from min.y+1 to max.y-1, the same heights as the two bars, so it
				// meets both.
				AddLine(vh, new Vector2(r4.center.x, r4.min.y + 1), new Vector2(r4.center.x, r4.max.y - 1), 2f, color, r4);
			}
		}
		#endregion
	}
}
