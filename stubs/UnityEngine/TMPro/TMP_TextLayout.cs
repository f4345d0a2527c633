// Stand-in for TextMesh Pro (the engine behind TMP_Text, not TMP's API). It parses the rich-text tags (b, i, u,
// s, mark, sup, sub, color, #rrggbb, alpha, size, link, br, indent, line-indent, line-height, voffset, space,
// pos, nobr, cspace, mspace, lowercase, uppercase/allcaps, smallcaps, noparse; style, font, font-weight, align,
// margin, width and page are taken out without effect; any other <...> stays text) and lays the characters out
// with a simple deterministic font model: a character advances fontSize * 0.5 (bold 0.55), a space 0.3, a tab
// four spaces, a combining mark or zero-width character 0; a line is 1.2 times its largest size high (ascender
// 0.9, descender -0.3 of it); a glyph's box spans 0.7 above to 0.2 below the baseline. With wrapping on, lines
// break after whitespace or a hyphen (not inside <nobr>), inside a word only when it alone is wider than the line.
using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

namespace TMPro
{
	internal sealed class TMP_TextLayout
	{
		internal const float AdvanceRatio = 0.5f, BoldExtra = 0.05f, SpaceRatio = 0.3f, Ascender = 0.9f, Descender = -0.3f;
		internal const float GlyphTop = 0.7f, GlyphBottom = -0.2f, ItalicSlant = 0.2f;

		internal enum Kind { Glyph, Space, Newline, Zero, Mark }

		internal sealed class Element
		{
			public char character;
			public int link = -1;
			public Kind kind;
			public FontStyles style;
			public Color32 color;
			public float size, voffset, indent, lineIndent, space, pos = float.NaN, lineHeight = float.NaN;
			public bool nobr;
			// Set by the line breaking: the origin's x from the area's left edge, the glyph box's width, the step to the next.
			public float x, advance, step;
			public bool visible => kind == Kind.Glyph || kind == Kind.Mark;
		}

		internal sealed class Line
		{
			public int first, last;   // element indices, inclusive (last = first - 1 for an empty line)
			public float width, size, ascender, descender, lineHeight, baseline;   // baseline: below the block's top (negative)
			public bool endsParagraph;
		}

		// Inputs.
		public string text = "";
		public bool richText = true, parseCtrlCharacters = true, wrap;
		public float fontSize = 36f, wrapWidth = float.PositiveInfinity, areaWidth;
		public float characterSpacing, wordSpacing, lineSpacing;
		public FontStyles fontStyle;
		public Color32 color = new Color32(255, 255, 255, 255);

		// Results.
		public readonly List<Element> elements = new List<Element>();
		public readonly List<Line> lines = new List<Line>();
		public readonly List<string> links = new List<string>();
		public float width, height;
		public bool brokeWord;

		public TMP_TextLayout Run()
		{
			Parse();
			BreakLines();
			return this;
		}

		internal static Kind KindOf(char c)
		{
			if (c == '\n') return Kind.Newline;
			if (c == ' ' || c == '\t' || c == '\u00A0' || c == '\u3000' || (c >= '\u2000' && c <= '\u200A')) return Kind.Space;
			if (c < ' ' || c == '\u200B' || c == '\u200C' || c == '\u200D' || c == '\u00AD' || c == '\u2060' || c == '\uFEFF' || c == '\u007F') return Kind.Zero;
			UnicodeCategory cat = char.GetUnicodeCategory(c);
			return cat == UnicodeCategory.NonSpacingMark || cat == UnicodeCategory.EnclosingMark ? Kind.Mark : Kind.Glyph;
		}

		internal static float Advance(char c, float size, bool bold)
		{
			switch (KindOf(c))
			{
				case Kind.Glyph: return size * (AdvanceRatio + (bold ? BoldExtra : 0f));
				case Kind.Space: return size * SpaceRatio * (c == '\t' ? 4f : 1f);
				default: return 0f;
			}
		}

		//------------------------- Parsing

		readonly int[] _styleCounts = new int[10];
		readonly List<Color32> _colors = new List<Color32>();
		readonly List<byte> _alphas = new List<byte>();
		readonly List<float> _sizes = new List<float>(), _voffsets = new List<float>(), _cspaces = new List<float>(), _mspaces = new List<float>();
		readonly List<float> _indents = new List<float>(), _lineIndents = new List<float>(), _lineHeights = new List<float>();
		readonly List<int> _linkStack = new List<int>();
		int _nobr;
		float _pendingSpace, _pendingPos = float.NaN;
		bool _noparse;

		static T Top<T>(List<T> stack, T fallback) => stack.Count > 0 ? stack[stack.Count - 1] : fallback;
		static void Pop<T>(List<T> stack) { if (stack.Count > 0) stack.RemoveAt(stack.Count - 1); }

		void Parse()
		{
			string s = text ?? "";
			for (int i = 0; i < s.Length; i++)
			{
				char c = s[i];
				if (c == '<' && richText)
				{
					int close = s.IndexOf('>', i + 1);
					if (close > i + 1)
					{
						string tag = s.Substring(i + 1, close - i - 1);
						if (_noparse ? tag.Trim().ToLowerInvariant() == "/noparse" : ApplyTag(tag))
						{
							_noparse = !_noparse && tag.Trim().ToLowerInvariant() == "noparse";
							i = close;
							continue;
						}
					}
				}
				if (c == '\\' && parseCtrlCharacters && i + 1 < s.Length && (s[i + 1] == 'n' || s[i + 1] == 't' || s[i + 1] == 'r'))
				{
					Add(s[i + 1] == 'n' ? '\n' : s[i + 1] == 't' ? '\t' : '\r');
					i++;
					continue;
				}
				Add(c);
			}
		}

		void Add(char c)
		{
			FontStyles style = fontStyle;
			for (int b = 0; b < _styleCounts.Length; b++)
				if (_styleCounts[b] > 0) style |= (FontStyles)(1 << b);
			float size = Top(_sizes, fontSize), voffset = Top(_voffsets, 0f);
			if ((style & FontStyles.UpperCase) != 0) c = char.ToUpperInvariant(c);
			else if ((style & FontStyles.LowerCase) != 0) c = char.ToLowerInvariant(c);
			else if ((style & FontStyles.SmallCaps) != 0 && char.IsLower(c)) { c = char.ToUpperInvariant(c); size *= 0.8f; }
			if ((style & FontStyles.Superscript) != 0) { voffset += size * 0.4f; size *= 0.5f; }
			else if ((style & FontStyles.Subscript) != 0) { voffset -= size * 0.1f; size *= 0.5f; }
			Color32 col = color;
			if (_colors.Count > 0) { col = Top(_colors, color); col.a = (byte)(col.a * color.a / 255); }
			if (_alphas.Count > 0) col.a = Top(_alphas, col.a);
			var e = new Element
			{
				character = c, kind = KindOf(c), style = style, color = col, size = size, voffset = voffset,
				link = Top(_linkStack, -1), nobr = _nobr > 0, indent = Top(_indents, 0f), lineIndent = Top(_lineIndents, 0f),
				lineHeight = Top(_lineHeights, float.NaN), space = _pendingSpace, pos = _pendingPos,
			};
			_pendingSpace = 0f;
			_pendingPos = float.NaN;
			float mspace = Top(_mspaces, 0f);
			e.advance = e.kind == Kind.Mark ? 0f : mspace > 0f && e.kind != Kind.Newline && e.kind != Kind.Zero ? mspace : Advance(c, size, (style & FontStyles.Bold) != 0);
			e.step = e.advance;
			if (e.kind == Kind.Glyph || e.kind == Kind.Space) e.step += characterSpacing * size * 0.01f + Top(_cspaces, 0f);
			if (c == ' ') e.step += wordSpacing * size * 0.01f;
			elements.Add(e);
		}

		// Applies one tag; false if it is no tag this engine knows (it then stays in the text).
		bool ApplyTag(string tag)
		{
			bool closing = tag.StartsWith("/");
			string body = closing ? tag.Substring(1) : tag, name = body, value = null;
			int eq = body.IndexOf('=');
			if (eq >= 0)
			{
				name = body.Substring(0, eq);
				value = body.Substring(eq + 1).Trim().Trim('"', '\'');
			}
			name = name.Trim().ToLowerInvariant();
			if (!closing && name.StartsWith("#") && value == null)
			{
				value = name;
				name = "color";
			}
			switch (name)
			{
				case "b": return Style(FontStyles.Bold, closing);
				case "i": return Style(FontStyles.Italic, closing);
				case "u": return Style(FontStyles.Underline, closing);
				case "s": case "strikethrough": return Style(FontStyles.Strikethrough, closing);
				case "mark": return Style(FontStyles.Highlight, closing);
				case "sup": return Style(FontStyles.Superscript, closing);
				case "sub": return Style(FontStyles.Subscript, closing);
				case "lowercase": return Style(FontStyles.LowerCase, closing);
				case "uppercase": case "allcaps": return Style(FontStyles.UpperCase, closing);
				case "smallcaps": return Style(FontStyles.SmallCaps, closing);
				case "nobr": _nobr = closing ? Math.Max(0, _nobr - 1) : _nobr + 1; return true;
				case "noparse": return true;
				case "br": if (!closing) Add('\n'); return true;
				case "color":
					if (closing) Pop(_colors);
					else if (TryColor(value, out Color32 c)) _colors.Add(c);
					else return false;
					return true;
				case "alpha":
					if (closing) Pop(_alphas);
					else if (value != null && value.StartsWith("#") && byte.TryParse(value.Substring(1), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out byte a)) _alphas.Add(a);
					else return false;
					return true;
				case "size":
					if (closing) { Pop(_sizes); return true; }
					if (value == null) return false;
					float current = Top(_sizes, fontSize);
					_sizes.Add(value.StartsWith("+") || value.StartsWith("-") ? current + Length(value, fontSize, fontSize) : Length(value, fontSize, fontSize));
					return true;
				case "link":
					if (closing) { Pop(_linkStack); return true; }
					links.Add(value ?? "");
					_linkStack.Add(links.Count - 1);
					return true;
				case "indent":
					if (closing) { Pop(_indents); return true; }
					_indents.Add(Length(value, fontSize, areaWidth));
					_pendingPos = Top(_indents, 0f);
					return true;
				case "line-indent": return Push(_lineIndents, closing, value, fontSize, areaWidth);
				case "line-height": return Push(_lineHeights, closing, value, fontSize, fontSize * (Ascender - Descender));
				case "voffset": return Push(_voffsets, closing, value, fontSize, fontSize);
				case "cspace": return Push(_cspaces, closing, value, fontSize, fontSize);
				case "mspace": return Push(_mspaces, closing, value, fontSize, fontSize);
				case "space": if (!closing) _pendingSpace += Length(value, fontSize, areaWidth); return true;
				case "pos": if (!closing) _pendingPos = Length(value, fontSize, areaWidth); return true;
				// TextMesh Pro acts on these tags, changing alignment, margins, width, font,
				// weight, style or page; here they only come out of the text.
				case "style": case "font": case "font-weight": case "align": case "margin": case "margin-left": case "margin-right": case "width": case "page":
					return true;
				default: return false;
			}
		}

		bool Style(FontStyles flag, bool closing)
		{
			int bit = 0;
			while ((1 << bit) != (int)flag) bit++;
			_styleCounts[bit] = closing ? Math.Max(0, _styleCounts[bit] - 1) : _styleCounts[bit] + 1;
			return true;
		}

		static bool Push(List<float> stack, bool closing, string value, float em, float percentOf)
		{
			if (closing) Pop(stack);
			else stack.Add(Length(value, em, percentOf));
			return true;
		}

		// "12", "12px", "1.5em" (of em), "50%" (of percentOf); a leading sign is kept.
		static float Length(string value, float em, float percentOf)
		{
			if (string.IsNullOrEmpty(value)) return 0f;
			string v = value.Trim().ToLowerInvariant();
			float factor = 1f;
			if (v.EndsWith("px")) v = v.Substring(0, v.Length - 2);
			else if (v.EndsWith("em")) { v = v.Substring(0, v.Length - 2); factor = em; }
			else if (v.EndsWith("%")) { v = v.Substring(0, v.Length - 1); factor = percentOf / 100f; }
			return float.TryParse(v, NumberStyles.Float, CultureInfo.InvariantCulture, out float f) ? f * factor : 0f;
		}

		static bool TryColor(string value, out Color32 color)
		{
			color = default;
			if (string.IsNullOrEmpty(value)) return false;
			switch (value.ToLowerInvariant())
			{
				case "black": color = new Color32(0, 0, 0, 255); return true;
				case "white": color = new Color32(255, 255, 255, 255); return true;
				case "red": color = new Color32(255, 0, 0, 255); return true;
				case "green": color = new Color32(0, 255, 0, 255); return true;
				case "blue": color = new Color32(0, 0, 255, 255); return true;
				case "yellow": color = new Color32(255, 255, 0, 255); return true;
				case "orange": color = new Color32(255, 128, 0, 255); return true;
				case "purple": color = new Color32(160, 32, 240, 255); return true;
			}
			if (!ColorUtility.TryParseHtmlString(value, out Color parsed)) return false;
			color = parsed;
			return true;
		}

		//------------------------- Line breaking

		void BreakLines()
		{
			int start = 0, lastBreak = -1;
			bool paragraphStart = true;
			float x = 0f;
			for (int i = 0; i < elements.Count; i++)
			{
				Element e = elements[i];
				if (i == start) x = e.indent + (paragraphStart ? e.lineIndent : 0f);
				if (!float.IsNaN(e.pos)) x = e.pos;
				x += e.space;
				if (e.kind == Kind.Newline)
				{
					e.x = x;
					CloseLine(start, i, true);
					start = i + 1;
					lastBreak = -1;
					paragraphStart = true;
					continue;
				}
				if (e.kind == Kind.Mark)
				{
					Element glyph = PreviousGlyph(start, i);
					e.x = glyph != null ? glyph.x : x;
					e.advance = glyph != null ? glyph.advance : e.size * AdvanceRatio;
					continue;
				}
				e.x = x;
				if (wrap && e.kind == Kind.Glyph && e.x + e.advance > wrapWidth + 0.001f && i > start && (lastBreak >= start || PreviousGlyph(start, i) != null))
				{
					if (lastBreak >= start)
					{
						CloseLine(start, lastBreak, false);
						start = lastBreak + 1;
					}
					else
					{
						CloseLine(start, i - 1, false);
						start = i;
						brokeWord = true;
					}
					lastBreak = -1;
					paragraphStart = false;
					i = start - 1;
					continue;
				}
				x += e.step;
				if (!e.nobr && i > start && (e.kind == Kind.Space && e.character != '\u00A0' || e.character == '-')) lastBreak = i;
			}
			if (elements.Count > 0) CloseLine(start, elements.Count - 1, true);
			Stack();
		}

		Element PreviousGlyph(int start, int i)
		{
			for (int j = i - 1; j >= start; j--)
				if (elements[j].kind == Kind.Glyph) return elements[j];
			return null;
		}

		void CloseLine(int first, int last, bool endsParagraph)
		{
			var line = new Line { first = first, last = last, endsParagraph = endsParagraph };
			float size = 0f, lineHeight = float.NaN;
			for (int j = first; j <= last; j++)
			{
				Element e = elements[j];
				if (e.kind == Kind.Newline && last > first) continue;
				size = Math.Max(size, e.size);
				if (float.IsNaN(lineHeight)) lineHeight = e.lineHeight;
				if (e.visible) line.width = Math.Max(line.width, e.x + e.advance);
			}
			if (size == 0f) size = first > 0 ? elements[first - 1].size : fontSize;
			line.size = size;
			line.ascender = size * Ascender;
			line.descender = size * Descender;
			line.lineHeight = float.IsNaN(lineHeight) ? line.ascender - line.descender : lineHeight;
			lines.Add(line);
		}

		// Stacks the lines from the block's top (y = 0, down is negative) and measures the block.
		void Stack()
		{
			float top = 0f;
			width = height = 0f;
			for (int k = 0; k < lines.Count; k++)
			{
				Line line = lines[k];
				line.baseline = top - line.ascender;
				height = line.lineHeight - top;
				width = Math.Max(width, line.width);
				top -= line.lineHeight + lineSpacing * fontSize * 0.01f;
			}
		}
	}
}
