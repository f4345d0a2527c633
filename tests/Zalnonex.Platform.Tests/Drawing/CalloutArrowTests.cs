// A callout arrow reads its type, end types and points from its labels XML and draws them with LineWorks: the
// drawn mesh runs from the text to the arrow point, and the head types change its ends.
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using Zalnonex.Platform.Callouts;
using Zalnonex.Platform.Extensions;
using Zalnonex.Platform.TextField;

namespace Zalnonex.Platform.Tests.Drawing
{
	public class CalloutArrowTests
	{
		/// <summary>
		/// A mesh effect on the arrow's object is handed the arrow's mesh on rebuild. It copies the
		/// mesh as a triangle stream, three vertices per triangle.
		/// </summary>
		class MeshProbe : BaseMeshEffect
		{
			public readonly List<UIVertex> triangles = new List<UIVertex>();
			public override void ModifyMesh(VertexHelper vh) => vh.GetUIVertexStream(triangles);
			/// <summary>
			/// The bounds are the min and max of every vertex position. LINQ Min throws if nothing
			/// was drawn.
			/// </summary>
			public Rect bounds => Rect.MinMaxRect(triangles.Min(v => v.position.x), triangles.Min(v => v.position.y),
				triangles.Max(v => v.position.x), triangles.Max(v => v.position.y));
		}

		readonly XmlNode _theme;

		public CalloutArrowTests()
		{
			Host.Reset();
			_theme = XmlNodeExtensions.Create(Resources.Load<TextAsset>("modern_v2").text, false);
		}

		/// <summary>
		/// Builds canvas › callout (800 × 600) › text field "Label" plus the arrow. The labels XML
		/// puts the text at 0,0 and appends the test's attributes.
		/// </summary>
		MeshProbe Draw(string attributes)
		{
			var canvas = new GameObject("canvas");
			canvas.AddComponent<RectTransform>();
			canvas.AddComponent<Canvas>();
			var callout = new GameObject("callout");
			callout.transform.SetParent(canvas.transform, false);
			callout.AddComponent<RectTransform>().sizeDelta = new Vector2(800f, 600f);
			var text = new GameObject("text");
			text.transform.SetParent(callout.transform, false);
			TextFieldBase textField = text.AddComponent<TextFieldBase>();
			textField.text = "Label";
			var arrowObject = new GameObject("arrow");
			arrowObject.transform.SetParent(callout.transform, false);
			CalloutArrow arrow = arrowObject.AddComponent<CalloutArrow>();
			arrow.fullThemeXml = _theme;
			arrow.localThemeXml = _theme.SelectSingleNode("template_component/content/graphic/callouts/arrow");
			arrow.xml = XmlNodeExtensions.Create("<labels textX=\"0\" textY=\"0\" start_at_zero=\"true\" " + attributes + "/>", false);
			arrow.textFieldBaseComponent = textField;
			// The probe is added after the arrow is set up, so the next rebuild passes it the
			// finished mesh.
			MeshProbe probe = arrowObject.AddComponent<MeshProbe>();
			// Two frames let layout run and the dirty graphic rebuild.
			Host.RunFrames(2);
			return probe;
		}

		[Fact]
		public void StraightArrowRunsFromTheTextToItsPoint()
		{
			MeshProbe probe = Draw("type=\"straight\" arrowX=\"200\" arrowY=\"0\"");
			Rect bounds = probe.bounds;
			// The mesh spans from the text at x 0 to arrowX 200, checked to 0 decimal places.
			Assert.Equal(200f, bounds.width, 0);
			// arrowY is 0, so the arrow is horizontal and its head and line width stay under 20
			// units tall.
			Assert.True(bounds.height < 20f, bounds.ToString());
		}

		[Fact]
		public void EndTypesShapeTheEndsOfTheArrow()
		{
			// end_type "none" removes the head, so this should be the fewest triangles.
			int plain = Draw("type=\"straight\" arrowX=\"200\" arrowY=\"0\" end_type=\"none\"").triangles.Count;
			int withHead = Draw("type=\"straight\" arrowX=\"200\" arrowY=\"0\"").triangles.Count;
			// begin_type "dot" adds a shape at the start, on top of the default head at the end.
			int withHeadAndDot = Draw("type=\"straight\" arrowX=\"200\" arrowY=\"0\" begin_type=\"dot\"").triangles.Count;
			Assert.True(plain < withHead && withHead < withHeadAndDot, plain + " " + withHead + " " + withHeadAndDot);
		}
	}
}
