// Stand-in for Unity: UIVertex and VertexHelper, the mesh a Graphic builds in OnPopulateMesh: a list of vertices
// and a list of triangle indices. GetUIVertexStream expands the triangles into three vertices each.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public struct UIVertex
	{
		public Vector3 position;
		public Vector3 normal;
		public Vector4 tangent;
		public Color32 color;
		public Vector4 uv0, uv1, uv2, uv3;

		public static UIVertex simpleVert = new UIVertex
		{
			position = Vector3.zero, normal = new Vector3(0f, 0f, -1f), tangent = new Vector4(1f, 0f, 0f, -1f),
			color = new Color32(255, 255, 255, 255),
		};
	}
}

namespace UnityEngine.UI
{
	public class VertexHelper : IDisposable
	{
		internal readonly List<UIVertex> _verts = new List<UIVertex>();
		internal readonly List<int> _indices = new List<int>();

		public VertexHelper() { }

		public int currentVertCount => _verts.Count;

		public void Clear()
		{
			_verts.Clear();
			_indices.Clear();
		}

		public void Dispose() => Clear();

		public void AddVert(Vector3 position, Color32 color, Vector4 uv0, Vector4 uv1, Vector4 uv2, Vector4 uv3, Vector3 normal, Vector4 tangent)
			=> _verts.Add(new UIVertex { position = position, color = color, uv0 = uv0, uv1 = uv1, uv2 = uv2, uv3 = uv3, normal = normal, tangent = tangent });

		public void AddVert(Vector3 position, Color32 color, Vector4 uv0, Vector4 uv1, Vector3 normal, Vector4 tangent)
			=> AddVert(position, color, uv0, uv1, default, default, normal, tangent);

		public void AddVert(Vector3 position, Color32 color, Vector4 uv0)
			=> AddVert(position, color, uv0, default, UIVertex.simpleVert.normal, UIVertex.simpleVert.tangent);

		public void AddTriangle(int idx0, int idx1, int idx2)
		{
			_indices.Add(idx0);
			_indices.Add(idx1);
			_indices.Add(idx2);
		}

		public void AddUIVertexTriangleStream(List<UIVertex> verts)
		{
			if (verts == null) return;
			int start = currentVertCount;
			_verts.AddRange(verts);
			for (int i = 0; i < verts.Count; i++) _indices.Add(start + i);
		}

		public void GetUIVertexStream(List<UIVertex> stream)
		{
			stream.Clear();
			foreach (int i in _indices) stream.Add(_verts[i]);
		}
	}
}
