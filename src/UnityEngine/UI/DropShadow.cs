/*
 * Adds a soft drop shadow to a UI graphic by drawing several faded, progressively spread copies of
 * its triangles under the original ones. ModifyMesh reads the mesh as a triangle vertex stream.
 * AddDropShadow rewrites that list with the shadow copies first and the original vertices last,
 * and the result is written back. Each property setter stores its value and asks the attached
 * graphic to rebuild its vertices, so a change shows on the next mesh pass.
 */
using UnityEngine;
using System.Collections.Generic;

namespace UnityEngine.UI
{
	public class DropShadow : BaseMeshEffect
	{
		[SerializeField] private Color		_effectColor		= new Color(0f, 0f, 0f, 0.5f);
		[SerializeField] private Vector2 	_effectDistance		= Vector2.zero;
		[SerializeField] private bool		_useGraphicAlpha	= true;
		[SerializeField] private int		_iterations			= 5;
		[SerializeField] private Vector2	_shadowSpread 		= Vector2.one;
		

		protected DropShadow()
		{}

		public Color effectColor
		{
			get { return _effectColor; }
			set	{
				_effectColor = value;
				SetVerticesDirty();
			}
		}

		public Vector2 effectDistance
		{
			get { return _effectDistance; }
			set
			{
				_effectDistance = value;
				SetVerticesDirty();
			}
		}

		public bool useGraphicAlpha
		{
			get { return _useGraphicAlpha; }
			set
			{
				_useGraphicAlpha = value;
				SetVerticesDirty();
			}
		}

		public Vector2 shadowSpread
		{
			get { return _shadowSpread; }
			set
			{
				_shadowSpread = value;
				SetVerticesDirty();
			}
		}
		
		
		public int iterations
		{
			get { return _iterations; }
			set
			{
				_iterations = value;
				SetVerticesDirty();
			}
		}
		
		private void SetVerticesDirty()
		{
			if (graphic != null)
				graphic.SetVerticesDirty();
		}

		/// <summary>
		/// Rebuilds verts as _iterations shadow copies followed by the untouched originals, so its
		/// length becomes Count * (_iterations + 1); with zero or fewer iterations only the
		/// originals remain.
		/// </summary>
		private void AddDropShadow(List<UIVertex> verts)
		{
			var neededCapacity = verts.Count;
			
			var vlist = new List<UIVertex>(verts); 
			verts.Clear();			
			for (int i = 0; i < _iterations; i++ )
			{				
				// The spread grows linearly per pass: with 5 iterations, pass 0 pushes vertices by
				// 0.2 of _shadowSpread and pass 4 by the full amount.
				float	iterScalar	= ((float)(i+1) / (float)_iterations);
				var		iterOffset 	= _shadowSpread * iterScalar;
				Color32 iterColor	= _effectColor;
				// The alpha is split across passes so that stacked copies roughly add back up to
				// it; for example, alpha 100 with 5 iterations gives 20 per copy.
				iterColor.a			= (byte)((float)iterColor.a / (float)_iterations);
				
					for (int j = 0; j < neededCapacity; j++)
					{
						var vert = vlist[j];
	
						Vector3 pos = vert.position;
						// Each vertex moves away from the local origin along its own sign, so the
						// copy grows outward around the pivot; a coordinate of exactly 0 stays
						// put.
						if (pos.x != 0f) pos.x += Mathf.Sign(pos.x) * iterOffset.x;
						if (pos.y != 0f) pos.y += Mathf.Sign(pos.y) * iterOffset.y;
						
						pos.x += _effectDistance.x;
						pos.y += _effectDistance.y;
						vert.position = pos;
						
						if (_useGraphicAlpha)
						{
							var tmpColor = iterColor;
							// The pass alpha is scaled by the vertex's own alpha in integer math:
							// 20 * 128 / 255 gives 10.
							tmpColor.a = (byte)((tmpColor.a * vert.color.a) / 255);
							vert.color = tmpColor;
						}
						else
						{
							vert.color = iterColor;
						}
						
						verts.Add(vert);
					}
			}
			
			// The originals go last so they render on top of every shadow copy.
			verts.AddRange(vlist);
		}
		
		public override void ModifyMesh(VertexHelper vh)
		{
			if (!IsActive())
				return;

			var verts = new List<UIVertex>();
			vh.GetUIVertexStream(verts);
						
			AddDropShadow(verts);
			
			// The old mesh is discarded and rebuilt from the triangle list, three vertices per
			// triangle.
			vh.Clear();
			vh.AddUIVertexTriangleStream(verts);
		}
	}
}
