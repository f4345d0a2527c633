// The project's shapes fill their meshes from their settings when the stand-in rebuilds dirty graphics at the end
// of a frame; a mesh effect on the same object receives that mesh, as Unity's mesh modifiers do.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Zalnonex.Platform.Tests.Drawing
{
	public class ShapeTests
	{
		class MeshProbe : BaseMeshEffect
		{
			/// <summary>
			/// Filled from the mesh handed over on each rebuild, three vertices per triangle,
			/// replacing the previous contents.
			/// </summary>
			public readonly List<UIVertex> triangles = new List<UIVertex>();
			public override void ModifyMesh(VertexHelper vh) => vh.GetUIVertexStream(triangles);
			/// <summary>
			/// Distinct vertex positions, in the order they are first met in the stream.
			/// </summary>
			public List<Vector2> corners => triangles.Select(v => (Vector2)v.position).Distinct().ToList();
		}

		public ShapeTests() => Host.Reset();

		/// <summary>
		/// The RectTransform is added first so the shape is sized from the start. The probe is
		/// added after the shape, so it receives the shape's mesh.
		/// </summary>
		static T Make<T>(Vector2 size, out MeshProbe probe) where T : Graphic
		{
			var go = new GameObject(typeof(T).Name);
			go.AddComponent<RectTransform>().sizeDelta = size;
			T shape = go.AddComponent<T>();
			probe = go.AddComponent<MeshProbe>();
			return shape;
		}

		[Fact]
		public void ArrowHeadIsOneTrianglePointingItsDirectionInItsColour()
		{
			RawImageArrow arrow = Make<RawImageArrow>(new Vector2(100f, 50f), out MeshProbe probe);
			arrow.type = RawImageArrow.ArrowType.Head;
			arrow.direction = RawImageArrow.ArrowDirection.Right;
			arrow.color = new Color(1f, 0f, 0f);
			Host.Frame();

			// Three vertices make exactly one triangle.
			Assert.Equal(3, probe.triangles.Count);
			// A 100 × 50 rect centred on its pivot spans ±50 by ±25. Pointing right puts the base
			// on the left edge and the tip at the middle of the right edge.
			Assert.Equal(new[] { new Vector2(-50f, -25f), new Vector2(-50f, 25f), new Vector2(50f, 0f) }, probe.corners);
			// Red (1, 0, 0) becomes Color32 (255, 0, 0, 255) on every vertex.
			Assert.All(probe.triangles, v => Assert.Equal(new Color32(255, 0, 0, 255), v.color));

			arrow.direction = RawImageArrow.ArrowDirection.Up;
			Host.Frame();
			// Pointing up moves the tip to the middle of the top edge, (0, 25).
			Assert.Contains(new Vector2(0f, 25f), probe.corners);
			Assert.DoesNotContain(new Vector2(50f, 0f), probe.corners);
		}

		[Fact]
		public void FullArrowAddsAShaftAsThickAsItsFactor()
		{
			RawImageArrow arrow = Make<RawImageArrow>(new Vector2(100f, 40f), out MeshProbe probe);
			arrow.type = RawImageArrow.ArrowType.Full;
			arrow.direction = RawImageArrow.ArrowDirection.Left;
			arrow.shaftThicknessFactor = 0.5f;
			Host.Frame();

			// Nine vertices: three for the head and six for a shaft of two triangles.
			Assert.Equal(9, probe.triangles.Count); // head and a two-triangle shaft
			Assert.Contains(new Vector2(-50f, 0f), probe.corners);
			// A factor of 0.5 of the 40 height makes the shaft 20 thick, so its far end at x 50
			// spans y −10 to 10.
			Assert.Equal(new[] { -10f, 10f }, probe.corners.Where(p => p.x == 50f).Select(p => p.y).OrderBy(y => y));
		}

		[Fact]
		public void RoundedRectangleStaysInsideItsRectAndCutsItsCorners()
		{
			RawImageRounded rounded = Make<RawImageRounded>(new Vector2(200f, 100f), out MeshProbe probe);
			rounded.strokeType = RawImageRounded.StrokeType.None;
			// Radius 0 leaves a plain rectangle, whose top-left corner is (−100, 50) for a 200 ×
			// 100 rect.
			rounded.radius = 0f;
			Host.Frame();
			Assert.Contains(new Vector2(-100f, 50f), probe.corners);
			int squareVertices = probe.corners.Count;

			rounded.radius = 20f;
			Host.Frame();
			Assert.DoesNotContain(new Vector2(-100f, 50f), probe.corners);
			// A radius of 20 cuts each corner with extra arc vertices, so the corner point goes
			// and the vertex count rises.
			Assert.True(probe.corners.Count > squareVertices);
			// Every vertex must stay within the rect's ±100 by ±50, with 0.01 of slack.
			Assert.All(probe.corners, p => Assert.True(Mathf.Abs(p.x) <= 100.01f && Mathf.Abs(p.y) <= 50.01f));
		}
	}
}
