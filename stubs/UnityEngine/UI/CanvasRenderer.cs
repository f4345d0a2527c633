// Stand-in for Unity: CanvasRenderer, which holds what a Graphic gives the canvas to draw: its mesh (vertices and
// triangle indices, kept as data), materials, texture, a tint colour (CrossFade*) and the cull flag.
using System.Collections.Generic;
using UnityEngine.UI;

namespace UnityEngine
{
	public sealed partial class CanvasRenderer : Component
	{
		Color _color = Color.white;
		Material[] _materials = new Material[1];
		Texture _texture;
		internal readonly List<UIVertex> _vertices = new List<UIVertex>();
		internal readonly List<int> _indices = new List<int>();

		public bool cull { get; set; }

		public void SetColor(Color color) => _color = color;
		public Color GetColor() => _color;
		public void SetAlpha(float alpha) => _color.a = alpha;

		public int materialCount
		{
			get => _materials.Length;
			set { if (value != _materials.Length) System.Array.Resize(ref _materials, value < 0 ? 0 : value); }
		}
		public void SetMaterial(Material material, int index)
		{
			if (index >= _materials.Length) materialCount = index + 1;
			_materials[index] = material;
		}
		public void SetTexture(Texture texture) => _texture = texture;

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
