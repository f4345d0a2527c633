// Stand-in for TextMesh Pro: TMP_FontAsset, a font as data: its characters (unicode -> glyph index), glyphs with
// metrics, the pair adjustment records of its feature table, and a material. ReadFontAssetDefinition rebuilds
// the lookup tables from the lists. The stand-in's default font (used by texts whose font was never set) holds
// glyphs whose metrics follow the text engine's simple model (see TMP_TextLayout) for the Latin, punctuation
// and combining-mark ranges.
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.TextCore;
using UnityEngine.TextCore.LowLevel;

namespace TMPro
{
	public class TMP_Character
	{
		public TMP_Character(uint unicode, Glyph glyph)
		{
			this.unicode = unicode;
			this.glyph = glyph;
			glyphIndex = glyph.index;
		}

		public uint unicode { get; set; }
		public uint glyphIndex { get; set; }
		public Glyph glyph { get; set; }
	}

	public class TMP_FontFeatureTable
	{
		public List<GlyphPairAdjustmentRecord> glyphPairAdjustmentRecords { get; set; } = new List<GlyphPairAdjustmentRecord>();
	}

	public class TMP_FontAsset : ScriptableObject
	{
		public Material material { get; set; }
		public List<TMP_Character> characterTable { get; set; } = new List<TMP_Character>();
		public List<Glyph> glyphTable { get; set; } = new List<Glyph>();
		public TMP_FontFeatureTable fontFeatureTable { get; set; } = new TMP_FontFeatureTable();

		Dictionary<uint, TMP_Character> _characterLookup;
		Dictionary<uint, Glyph> _glyphLookup;

		public Dictionary<uint, TMP_Character> characterLookupTable { get { if (_characterLookup == null) ReadFontAssetDefinition(); return _characterLookup; } }
		public Dictionary<uint, Glyph> glyphLookupTable { get { if (_glyphLookup == null) ReadFontAssetDefinition(); return _glyphLookup; } }

		public void ReadFontAssetDefinition()
		{
			_glyphLookup = new Dictionary<uint, Glyph>();
			foreach (Glyph g in glyphTable) _glyphLookup[g.index] = g;
			_characterLookup = new Dictionary<uint, TMP_Character>();
			foreach (TMP_Character c in characterTable)
				if (_glyphLookup.TryGetValue(c.glyphIndex, out Glyph g)) { c.glyph = g; _characterLookup[c.unicode] = c; }
		}

		static TMP_FontAsset s_default;

		// The font a text gets until the program sets one.
		internal static TMP_FontAsset defaultFont
		{
			get
			{
				if (s_default != null) return s_default;
				const float size = 90f;
				s_default = ScriptableObject.CreateInstance<TMP_FontAsset>();
				s_default.name = "LiberationSans SDF";
				s_default.material = new Material(Shader.Find("TextMeshPro/Distance Field")) { name = "LiberationSans SDF Material" };
				uint[][] ranges = { new uint[] { 0x20, 0x7E }, new uint[] { 0xA0, 0x17F }, new uint[] { 0x300, 0x36F }, new uint[] { 0x2010, 0x2026 }, new uint[] { 0x20AC, 0x20AC } };
				foreach (uint[] range in ranges)
					for (uint u = range[0]; u <= range[1]; u++)
					{
						float advance = TMP_TextLayout.Advance((char)u, size, false);
						var glyph = new Glyph((uint)s_default.glyphTable.Count + 1, new GlyphMetrics(advance, size * (TMP_TextLayout.GlyphTop - TMP_TextLayout.GlyphBottom), 0f, size * TMP_TextLayout.GlyphTop, advance));
						s_default.glyphTable.Add(glyph);
						s_default.characterTable.Add(new TMP_Character(u, glyph));
					}
				return s_default;
			}
		}
	}
}
