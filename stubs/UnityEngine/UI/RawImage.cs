// Stand-in for Unity: RawImage, a Graphic that shows a texture (or the material's, or white) over its rect with
// the uvRect's part of the texture.
namespace UnityEngine.UI
{
	public partial class RawImage : MaskableGraphic
	{
		[SerializeField] Texture m_Texture;
		[SerializeField] Rect m_UVRect = new Rect(0f, 0f, 1f, 1f);

		protected RawImage() { }

		public Texture texture
		{
			get => m_Texture;
			set { if (m_Texture == value) return; m_Texture = value; SetVerticesDirty(); }
		}

		public Rect uvRect
		{
			get => m_UVRect;
			set { if (m_UVRect == value) return; m_UVRect = value; SetVerticesDirty(); }
		}

		public override Texture mainTexture
		{
			get
			{
				if (m_Texture != null) return m_Texture;
				if (material != null && material.mainTexture != null) return material.mainTexture;
				return Texture2D.whiteTexture;
			}
		}

		public override void SetNativeSize()
		{
			Texture tex = mainTexture;
			if (tex == null) return;
			rectTransform.anchorMax = rectTransform.anchorMin;
			// Unlike Unity, which rounds both sizes to whole pixels, this stub keeps fractions: a
			// 100-wide texture with uvRect width 0.333 gets 33.3 here, not 33.
			rectTransform.sizeDelta = new Vector2(tex.width * m_UVRect.width, tex.height * m_UVRect.height);
		}

		protected override void OnPopulateMesh(VertexHelper vh)
		{
			vh.Clear();
			if (mainTexture == null) return;
			Rect r = GetPixelAdjustedRect(), uv = m_UVRect;
			Color32 c = color;
			vh.AddVert(new Vector3(r.xMin, r.yMin), c, new Vector2(uv.xMin, uv.yMin));
			vh.AddVert(new Vector3(r.xMin, r.yMax), c, new Vector2(uv.xMin, uv.yMax));
			vh.AddVert(new Vector3(r.xMax, r.yMax), c, new Vector2(uv.xMax, uv.yMax));
			vh.AddVert(new Vector3(r.xMax, r.yMin), c, new Vector2(uv.xMax, uv.yMin));
			vh.AddTriangle(0, 1, 2);
			vh.AddTriangle(2, 3, 0);
		}

		internal override string Describe() => m_Texture != null ? m_Texture.name : "";
	}
}
