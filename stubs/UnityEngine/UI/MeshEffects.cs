// Stand-in for Unity: BaseMeshEffect (a component that changes its Graphic's mesh after OnPopulateMesh), Shadow
// (a copy of the mesh, offset by effectDistance and drawn first in effectColor) and Outline (four such copies at
// the diagonal offsets).
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	public abstract partial class BaseMeshEffect : UIBehaviour, IMeshModifier
	{
		protected BaseMeshEffect() { }

		protected Graphic graphic => GetComponent<Graphic>();

		protected override void OnEnable() { base.OnEnable(); graphic?.SetVerticesDirty(); }
		protected override void OnDisable() { graphic?.SetVerticesDirty(); base.OnDisable(); }
		protected override void OnDidApplyAnimationProperties() { graphic?.SetVerticesDirty(); base.OnDidApplyAnimationProperties(); }

		public abstract void ModifyMesh(VertexHelper vh);
	}

	public partial class Shadow : BaseMeshEffect
	{
		[SerializeField] Color m_EffectColor = new Color(0f, 0f, 0f, 0.5f);
		[SerializeField] Vector2 m_EffectDistance = new Vector2(1f, -1f);
		[SerializeField] bool m_UseGraphicAlpha = true;

		protected Shadow() { }

		public Color effectColor { get => m_EffectColor; set { m_EffectColor = value; graphic?.SetVerticesDirty(); } }
		/// <summary>
		/// Unlike Unity, which clamps each component to ±600 and returns early on an unchanged
		/// value, this stub stores the value as given and marks the graphic dirty every time.
		/// </summary>
		public Vector2 effectDistance { get => m_EffectDistance; set { m_EffectDistance = value; graphic?.SetVerticesDirty(); } }
		public bool useGraphicAlpha { get => m_UseGraphicAlpha; set { m_UseGraphicAlpha = value; graphic?.SetVerticesDirty(); } }

		// Copies the given vertices, moved by (x, y) and coloured with effectColor.
		protected List<UIVertex> ShadowOf(List<UIVertex> verts, float x, float y)
		{
			var copy = new List<UIVertex>(verts.Count);
			foreach (UIVertex v in verts)
			{
				UIVertex s = v;
				s.position = new Vector3(v.position.x + x, v.position.y + y, v.position.z);
				Color32 c = m_EffectColor;
				if (m_UseGraphicAlpha) c.a = (byte)(c.a * v.color.a / 255);
				s.color = c;
				copy.Add(s);
			}
			return copy;
		}

		public override void ModifyMesh(VertexHelper vh)
		{
			if (!IsActive()) return;
			var verts = new List<UIVertex>();
			vh.GetUIVertexStream(verts);
			var result = ShadowOf(verts, m_EffectDistance.x, m_EffectDistance.y);
			result.AddRange(verts);
			vh.Clear();
			vh.AddUIVertexTriangleStream(result);
		}
	}

	public partial class Outline : Shadow
	{
		protected Outline() { }

		public override void ModifyMesh(VertexHelper vh)
		{
			if (!IsActive()) return;
			var verts = new List<UIVertex>();
			vh.GetUIVertexStream(verts);
			float x = effectDistance.x, y = effectDistance.y;
			var result = ShadowOf(verts, x, y);
			result.AddRange(ShadowOf(verts, x, -y));
			result.AddRange(ShadowOf(verts, -x, y));
			result.AddRange(ShadowOf(verts, -x, -y));
			result.AddRange(verts);
			vh.Clear();
			vh.AddUIVertexTriangleStream(result);
		}
	}
}
