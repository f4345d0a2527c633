// Stand-in for Unity: the canvas update loop. Each frame after LateUpdate (Host.afterLateUpdate), and on
// Canvas.ForceUpdateCanvases: root canvases follow the screen, the layouts marked dirty are rebuilt
// (LayoutRebuilder), RectMask2D culling is worked out, then every graphic marked dirty rebuilds its mesh.
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace UnityEngine.UI
{
	internal static class CanvasUpdateRegistry
	{
		static readonly List<Graphic> s_graphics = new List<Graphic>();
		static readonly HashSet<Graphic> s_queued = new HashSet<Graphic>();
		static bool s_rebuildingLayout, s_rebuildingGraphics;

#pragma warning disable CA2255 // the stand-in hooks itself into Host when the assembly loads
		[ModuleInitializer]
#pragma warning restore CA2255
		internal static void Hook()
		{
			Host.afterLateUpdate += PerformUpdate;
			Host.onReset += Reset;
		}

		public static bool IsRebuildingLayout() => s_rebuildingLayout;

		internal static void RegisterGraphic(Graphic g)
		{
			if (s_queued.Add(g)) s_graphics.Add(g);
		}

		internal static void UnregisterGraphic(Graphic g)
		{
			if (s_queued.Remove(g)) s_graphics.Remove(g);
		}

		

		internal static void PerformUpdate()
		{
			if (s_rebuildingLayout || s_rebuildingGraphics) return;
			Canvas.UpdateRootRects();
			s_rebuildingLayout = true;
			try { LayoutRebuilder.RebuildPending(); }
			finally { s_rebuildingLayout = false; }
			Clipping.Perform();
			s_rebuildingGraphics = true;
			try
			{
				for (int pass = 0; pass < 4 && s_graphics.Count > 0; pass++)
				{
					Graphic[] graphics = s_graphics.ToArray();
					s_graphics.Clear();
					s_queued.Clear();
					foreach (Graphic g in graphics)
						if (g != null && g.IsActive()) Host.Call(() => g.Rebuild(CanvasUpdate.PreRender));
					foreach (Graphic g in graphics)
						if (g != null) Host.Call(g.GraphicUpdateComplete);
				}
			}
			finally { s_rebuildingGraphics = false; }
		}

		static void Reset()
		{
			s_graphics.Clear();
			s_queued.Clear();
			s_rebuildingLayout = s_rebuildingGraphics = false;
			LayoutRebuilder.Reset();
			Clipping.Reset();
			RectMask2D.s_enabled.Clear();
			Canvas.s_enabled.Clear();
		}
	}
}
