// Stand-in for Unity: Image, a Graphic that shows a sprite (simple type: the sprite's part of its texture over the
// rect). Its preferred layout size is the sprite's size in canvas units.
namespace UnityEngine.UI
{
	public partial class Image : MaskableGraphic, ILayoutElement
	{
		[SerializeField] Sprite m_Sprite;

		protected Image() { }

		public Sprite sprite
		{
			get => m_Sprite;
			set { if (m_Sprite == value) return; m_Sprite = value; SetAllDirty(); }
		}

		public override Texture mainTexture
		{
			get
			{
				if (m_Sprite != null && m_Sprite.texture != null) return m_Sprite.texture;
				if (material != null && material.mainTexture != null) return material.mainTexture;
				return Texture2D.whiteTexture;
			}
		}

		public float pixelsPerUnit
		{
			get
			{
				float spritePpu = m_Sprite != null ? m_Sprite.pixelsPerUnit : 100f;
				Canvas c = canvas;
				return spritePpu / (c != null ? c.referencePixelsPerUnit : 100f);
			}
		}

		public override void SetNativeSize()
		{
			if (m_Sprite == null) return;
			rectTransform.anchorMax = rectTransform.anchorMin;
			rectTransform.sizeDelta = m_Sprite.rect.size / pixelsPerUnit;
			SetAllDirty();
		}

		/// <summary>
		/// Every sprite is drawn here as one quad stretched over the rect, showing its part of the
		/// texture. Unity also takes into account the image type (sliced, tiled, filled),
		/// preserveAspect and the sprite's padding.
		/// </summary>
		protected override void OnPopulateMesh(VertexHelper vh)
		{
			if (m_Sprite == null || m_Sprite.texture == null) { base.OnPopulateMesh(vh); return; }
			Rect r = GetPixelAdjustedRect(), s = m_Sprite.rect;
			float w = m_Sprite.texture.width, h = m_Sprite.texture.height;
			Vector2 uvMin = new Vector2(s.xMin / w, s.yMin / h), uvMax = new Vector2(s.xMax / w, s.yMax / h);
			Color32 c = color;
			vh.Clear();
			vh.AddVert(new Vector3(r.xMin, r.yMin), c, new Vector2(uvMin.x, uvMin.y));
			vh.AddVert(new Vector3(r.xMin, r.yMax), c, new Vector2(uvMin.x, uvMax.y));
			vh.AddVert(new Vector3(r.xMax, r.yMax), c, new Vector2(uvMax.x, uvMax.y));
			vh.AddVert(new Vector3(r.xMax, r.yMin), c, new Vector2(uvMax.x, uvMin.y));
			vh.AddTriangle(0, 1, 2);
			vh.AddTriangle(2, 3, 0);
		}

		public virtual void CalculateLayoutInputHorizontal() { }
		public virtual void CalculateLayoutInputVertical() { }
		public virtual float minWidth => 0f;
		public virtual float preferredWidth => m_Sprite == null ? 0f : m_Sprite.rect.width / pixelsPerUnit;
		public virtual float flexibleWidth => -1f;
		public virtual float minHeight => 0f;
		public virtual float preferredHeight => m_Sprite == null ? 0f : m_Sprite.rect.height / pixelsPerUnit;
		public virtual float flexibleHeight => -1f;
		public virtual int layoutPriority => 0;

		internal override string Describe() => m_Sprite != null ? m_Sprite.name : "";
	}
}
