// Stand-in for TextMesh Pro: what a text's last mesh update produced (TMP_Text.textInfo): every parsed
// character with its line, style and corners in the text's local space, the lines, the links, and the mesh
// (4 vertices a visible character: bottom left, top left, top right, bottom right). The arrays may be longer
// than the counts.
using UnityEngine;

namespace TMPro
{
	public struct TMP_CharacterInfo
	{
		public char character;
		public bool isVisible;
		public int lineNumber;
		public int vertexIndex;
		public int materialReferenceIndex;
		public FontStyles style;
		public Color32 color;
		public Vector3 origin, bottomLeft, topLeft, topRight, bottomRight;
		public float xAdvance, ascender, descender;
	}

	public struct TMP_LineInfo
	{
		public int characterCount, firstCharacterIndex, lastCharacterIndex;
		public float ascender, baseline, descender, lineHeight, width;
	}

	public struct TMP_LinkInfo
	{
		public TMP_Text textComponent;
		public int linkTextfirstCharacterIndex, linkTextLength;
		internal string _id, _text;

		public string GetLinkID() => _id;
		public string GetLinkText() => _text;
	}

	public struct TMP_MeshInfo
	{
		public Vector3[] vertices;
		public Color32[] colors32;
		public int vertexCount;
	}

	public class TMP_TextInfo
	{
		public TMP_Text textComponent;
		public int characterCount, lineCount, linkCount;
		public TMP_CharacterInfo[] characterInfo = new TMP_CharacterInfo[8];
		public TMP_LineInfo[] lineInfo = new TMP_LineInfo[2];
		public TMP_LinkInfo[] linkInfo = new TMP_LinkInfo[0];
		public TMP_MeshInfo[] meshInfo = { new TMP_MeshInfo { vertices = new Vector3[0], colors32 = new Color32[0] } };

		public TMP_TextInfo(TMP_Text textComponent) => this.textComponent = textComponent;
	}
}
