/*
 * Draws a ring crossed by a diagonal bar. A first pass builds the ring as a strip of vertex pairs
 * all the way around the circle. A second pass adds two short arcs on the ring's smaller radius,
 * opposite each other, and fills the band between them to form the bar. The segments property sets
 * how many angular steps the circle uses and marks the mesh for rebuild.
 */
namespace UnityEngine.UI
{
	/// <summary>
	/// Raw image not symbol.
	/// </summary>
	public class RawImageNotSymbol : RawImageBase
	{
		#region Private Variables
		
		[SerializeField]
		private int _segments = 360;
		
		#endregion
		
		#region Constructors
		
		protected RawImageNotSymbol()
		{
		}
		
		#endregion
		
		#region Public Properties
		
		public int segments
		{
			get { return _segments; }
			set { _segments = value; SetVerticesDirty(); }
		}
		
		#endregion

		protected override void OnPopulateMesh (VertexHelper vh)
		{
			var tex = mainTexture;

			vh.Clear();
			
			if (tex)
			{
				var r2 = GetPixelAdjustedRect();

				if (r2.width == 0 || r2.height == 0)
				{
					return;
				}

				// Similar to a circle, I just want 25% of it excluded from the middle
				float segments = _segments;
				var smallestSide = Mathf.Min (r2.width, r2.height);
				// With a smallest side of 100, the bar thickness is 100*0.5*0.8*0.25 = 10,
				// outerRadius is 40 and innerRadius is 50, so the ring covers radii 40 to 50.
				var crossbarThickness = smallestSide * 0.5f * 0.8f * 0.25f;
				var outerRadius = smallestSide * 0.5f - crossbarThickness;
				var innerRadius = smallestSide * 0.5f;
				int index;

				// First iteration of a circle with vertices and triangles
				for( index = 0; index < segments + 1; ++index)
				{
					// segments is a float copy here, so index/segments is a float fraction of the
					// full turn.
					var radialValue = Mathf.PI * 2f * (index / segments);
					var x = Mathf.Cos( radialValue );
					var y = Mathf.Sin( radialValue );

					AddVertex(vh, new Vector3(r2.center.x + innerRadius * x, r2.center.y + innerRadius * y), color, r2);
					AddVertex(vh, new Vector3(r2.center.x + outerRadius * x, r2.center.y + outerRadius * y), color, r2);
				}
				
				// Indices start at 0 because vh was cleared above. Each step joins pair k (index,
				// index+1) to the next pair with two triangles, and the last pair repeats the
				// first angle, which closes the ring.
				for( index = 0; index < segments * 2; index += 2)
				{
					vh.AddTriangle( index, index + 1, index + 2);
					vh.AddTriangle( index + 1, index + 3, index + 2);
				}

				// The second portion of the circle is used as the arc in the angle, and to overlap the "pac man" wedge
				var secondIndex = vh.currentVertCount;
				// With segments 360 and outerRadius 40, asin(10/80)*2 is about 14.4 degrees,
				// giving 14 wedge steps. startIndex is then 135-7 = 128, so the arcs span steps
				// 128 to 142 and 308 to 322, centred on 135 and 315 degrees.
				var numWedgeVertices = (int)((Mathf.Asin(crossbarThickness/(2 * outerRadius)))* 2f * Mathf.Rad2Deg * (segments/360f));
				var startIndex = (int)((segments * 0.375f)) - (int)(numWedgeVertices * 0.5f);
				var index1 = startIndex;
				var index2 = startIndex + numWedgeVertices;
				var index3 = startIndex + (int)(segments * 0.5f);
				var index4 = startIndex + (int)(segments * 0.5f) + numWedgeVertices;

				for (var i = index1; i < index2 + 1; ++i)
				{
					var radialValue = Mathf.PI * 2f * (i / segments);
					var x = Mathf.Cos( radialValue );
					var y = Mathf.Sin( radialValue );

					AddVertex(vh, new Vector3(r2.center.x + outerRadius * x, r2.center.y + outerRadius * y), color, r2);
				}

				for (var i = index3; i < index4 + 1; ++i)
				{
					var radialValue = Mathf.PI * 2f * (i / segments);
					var x = Mathf.Cos( radialValue );
					var y = Mathf.Sin( radialValue );

					AddVertex(vh, new Vector3(r2.center.x + outerRadius * x, r2.center.y + outerRadius * y), color, r2);
				}


				for (var i = 0; i < numWedgeVertices; ++i)
				{
					// Each vertex of the first arc is paired with vertices counted backward from
					// offset 2*numWedgeVertices, so each strip runs across the centre to the
					// opposite arc.
					vh.AddTriangle( secondIndex + i, secondIndex + i + 1, secondIndex + (numWedgeVertices * 2) - i);
					vh.AddTriangle( secondIndex + (numWedgeVertices * 2) - i, secondIndex + i + 1, secondIndex + (numWedgeVertices * 2) - i - 1);
				}
			}
		}
	}
}
