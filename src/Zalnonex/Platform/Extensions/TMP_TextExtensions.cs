using System.Collections.Generic;
using TMPro;
using UnityEngine;

namespace Zalnonex.Platform.Extensions
{
	/// <summary>
	/// TextMesh Pro text helpers: links under a point or the cursor, their rectangles, alignment tests and colouring.
	/// </summary>
	public static class TMP_TextExtensions
	{
		/// <summary>
		/// The index of the link under the mouse cursor, -1 for none.
		/// </summary>
		public static int GetLinkIndexUnderCursor(this TMP_Text instance)
		{
			return Camera.main != null ? instance.GetLinkIndex(Camera.main.ScreenToWorldPoint(Input.mousePosition)) : -1;
		}

		/// <summary>
		/// The index of the link at a world position, -1 for none.
		/// </summary>
		public static int GetLinkIndex(this TMP_Text instance, Vector2 worldPosition)
		{
			for (int linkIndex = 0; linkIndex < instance.textInfo.linkCount; linkIndex++)
			{
				foreach (Rect rect in instance.GetLinkWorldRects(linkIndex))
				{
					if (rect.Contains(worldPosition))
					{
						return linkIndex;
					}
				}
			}
			return -1;
		}

		/// <summary>
		/// The world rectangles of a link's visible characters, one per line.
		/// </summary>
		public static List<Rect> GetLinkWorldRects(this TMP_Text instance, int linkIndex)
		{
			var rects = new List<Rect>();
			TMP_TextInfo textInfo = instance.textInfo;
			if (linkIndex < 0 || linkIndex >= textInfo.linkCount)
			{
				return rects;
			}
			TMP_LinkInfo linkInfo = textInfo.linkInfo[linkIndex];
			int currentLine = -1;
			for (int i = linkInfo.linkTextfirstCharacterIndex; i < linkInfo.linkTextfirstCharacterIndex + linkInfo.linkTextLength && i < textInfo.characterCount; i++)
			{
				TMP_CharacterInfo characterInfo = textInfo.characterInfo[i];
				if (!characterInfo.isVisible)
				{
					continue;
				}
				Vector2 bottomLeft = instance.transform.TransformPoint(characterInfo.bottomLeft);
				Vector2 topRight = instance.transform.TransformPoint(characterInfo.topRight);
				Rect characterRect = Rect.MinMaxRect(Mathf.Min(bottomLeft.x, topRight.x), Mathf.Min(bottomLeft.y, topRight.y),
					Mathf.Max(bottomLeft.x, topRight.x), Mathf.Max(bottomLeft.y, topRight.y));
				if (characterInfo.lineNumber != currentLine)
				{
					currentLine = characterInfo.lineNumber;
					rects.Add(characterRect);
				}
				else
				{
					rects[rects.Count - 1] = rects[rects.Count - 1].Union(characterRect);
				}
			}
			return rects;
		}

		public static bool IsCenterAligned(this TMP_Text instance)
		{
			return ((int)instance.alignment & (0x02 | 0x20)) != 0;
		}

		public static bool IsRightAligned(this TMP_Text instance)
		{
			return ((int)instance.alignment & 0x04) != 0;
		}

		/// <summary>
		/// Colours the shown characters from startIndex to endIndex (both included).
		/// </summary>
		public static void SetTextColor(this TMP_Text instance, Color color, int startIndex, int endIndex)
		{
			TMP_TextInfo textInfo = instance.textInfo;
			Color32 color32 = color;
			for (int i = Mathf.Max(0, startIndex); i <= endIndex && i < textInfo.characterCount; i++)
			{
				TMP_CharacterInfo characterInfo = textInfo.characterInfo[i];
				if (!characterInfo.isVisible)
				{
					continue;
				}
				Color32[] colors = textInfo.meshInfo[characterInfo.materialReferenceIndex].colors32;
				for (int vertex = 0; vertex < 4; vertex++)
				{
					colors[characterInfo.vertexIndex + vertex] = color32;
				}
			}
			instance.UpdateVertexData(TMP_VertexDataUpdateFlags.Colors32);
		}
	}
}
