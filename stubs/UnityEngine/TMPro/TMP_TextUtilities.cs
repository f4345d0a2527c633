// Stand-in for TextMesh Pro: TMP_TextUtilities, hit tests against a text's last mesh update (its textInfo).
// Positions are screen points; the stand-in's canvas maps screen space onto world space one to one, so a
// point is taken onto the text's plane as it is and brought into the text's local space (the camera is not
// needed for that).
using UnityEngine;

namespace TMPro
{
	public static class TMP_TextUtilities
	{
		static Vector3 Local(TMP_Text text, Vector3 position)
			=> text.rectTransform.InverseTransformPoint(new Vector3(position.x, position.y, text.rectTransform.position.z));

		// The line nearest to the point vertically (the one containing it if any), or -1 without lines.
		public static int FindNearestLine(TMP_Text text, Vector3 position, Camera camera)
		{
			Vector3 p = Local(text, position);
			TMP_TextInfo info = text.textInfo;
			int nearest = -1;
			float best = float.MaxValue;
			for (int i = 0; i < info.lineCount; i++)
			{
				TMP_LineInfo line = info.lineInfo[i];
				if (p.y <= line.ascender && p.y >= line.descender) return i;
				float distance = Mathf.Min(Mathf.Abs(p.y - line.ascender), Mathf.Abs(p.y - line.descender));
				if (distance < best) { best = distance; nearest = i; }
			}
			return nearest;
		}
	}
}
