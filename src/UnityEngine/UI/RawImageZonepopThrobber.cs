/*
 * Draws a circular loading indicator: a faint ellipse at full radius, a smaller one at 40 percent
 * radius in full color, an outline whose radius follows throbPercent, and optionally a fan whose
 * alpha ramps form rotating arms. Setting spinPercent or throbPercent clamps the value to 0..1 and
 * marks the vertices dirty, so OnPopulateMesh reruns. Setting showSpin only stores the flag, so it
 * takes effect on the next rebuild.
 */
using UnityEngine;

namespace UnityEngine.UI
{
	public class RawImageZonepopThrobber : RawImageBase
	{
		const int					NUMBER_OF_SPINNER_ARMS	= 3;
		const int					OUTLINE_THICKNESS		= 1;

		bool						_showSpin;
		float						_spinPercent;
		float						_throbPercent;
		
		protected RawImageZonepopThrobber()
			: base()
		{
			_throbPercent = 0.0f;
		}
		
		
		public bool showSpin
		{
			set
			{
				_showSpin = value;
			}
			
		}
		
		public float spinPercent
		{
			set
			{
				_spinPercent = Mathf.Clamp01(value);
				SetVerticesDirty();
			}
		}

		
		public float throbPercent
		{
			set
			{
				_throbPercent = Mathf.Clamp01(value);
				SetVerticesDirty();
			}
		}
		
		
		protected override void OnPopulateMesh(VertexHelper vh)
		{
			var texture = mainTexture;
			vh.Clear();

			if (texture != null)
			{
				var r = GetPixelAdjustedRect();
				if (r.width == 0f || r.height == 0f)
					return;
				

				// Both radii use the smaller half-dimension, so the shape stays circular and fits
				// the rect; a 200x100 rect gives 50 for each.
				float xr = Mathf.Min(r.width * 0.5f,  r.height * 0.5f);
				float yr = Mathf.Min(r.width * 0.5f,  r.height * 0.5f);
				
				Color faded = color;
				// Only the alpha is replaced, so the backdrop keeps the graphic's hue.
				faded.a = 0.25f;
				AddEllipse(vh, xr, yr, faded, faded, r);
				
				AddEllipse(vh, (xr * 0.4f), (yr * 0.4f), color, color, r);
			
				AddEllipseOutline(vh, (xr * _throbPercent), (yr * _throbPercent), 1, color, r);
				
				if (_showSpin == true)
					AddSpin(vh, xr, yr, _spinPercent, color, r);			
			}
			
		}
		
		
		/// <summary>
		/// Emits a fan of wedges around the rect's center, three vertices per loop step, then
		/// indexes them in triples as triangles.
		/// </summary>
		private void AddSpin(VertexHelper vh, float xRadius, float yRadius, float spinPercent, Color32 color, Rect r)
		{			
			
			// The first index of this call is recorded so that triangle indices refer only to the
			// vertices added here, after the ellipses.
			int start_index = vh.currentVertCount;
			Vector2 n = new Vector2(r.center.x, r.center.y);
			
			int segments = NumberOfSegmentsForSmoothCircle(Mathf.Max(xRadius, yRadius));
			for(int i = 0; i < segments+1; i++) //+1 so we can take the first point and the last point for each position
			{
				float progress0 = (float)((float)i / (float)segments);
				float progress1 = (float)((float)(i + 1) / (float)segments);
				
				float angle0	= Mathf.Lerp (0.0f, Mathf.PI * 2.0f, progress0);
				float horzScalar0 = Mathf.Cos (angle0);
				float vertScalar0 = Mathf.Sin (angle0);

				float angle1		= Mathf.Lerp (0.0f, Mathf.PI * 2.0f, progress1);
				float horzScalar1 	= Mathf.Cos (angle1);
				float vertScalar1 	= Mathf.Sin (angle1);
				
				Color c = color;
				
				// The progress is shifted by spinPercent and wrapped to 0..1, tripled, and then
				// wrapped by 3 and by 1, so the alpha climbs from 0 to 1 three times around the
				// circle; progress 0.5 with spin 0.1 gives 1.8 and then alpha 0.8.
				float	tmp = (progress0 + spinPercent) % 1.0f * NUMBER_OF_SPINNER_ARMS % NUMBER_OF_SPINNER_ARMS;
				c.a = Mathf.Lerp(0.0f, 1.0f, tmp % 1.0f);

				// Each wedge gets its own center vertex with that wedge's alpha, so neighbouring
				// wedges do not blend their colors.
				AddVertex(vh, n, c, r);				
				
				 
				var xpos0 = n + new Vector2(xRadius * horzScalar0, yRadius * vertScalar0);
				AddVertex(vh, xpos0, c, r);


				var xpos1 = n + new Vector2(xRadius * horzScalar1, yRadius * vertScalar1);
				AddVertex(vh, xpos1, c, r);
				
			}		
			
			for (int i = start_index; i < (start_index + segments * 3); i+=3)
			{
				vh.AddTriangle(i, i + 1, i + 2);
			}
			
		}
		

	}
}
