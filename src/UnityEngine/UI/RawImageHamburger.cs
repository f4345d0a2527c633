/*
 * Draws a three-line menu icon as a mesh. When a main texture exists and the pixel-adjusted rect
 * is non-empty, it adds three horizontal 2-unit lines across the full width: one at the bottom,
 * one at the vertical middle and one at the top.
 */
namespace UnityEngine.UI
{
	/// <summary>
	/// RawImageHamburger, since one does not exist...mmmm
	/// </summary>
	public class RawImageHamburger : RawImageBase
	{
		#region Constructors
		
		protected RawImageHamburger()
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

				// The bottom and top lines sit one unit in from the rect's edges, so a 20-high
				// rect starting at y=0 gets lines at y=1, 10 and 19.
				var point1a = new Vector2(r4.min.x, r4.min.y + 1);
				var point1b = new Vector2(r4.min.x + r4.width, r4.min.y + 1);
				
				var point2a = new Vector2(r4.min.x, r4.min.y + (r4.height * 0.5f));
				var point2b = new Vector2(r4.min.x + r4.width, r4.min.y + (r4.height * 0.5f));
				
				var point3a = new Vector2(r4.min.x, r4.min.y + r4.height - 1);
				var point3b = new Vector2(r4.min.x + r4.width, r4.min.y + r4.height - 1);

				AddLine(vh, point1a, point1b, 2f, color, r4);
				AddLine(vh, point2a, point2b, 2f, color, r4);
				AddLine(vh, point3a, point3b, 2f, color, r4);
			}
		}
		#endregion
	}
}
