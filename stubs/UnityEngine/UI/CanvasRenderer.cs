// Stand-in for Unity: CanvasRenderer, which holds what a Graphic gives the canvas to draw: its mesh (vertices and
// triangle indices, kept as data) and the cull flag.
using System.Collections.Generic;
using UnityEngine.UI;

namespace UnityEngine
{
	public sealed partial class CanvasRenderer : Component
	{
		internal readonly List<UIVertex> _vertices = new List<UIVertex>();
		internal readonly List<int> _indices = new List<int>();

		public bool cull { get; set; }

		public void Clear()
		{
			_vertices.Clear();
			_indices.Clear();
		}

		internal void SetGeometry(VertexHelper vh)
		{
			Clear();
			_vertices.AddRange(vh._verts);
			_indices.AddRange(vh._indices);
		}
	}
}
