// Stand-in for the LineWorks vector library (not its code): LW_SVGParser imports an SVG file into the scene
// as a root GameObject named after the file (without extension) holding an LW_Canvas, as the program expects
// (it looks the object up by that name). Read with System.Xml: the svg element's viewBox, width and height;
// g, rect, circle, ellipse, line, polyline, polygon and path (M L H V C S Q T Z, absolute and relative; an
// arc A is drawn as a straight line to its end point); paint from the fill, stroke, stroke-width, fill-rule
// and opacity attributes or a style attribute, inherited through groups, colours as #rgb, #rrggbb, rgb() or a
// basic name. Transforms, gradients, text and images are not read. A file that cannot be read is logged as an
// error and nothing is created (null is returned).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text.RegularExpressions;
using System.Xml;
using UnityEngine;

namespace LineWorks
{
	public static class LW_SVGParser
	{
		public static LW_Canvas ImportSVGFromPath(string path)
		{
			var document = new XmlDocument();
			try
			{
				using (XmlReader reader = XmlReader.Create(path, new XmlReaderSettings { DtdProcessing = DtdProcessing.Ignore, XmlResolver = null }))
					document.Load(reader);
				if (document.DocumentElement == null || document.DocumentElement.LocalName != "svg") throw new InvalidDataException("the root element is not <svg>");
			}
			catch (Exception e)
			{
				Debug.LogError("LW_SVGParser: cannot import \"" + path + "\": " + e.Message);
				return null;
			}
			XmlElement svg = document.DocumentElement;
			float width = Length(svg, "width"), height = Length(svg, "height");
			float[] box = Numbers(svg.GetAttribute("viewBox"));
			Rect viewBox = box.Length == 4 ? new Rect(box[0], box[1], box[2], box[3]) : new Rect(0f, 0f, width, height);
			if (width <= 0f) width = viewBox.width;
			if (height <= 0f) height = viewBox.height;

			var gameObject = new GameObject(Path.GetFileNameWithoutExtension(path));
			gameObject.AddComponent<RectTransform>().sizeDelta = new Vector2(width, height);
			LW_Canvas canvas = gameObject.AddComponent<LW_Canvas>();
			canvas.viewBox = viewBox;
			// SVG's y axis points down from the view box's corner; the canvas's points up from its centre.
			var root = ScriptableObject.CreateInstance<LW_Group>();
			root.scale = new Vector3(1f, -1f, 1f);
			root.position = new Vector3(-viewBox.center.x, viewBox.center.y, 0f);
			canvas.graphic.Add(root);
			ReadChildren(svg, new Dictionary<string, string>(), root);
			return canvas;
		}

		static void ReadChildren(XmlElement parent, Dictionary<string, string> inherited, LW_Group group)
		{
			foreach (XmlNode node in parent.ChildNodes)
			{
				if (!(node is XmlElement element)) continue;
				var paint = new Dictionary<string, string>(inherited);
				foreach (string name in new[] { "fill", "stroke", "stroke-width", "fill-rule", "fill-opacity", "stroke-opacity", "opacity" })
					if (element.HasAttribute(name)) paint[name] = element.GetAttribute(name).Trim();
				foreach (string declaration in element.GetAttribute("style").Split(';'))
				{
					int colon = declaration.IndexOf(':');
					if (colon > 0) paint[declaration.Substring(0, colon).Trim()] = declaration.Substring(colon + 1).Trim();
				}
				if (element.LocalName == "g") { ReadChildren(element, paint, group); continue; }
				List<LW_Point2DShape> shapes = ReadShape(element);
				if (shapes == null) continue;
				var shapeGroup = ScriptableObject.CreateInstance<LW_Group>();
				foreach (LW_Point2DShape shape in shapes) shapeGroup.Add(shape);
				AddStyles(paint, shapeGroup.styles);
				group.Add(shapeGroup);
			}
		}

		static List<LW_Point2DShape> ReadShape(XmlElement e)
		{
			switch (e.LocalName)
			{
				case "rect":
					float w = Length(e, "width"), h = Length(e, "height");
					float rx = Length(e, e.HasAttribute("rx") ? "rx" : "ry"), ry = Length(e, e.HasAttribute("ry") ? "ry" : "rx");
					return new List<LW_Point2DShape> { LW_Rectangle.Create(new Vector2(Length(e, "x") + w * 0.5f, Length(e, "y") + h * 0.5f), w, h, rx, ry) };
				case "circle":
					return new List<LW_Point2DShape> { LW_Ellipse.Create(new Vector2(Length(e, "cx"), Length(e, "cy")), Length(e, "r"), Length(e, "r")) };
				case "ellipse":
					return new List<LW_Point2DShape> { LW_Ellipse.Create(new Vector2(Length(e, "cx"), Length(e, "cy")), Length(e, "rx"), Length(e, "ry")) };
				case "line":
					return new List<LW_Point2DShape> { LW_Path2D.Create(new[] { new LW_Point2D(new Vector2(Length(e, "x1"), Length(e, "y1"))), new LW_Point2D(new Vector2(Length(e, "x2"), Length(e, "y2"))) }, false) };
				case "polyline":
				case "polygon":
					float[] n = Numbers(e.GetAttribute("points"));
					var points = new LW_Point2D[n.Length / 2];
					for (int i = 0; i < points.Length; i++) points[i] = new LW_Point2D(new Vector2(n[2 * i], n[2 * i + 1]));
					return new List<LW_Point2DShape> { LW_Path2D.Create(points, e.LocalName == "polygon") };
				case "path":
					return ReadPath(e.GetAttribute("d"));
				default:
					return null;
			}
		}

		static readonly Regex PathToken = new Regex(@"([A-Za-z])|([+-]?(?:\d+\.?\d*|\.\d+)(?:[eE][+-]?\d+)?)");

		static List<LW_Point2DShape> ReadPath(string d)
		{
			var shapes = new List<LW_Point2DShape>();
			var points = new List<LW_Point2D>();
			var numbers = new List<float>();
			Vector2 current = Vector2.zero, start = Vector2.zero, lastControl = Vector2.zero;
			char previous = ' ';

			void EndSubpath(bool closed)
			{
				if (closed && points.Count > 1 && points[points.Count - 1].position == points[0].position)
				{
					LW_Point2D first = points[0];
					first.handleIn = points[points.Count - 1].handleIn;
					points[0] = first;
					points.RemoveAt(points.Count - 1);
				}
				if (points.Count > 0) shapes.Add(LW_Path2D.Create(points.ToArray(), closed));
				points.Clear();
			}
			void LineTo(Vector2 p)
			{
				if (points.Count == 0) points.Add(new LW_Point2D(current));
				points.Add(new LW_Point2D(p));
				current = p;
			}
			void CurveTo(Vector2 c1, Vector2 c2, Vector2 p)
			{
				if (points.Count == 0) points.Add(new LW_Point2D(current));
				LW_Point2D last = points[points.Count - 1];
				last.handleOut = c1 - current;
				points[points.Count - 1] = last;
				points.Add(new LW_Point2D(p, c2 - p));
				lastControl = c2;
				current = p;
			}
			void Run(char command)
			{
				bool relative = char.IsLower(command);
				Vector2 origin = relative ? current : Vector2.zero;
				Vector2 P(int i) => origin + new Vector2(numbers[i], numbers[i + 1]);
				char upper = char.ToUpperInvariant(command);
				bool smoothAfterCubic = "CS".IndexOf(char.ToUpperInvariant(previous)) >= 0, smoothAfterQuad = "QT".IndexOf(char.ToUpperInvariant(previous)) >= 0;
				Vector2 reflected = smoothAfterCubic || smoothAfterQuad ? 2f * current - lastControl : current;
				switch (upper)
				{
					case 'M':
						EndSubpath(false);
						current = start = P(0);
						break;
					case 'L': LineTo(P(0)); break;
					case 'H': LineTo(new Vector2(numbers[0] + (relative ? current.x : 0f), current.y)); break;
					case 'V': LineTo(new Vector2(current.x, numbers[0] + (relative ? current.y : 0f))); break;
					case 'C': CurveTo(P(0), P(2), P(4)); break;
					case 'S': CurveTo(smoothAfterCubic ? reflected : current, P(0), P(2)); break;
					case 'Q':
					case 'T':
						Vector2 q = upper == 'Q' ? P(0) : (smoothAfterQuad ? reflected : current), end = upper == 'Q' ? P(2) : P(0), from = current;
						CurveTo(from + (q - from) * (2f / 3f), end + (q - end) * (2f / 3f), end);
						lastControl = q;
						break;
					case 'A':
						Debug.LogWarning("LW_SVGParser: an elliptical arc is drawn as a straight line.");
						LineTo(P(5));
						break;
					case 'Z':
						EndSubpath(true);
						current = start;
						break;
				}
				previous = command;
			}

			var arity = new Dictionary<char, int> { { 'M', 2 }, { 'L', 2 }, { 'H', 1 }, { 'V', 1 }, { 'C', 6 }, { 'S', 4 }, { 'Q', 4 }, { 'T', 2 }, { 'A', 7 }, { 'Z', 0 } };
			char command = ' ';
			foreach (Match token in PathToken.Matches(d ?? ""))
			{
				if (token.Groups[1].Success)
				{
					command = token.Value[0];
					if (!arity.ContainsKey(char.ToUpperInvariant(command))) return shapes;
					numbers.Clear();
					if (arity[char.ToUpperInvariant(command)] == 0) Run(command);
					continue;
				}
				if (command == ' ') break;
				numbers.Add(float.Parse(token.Value, CultureInfo.InvariantCulture));
				int need = arity[char.ToUpperInvariant(command)];
				if (need == 0 || numbers.Count < need) continue;
				Run(command);
				numbers.Clear();
				// Further coordinates after a move are lines.
				if (command == 'M') command = 'L';
				else if (command == 'm') command = 'l';
			}
			EndSubpath(false);
			return shapes;
		}

		static void AddStyles(Dictionary<string, string> paint, List<LW_Style> styles)
		{
			float opacity = Number(paint, "opacity", 1f);
			if (ReadColor(paint.TryGetValue("fill", out string fillValue) ? fillValue : "black", out Color fillColor))
			{
				LW_Fill fill = LW_Fill.Create(fillColor);
				fill.opacity = opacity * Number(paint, "fill-opacity", 1f);
				fill.fillRule = paint.TryGetValue("fill-rule", out string rule) && rule == "evenodd" ? FillRule.EvenOdd : FillRule.NonZero;
				styles.Add(fill);
			}
			if (paint.TryGetValue("stroke", out string strokeValue) && ReadColor(strokeValue, out Color strokeColor))
			{
				LW_Stroke stroke = LW_Stroke.Create(strokeColor, Number(paint, "stroke-width", 1f));
				stroke.opacity = opacity * Number(paint, "stroke-opacity", 1f);
				styles.Add(stroke);
			}
		}

		static readonly Dictionary<string, string> Named = new Dictionary<string, string>
		{
			{ "black", "000000" }, { "white", "ffffff" }, { "red", "ff0000" }, { "lime", "00ff00" }, { "green", "008000" },
			{ "blue", "0000ff" }, { "yellow", "ffff00" }, { "cyan", "00ffff" }, { "magenta", "ff00ff" }, { "gray", "808080" },
			{ "grey", "808080" }, { "silver", "c0c0c0" }, { "maroon", "800000" }, { "navy", "000080" }, { "olive", "808000" },
			{ "purple", "800080" }, { "teal", "008080" }, { "orange", "ffa500" },
		};

		// False for "none" (no paint); colours that cannot be read paint black.
		static bool ReadColor(string value, out Color color)
		{
			color = Color.black;
			value = value.Trim().ToLowerInvariant();
			if (value == "none" || value == "transparent") return false;
			if (Named.TryGetValue(value, out string hex)) value = "#" + hex;
			if (value.StartsWith("#"))
			{
				string h = value.Substring(1);
				if (h.Length == 3) h = new string(new[] { h[0], h[0], h[1], h[1], h[2], h[2] });
				if (h.Length == 6 && int.TryParse(h, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out int rgb))
					color = new Color(((rgb >> 16) & 255) / 255f, ((rgb >> 8) & 255) / 255f, (rgb & 255) / 255f, 1f);
			}
			else if (value.StartsWith("rgb("))
			{
				float[] c = Numbers(value.Substring(4));
				float unit = value.Contains("%") ? 100f : 255f;
				if (c.Length >= 3) color = new Color(c[0] / unit, c[1] / unit, c[2] / unit, 1f);
			}
			return true;
		}

		static float Number(Dictionary<string, string> paint, string name, float fallback)
		{
			if (!paint.TryGetValue(name, out string value)) return fallback;
			float[] n = Numbers(value);
			return n.Length > 0 ? n[0] : fallback;
		}

		// The leading number of a length attribute ("12", "12px"), 0 when it is missing.
		static float Length(XmlElement e, string name)
		{
			float[] n = Numbers(e.GetAttribute(name));
			return n.Length > 0 ? n[0] : 0f;
		}

		static readonly Regex NumberToken = new Regex(@"[+-]?(?:\d+\.?\d*|\.\d+)(?:[eE][+-]?\d+)?");

		static float[] Numbers(string text)
		{
			MatchCollection matches = NumberToken.Matches(text ?? "");
			var result = new float[matches.Count];
			for (int i = 0; i < result.Length; i++) result[i] = float.Parse(matches[i].Value, CultureInfo.InvariantCulture);
			return result;
		}
	}
}
