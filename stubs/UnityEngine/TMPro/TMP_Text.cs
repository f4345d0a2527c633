// Stand-in for TextMesh Pro: TMP_Text, the text graphic. It keeps the text and its settings (font, size and
// auto-size range, style, colour, alignment with TMP's values, wrapping, overflow, margins, spacings) and
// measures and builds with the simple model of TMP_TextLayout. A mesh update (ForceMeshUpdate, or the frame's
// graphic rebuild after a change) lays the text out in the RectTransform's rect minus the margins, applies
// alignment, auto-size (the largest size in [fontSizeMin, fontSizeMax] at which the text fits without
// breaking a word) and overflow (Ellipsis puts "…" where the text is cut, Truncate cuts), fills textInfo and
// raises TMPro_EventManager.TEXT_CHANGED_EVENT. Preferred sizes are measured on demand (margins included);
// rendered sizes and textBounds come from the last mesh update. The screen description shows the visible text.
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
	public abstract partial class TMP_Text : MaskableGraphic, ILayoutElement
	{
		string _text = "";
		TMP_FontAsset _font = TMP_FontAsset.defaultFont;
		float _fontSize = 36f, _fontSizeBase = 36f, _fontSizeMin = 18f, _fontSizeMax = 72f;
		float _lineSpacing, _wordSpacing, _characterSpacing;
		bool _autoSizing, _richText = true, _parseCtrlCharacters = true;
		FontStyles _fontStyle;
		TextWrappingModes _textWrappingMode = TextWrappingModes.Normal;
		TextOverflowModes _overflowMode;
		TextAlignmentOptions _alignment = TextAlignmentOptions.TopLeft;
		Vector4 _margin;
		bool _havePropertiesChanged = true, _isTextTruncated;
		Bounds _textBounds;
		TMP_TextInfo _textInfo;
		string _visibleText = "";

		public List<OTL_FeatureTag> fontFeatures { get; set; } = new List<OTL_FeatureTag> { OTL_FeatureTag.kern };
		/// <summary>
		/// Stored only in this stub, with no effect on the quads GenerateTextInfo builds; in
		/// TextMesh Pro extraPadding enlarges each glyph's quad.
		/// </summary>
		public bool extraPadding { get; set; }
		public bool isTextObjectScaleStatic { get; set; }

		//------------------------- Settings (a change marks the text for a new layout and mesh)

		void Change<T>(ref T field, T value)
		{
			if (EqualityComparer<T>.Default.Equals(field, value)) return;
			field = value;
			SetVerticesDirty();
			SetLayoutDirty();
		}

		public string text { get => _text; set => Change(ref _text, value ?? ""); }

		public TMP_FontAsset font { get => _font; set => Change(ref _font, value); }
		public float fontSize
		{
			get => _fontSize;
			set { _fontSizeBase = value; Change(ref _fontSize, value); }
		}
		public float fontSizeMin { get => _fontSizeMin; set => Change(ref _fontSizeMin, value); }
		public float fontSizeMax { get => _fontSizeMax; set => Change(ref _fontSizeMax, value); }
		public bool enableAutoSizing
		{
			get => _autoSizing;
			set
			{
				if (!value) _fontSize = _fontSizeBase;
				Change(ref _autoSizing, value);
			}
		}
		public FontStyles fontStyle { get => _fontStyle; set => Change(ref _fontStyle, value); }
		public TextWrappingModes textWrappingMode { get => _textWrappingMode; set => Change(ref _textWrappingMode, value); }
		public TextOverflowModes overflowMode { get => _overflowMode; set => Change(ref _overflowMode, value); }
		public TextAlignmentOptions alignment { get => _alignment; set => Change(ref _alignment, value); }
		public Vector4 margin { get => _margin; set => Change(ref _margin, value); }
		public bool richText { get => _richText; set => Change(ref _richText, value); }
		public bool parseCtrlCharacters { get => _parseCtrlCharacters; set => Change(ref _parseCtrlCharacters, value); }
		public float lineSpacing { get => _lineSpacing; set => Change(ref _lineSpacing, value); }
		public float wordSpacing { get => _wordSpacing; set => Change(ref _wordSpacing, value); }
		public float characterSpacing { get => _characterSpacing; set => Change(ref _characterSpacing, value); }

		public override Color color
		{
			get => base.color;
			set { if (base.color != value) { base.color = value; _havePropertiesChanged = true; } }
		}

		public float alpha
		{
			get => color.a;
			set { Color c = color; c.a = value; color = c; }
		}

		//------------------------- Measuring

		bool wrapping => _textWrappingMode == TextWrappingModes.Normal || _textWrappingMode == TextWrappingModes.PreserveWhitespace;

		TMP_TextLayout Layout(string source, float size, float wrapWidth, float areaWidth) => new TMP_TextLayout
		{
			text = source ?? "", richText = _richText, parseCtrlCharacters = _parseCtrlCharacters, fontSize = size, fontStyle = _fontStyle,
			color = color, wrap = wrapping, wrapWidth = wrapping ? wrapWidth : float.PositiveInfinity, areaWidth = areaWidth,
			characterSpacing = _characterSpacing, wordSpacing = _wordSpacing, lineSpacing = _lineSpacing,
		}.Run();

		// Width and height the text needs (margins included) when wrapped at the given width (infinite: no wrapping).
		Vector2 Preferred(string source, float width)
		{
			float inner = width - _margin.x - _margin.z;
			TMP_TextLayout layout = Layout(source, _autoSizing ? _fontSizeMax : _fontSize, float.IsInfinity(width) ? float.PositiveInfinity : inner, rectTransform.rect.width - _margin.x - _margin.z);
			return new Vector2(layout.width + _margin.x + _margin.z, layout.height + _margin.y + _margin.w);
		}

		public float preferredWidth => Preferred(_text, float.PositiveInfinity).x;
		public float preferredHeight => Preferred(_text, rectTransform.rect.width).y;
		public float minWidth => 0f;
		public float minHeight => 0f;
		public float flexibleWidth => -1f;
		public float flexibleHeight => -1f;
		public int layoutPriority => 0;
		public void CalculateLayoutInputHorizontal() { }
		public void CalculateLayoutInputVertical() { }

		public Vector2 GetPreferredValues(string text) => Preferred(text, float.PositiveInfinity);
		public Vector2 GetPreferredValues(string text, float width, float height) => Preferred(text, width);

		// From the last mesh update.
		public Bounds textBounds => _textBounds;
		public float renderedWidth => _textBounds.size.x;
		public float renderedHeight => _textBounds.size.y;
		public bool isTextTruncated => _isTextTruncated;
		public TMP_TextInfo textInfo => _textInfo ??= new TMP_TextInfo(this);

		// The size of the visible characters' boxes, or with false of every laid-out character (whitespace too).
		public Vector2 GetRenderedValues(bool onlyVisibleCharacters)
		{
			if (onlyVisibleCharacters) return _textBounds.size;
			TMP_TextInfo info = textInfo;
			float xMin = float.MaxValue, yMin = float.MaxValue, xMax = float.MinValue, yMax = float.MinValue;
			for (int i = 0; i < info.characterCount; i++)
			{
				TMP_CharacterInfo c = info.characterInfo[i];
				if (c.character == '\n') continue;
				xMin = Math.Min(xMin, c.origin.x);
				xMax = Math.Max(xMax, Math.Max(c.xAdvance, c.topRight.x));
				yMin = Math.Min(yMin, c.descender);
				yMax = Math.Max(yMax, c.ascender);
			}
			return xMin > xMax ? Vector2.zero : new Vector2(xMax - xMin, yMax - yMin);
		}

		// The text without its tags (as laid out by the last mesh update).
		public string GetParsedText()
		{
			TMP_TextInfo info = textInfo;
			var sb = new StringBuilder(info.characterCount);
			for (int i = 0; i < info.characterCount; i++) sb.Append(info.characterInfo[i].character);
			return sb.ToString();
		}

		//------------------------- Mesh updates

		public override void SetVerticesDirty()
		{
			_havePropertiesChanged = true;
			base.SetVerticesDirty();
		}

		/// <summary>
		/// The forceTextReparsing argument is ignored in this stub, and ignoreActiveState only
		/// skips the active check. Every call that runs lays the whole text out again from the text
		/// string. In TextMesh Pro, forceTextReparsing decides whether the text is parsed again.
		/// </summary>
		public void ForceMeshUpdate(bool ignoreActiveState = false, bool forceTextReparsing = false)
		{
			if (!ignoreActiveState && !isActiveAndEnabled) return;
			GenerateTextInfo();
		}

		// Hands changed textInfo vertices/colours on to the drawn mesh (without laying the text out again).
		public void UpdateVertexData() => UpdateVertexData(TMP_VertexDataUpdateFlags.All);
		/// <summary>
		/// The flags are ignored in this stub. Each call marks the whole mesh dirty, and
		/// OnPopulateMesh rebuilds it from every vertex and colour in textInfo.meshInfo[0]. In
		/// TextMesh Pro, the flags choose which vertex channels, such as positions or colours, are
		/// uploaded.
		/// </summary>
		public void UpdateVertexData(TMP_VertexDataUpdateFlags flags) => base.SetVerticesDirty();

		// The frame's graphic rebuild: a changed text gets its new layout and mesh first.
		public override void Rebuild(CanvasUpdate update)
		{
			if (update == CanvasUpdate.PreRender) UpdateIfChanged();
			base.Rebuild(update);
		}

		void UpdateIfChanged()
		{
			if (_havePropertiesChanged && isActiveAndEnabled) GenerateTextInfo();
		}

		// The drawn mesh: the quads of textInfo's mesh (as the program may have moved them).
		protected override void OnPopulateMesh(VertexHelper vh)
		{
			vh.Clear();
			TMP_MeshInfo mesh = textInfo.meshInfo[0];
			for (int i = 0; i + 3 < mesh.vertexCount; i += 4)
			{
				for (int v = 0; v < 4; v++) vh.AddVert(mesh.vertices[i + v], mesh.colors32[i + v], default(Vector4));
				vh.AddTriangle(i, i + 1, i + 2);
				vh.AddTriangle(i + 2, i + 3, i);
			}
		}

		readonly List<Action> _dirtyLayoutCallbacks = new List<Action>();

		/// <summary>
		/// Callbacks are kept for the component's lifetime and run on every SetLayoutDirty while
		/// active.
		/// </summary>
		public void RegisterDirtyLayoutCallback(Action action) => _dirtyLayoutCallbacks.Add(action);

		public override void SetLayoutDirty()
		{
			if (!IsActive()) return;
			base.SetLayoutDirty();
			foreach (Action callback in _dirtyLayoutCallbacks.ToArray()) callback();
		}

		internal override string Describe()
		{
			UpdateIfChanged();
			return _visibleText;
		}

		void GenerateTextInfo()
		{
			_havePropertiesChanged = false;
			Rect rect = rectTransform.rect;
			float left = rect.xMin + _margin.x, right = rect.xMax - _margin.z, top = rect.yMax - _margin.y, bottom = rect.yMin + _margin.w;
			float areaWidth = right - left, areaHeight = top - bottom;
			if (_autoSizing) _fontSize = AutoSize(areaWidth, areaHeight);
			TMP_TextLayout layout = Layout(_text, _fontSize, areaWidth, areaWidth);
			List<TMP_TextLayout.Element> elements = layout.elements;
			List<TMP_TextLayout.Line> lines = layout.lines;
			var hidden = new bool[elements.Count];
			_isTextTruncated = false;

			// Overflow: lines below the area, then characters past its right edge.
			int shown = lines.Count;
			bool cutting = _overflowMode == TextOverflowModes.Ellipsis || _overflowMode == TextOverflowModes.Truncate;
			if (cutting && areaHeight > 0f && layout.height > areaHeight + 0.01f)
			{
				shown = 1;
				while (shown < lines.Count && LineBottom(lines[shown]) >= -areaHeight - 0.01f) shown++;
				if (shown < lines.Count)
				{
					_isTextTruncated = true;
					Cut(layout, shown - 1, hidden, _overflowMode == TextOverflowModes.Ellipsis, areaWidth > 0f ? areaWidth : float.PositiveInfinity, true);
				}
			}
			if (cutting && areaWidth > 0f)
				for (int k = 0; k < shown; k++)
					if (lines[k].width > areaWidth + 0.01f)
					{
						_isTextTruncated = true;
						Cut(layout, k, hidden, _overflowMode == TextOverflowModes.Ellipsis, areaWidth, false);
					}

			// Vertical alignment: the block's top.
			float blockHeight = shown > 0 ? -LineBottom(lines[shown - 1]) : 0f, middle = (top + bottom) / 2f, blockTop = top;
			switch ((int)_alignment & 0xFF00)
			{
				case 0x200: case 0x2000: blockTop = middle + blockHeight / 2f; break;
				case 0x400: blockTop = bottom + blockHeight; break;
				case 0x800: if (shown > 0) blockTop = middle + lines[0].ascender; break;
				case 0x1000:
					if (shown > 0)
						blockTop = middle - (lines[0].baseline + lines[0].size * TMP_TextLayout.GlyphTop + lines[shown - 1].baseline + lines[shown - 1].size * TMP_TextLayout.GlyphBottom) / 2f;
					break;
			}

			TMP_TextInfo info = textInfo;
			int count = elements.Count;
			if (info.characterInfo.Length <= count) info.characterInfo = new TMP_CharacterInfo[Math.Max(8, (count + 8) & ~7)];
			if (info.lineInfo.Length <= shown) info.lineInfo = new TMP_LineInfo[Math.Max(2, shown + 2)];
			info.characterCount = count;
			info.lineCount = shown;
			var vertices = new List<Vector3>();
			var colors = new List<Color32>();
			var visible = new StringBuilder();
			float xMin = float.MaxValue, yMin = float.MaxValue, xMax = float.MinValue, yMax = float.MinValue;
			int lineIndex = 0, next = 0;
			for (int k = 0; k < lines.Count; k++)
			{
				TMP_TextLayout.Line line = lines[k];
				int shownLine = Math.Min(k, shown - 1);
				float lineX = HorizontalOffset(layout, line, k, left, areaWidth, hidden, out float gap, out bool perCharacter);
				float baseline = blockTop + line.baseline, shift = 0f;
				if (k < shown)
					info.lineInfo[lineIndex++] = new TMP_LineInfo
					{
						firstCharacterIndex = line.first, lastCharacterIndex = line.last, characterCount = line.last - line.first + 1,
						ascender = baseline + line.ascender, baseline = baseline, descender = baseline + line.descender,
						lineHeight = line.lineHeight, width = line.width,
					};
				for (int i = Math.Max(line.first, next); i <= line.last; i++)
				{
					TMP_TextLayout.Element e = elements[i];
					bool isVisible = e.visible && !hidden[i] && k < shown;
					float size = e.size, by = baseline + e.voffset, ox = lineX + e.x + shift;
					if (i < line.last && (perCharacter ? e.visible : e.kind == TMP_TextLayout.Kind.Space)) shift += gap;
					float low = by + size * TMP_TextLayout.GlyphBottom, high = by + size * TMP_TextLayout.GlyphTop;
					if (e.kind == TMP_TextLayout.Kind.Mark) { low = high; high += size * 0.2f; }
					float slant = (e.style & FontStyles.Italic) != 0 ? TMP_TextLayout.ItalicSlant : 0f;
					var ci = new TMP_CharacterInfo
					{
						character = e.character, isVisible = isVisible, lineNumber = shownLine, vertexIndex = vertices.Count,
						style = e.style, color = e.color, origin = new Vector3(ox, by, 0f),
						bottomLeft = new Vector3(ox + slant * (low - by), low, 0f), topLeft = new Vector3(ox + slant * (high - by), high, 0f),
						topRight = new Vector3(ox + e.advance + slant * (high - by), high, 0f), bottomRight = new Vector3(ox + e.advance + slant * (low - by), low, 0f),
						xAdvance = ox + e.step, ascender = by + size * TMP_TextLayout.Ascender, descender = by + size * TMP_TextLayout.Descender,
					};
					info.characterInfo[i] = ci;
					if (k < shown && !hidden[i]) visible.Append(e.character);
					if (!isVisible) continue;
					vertices.Add(ci.bottomLeft); vertices.Add(ci.topLeft); vertices.Add(ci.topRight); vertices.Add(ci.bottomRight);
					for (int v = 0; v < 4; v++) colors.Add(e.color);
					xMin = Math.Min(xMin, ox);
					xMax = Math.Max(xMax, ox + e.advance);
					yMin = Math.Min(yMin, ci.descender);
					yMax = Math.Max(yMax, ci.ascender);
				}
				next = Math.Max(next, line.last + 1);
			}
			_textBounds = xMin > xMax ? new Bounds(Vector3.zero, Vector3.zero)
				: new Bounds(new Vector3((xMin + xMax) / 2f, (yMin + yMax) / 2f, 0f), new Vector3(xMax - xMin, yMax - yMin, 0f));
			info.meshInfo[0] = new TMP_MeshInfo { vertices = vertices.ToArray(), colors32 = colors.ToArray(), vertexCount = vertices.Count };
			_visibleText = visible.ToString();

			info.linkCount = layout.links.Count;
			info.linkInfo = new TMP_LinkInfo[layout.links.Count];
			for (int l = 0; l < layout.links.Count; l++)
			{
				var linkText = new StringBuilder();
				int first = -1;
				for (int i = 0; i < count; i++)
					if (elements[i].link == l)
					{
						if (first < 0) first = i;
						linkText.Append(elements[i].character);
					}
				info.linkInfo[l] = new TMP_LinkInfo { textComponent = this, _id = layout.links[l], _text = linkText.ToString(), linkTextfirstCharacterIndex = Math.Max(0, first), linkTextLength = linkText.Length };
			}

			base.SetVerticesDirty();
			TMPro_EventManager.TEXT_CHANGED_EVENT.Call(this);
		}

		static float LineBottom(TMP_TextLayout.Line line) => line.baseline + line.ascender - line.lineHeight;

		// The largest size in [fontSizeMin, fontSizeMax] at which the text fits the area without breaking a word.
		float AutoSize(float areaWidth, float areaHeight)
		{
			bool Fits(float size)
			{
				TMP_TextLayout l = Layout(_text, size, areaWidth, areaWidth);
				return (areaHeight <= 0f || l.height <= areaHeight + 0.01f) && (wrapping ? !l.brokeWord : areaWidth <= 0f || l.width <= areaWidth + 0.01f);
			}
			float lo = Math.Min(_fontSizeMin, _fontSizeMax), hi = _fontSizeMax;
			if (Fits(hi)) return hi;
			for (int step = 0; step < 16; step++)
			{
				float mid = (lo + hi) / 2f;
				if (Fits(mid)) lo = mid; else hi = mid;
			}
			return (float)Math.Floor(lo * 100f) / 100f;
		}

		// Cuts line k at the right edge: with an ellipsis the first character that does not fit (with the "…" after
		// the last one that does) becomes "…"; everything after is hidden (to the end of the text when toEnd).
		static void Cut(TMP_TextLayout layout, int k, bool[] hidden, bool ellipsis, float limit, bool toEnd)
		{
			List<TMP_TextLayout.Element> elements = layout.elements;
			TMP_TextLayout.Line line = layout.lines[k];
			int last = toEnd ? elements.Count - 1 : line.last;
			float size = line.first <= line.last ? elements[line.last].size : layout.fontSize;
			float reserve = ellipsis ? TMP_TextLayout.Advance('\u2026', size, false) : 0f;
			int keep = line.first - 1;
			for (int i = line.first; i <= line.last; i++)
			{
				TMP_TextLayout.Element e = elements[i];
				if (e.visible && e.x + e.advance + reserve > limit + 0.01f) break;
				if (e.visible && !hidden[i]) keep = i;
			}
			int from = keep + 1;
			if (ellipsis && from <= last)
			{
				TMP_TextLayout.Element carrier = elements[from];
				float x = keep >= line.first ? elements[keep].x + elements[keep].advance : line.first <= line.last ? elements[line.first].x : 0f;
				carrier.character = '\u2026';
				carrier.kind = TMP_TextLayout.Kind.Glyph;
				carrier.size = size;
				carrier.x = x;
				carrier.advance = carrier.step = reserve;
				if (from > line.last) { line.last = from; }
				from++;
			}
			for (int i = from; i <= last; i++) hidden[i] = true;
			line.width = 0f;
			for (int i = line.first; i <= line.last; i++)
				if (elements[i].visible && !hidden[i]) line.width = Math.Max(line.width, elements[i].x + elements[i].advance);
		}

		// The line's x offset for the horizontal alignment; justified lines also get a gap added after each space
		// (or each character when there is no space).
		float HorizontalOffset(TMP_TextLayout layout, TMP_TextLayout.Line line, int k, float left, float areaWidth, bool[] hidden, out float gap, out bool perCharacter)
		{
			gap = 0f;
			perCharacter = false;
			float free = areaWidth - line.width;
			switch ((int)_alignment & 0xFF)
			{
				case 0x02: case 0x20: return left + free / 2f;
				case 0x04: return left + free;
				case 0x08: case 0x10:
					bool lastOfParagraph = line.endsParagraph || k == layout.lines.Count - 1;
					if (free <= 0f || (lastOfParagraph && ((int)_alignment & 0xFF) == 0x08)) return left;
					int lastVisible = -1, spaces = 0, glyphs = 0;
					for (int i = line.first; i <= line.last; i++)
						if (layout.elements[i].visible && !hidden[i]) lastVisible = i;
					for (int i = line.first; i < lastVisible; i++)
					{
						if (layout.elements[i].kind == TMP_TextLayout.Kind.Space) spaces++;
						if (layout.elements[i].visible) glyphs++;
					}
					perCharacter = spaces == 0;
					int gaps = perCharacter ? glyphs : spaces;
					if (gaps > 0) gap = free / gaps;
					return left;
				default: return left;
			}
		}
	}

	public partial class TextMeshProUGUI : TMP_Text
	{
	}
}
