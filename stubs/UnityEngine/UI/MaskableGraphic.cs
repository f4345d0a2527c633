// Stand-in for Unity: MaskableGraphic, a Graphic that masks (Mask, RectMask2D) can clip. The frame's clipping
// pass (CanvasUpdateRegistry) culls a maskable graphic that lies wholly outside its RectMask2D rects and raises
// onCullStateChanged when that changes.
using UnityEngine.Events;

namespace UnityEngine.UI
{
	public abstract partial class MaskableGraphic : Graphic
	{
		public class CullStateChangedEvent : UnityEvent<bool> { }

		[SerializeField] bool m_Maskable = true;
		[SerializeField] CullStateChangedEvent m_OnCullStateChanged = new CullStateChangedEvent();

		protected MaskableGraphic() { }

		public CullStateChangedEvent onCullStateChanged { get => m_OnCullStateChanged; set => m_OnCullStateChanged = value; }

		public bool maskable
		{
			get => m_Maskable;
			set => m_Maskable = value;
		}

		// Sets the renderer's cull flag; on a change, tells the listeners and, when shown again, rebuilds.
		internal void SetCulled(bool cull)
		{
			if (canvasRenderer.cull == cull) return;
			canvasRenderer.cull = cull;
			m_OnCullStateChanged.Invoke(cull);
			if (!cull) { _vertsDirty = true; CanvasUpdateRegistry.RegisterGraphic(this); }
		}
	}
}
