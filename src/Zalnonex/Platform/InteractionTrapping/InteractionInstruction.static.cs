/*
 * Static placement helpers for interaction instructions, plus a factory for the default
 * instruction. GetDirection places a target on a 3x3 grid of the screen, optionally uses free
 * space to decide, and can restrict the result to cardinal or diagonal values, unless XML gives an
 * explicit @instruction. GetWorldPointTo turns a target rectangle and a direction into the edge
 * midpoint or corner the arrow should touch. AdjustForDirection moves a center point outward by
 * half a rectangle's or text's size in the same sense. GetDefaultInstructions creates the
 * component and sets the properties that its Start consumes.
 */
using UnityEngine;
using Zalnonex.Platform.Extensions;
using System.Collections.Generic;
using System.Xml;
using System;
using Zalnonex.Platform.TextField;

namespace Zalnonex.Platform.InteractionTrapping
{
	public sealed partial class InteractionInstruction
	{
		/// <summary>
		/// Moves a center point to the side that faces the caption; without fitting it lands where
		/// GetWorldPointTo would for the same rectangle. Half extents are multiplied by lossyScale;
		/// with fitToCircle the diagonal offsets are multiplied by cos 45° ≈ 0.7071, so the point
		/// lands on the ellipse inscribed in the rectangle rather than on its corner. For a width
		/// of 200 at scale 1, Up-left with fitting moves x by +70.71; cardinal offsets ignore
		/// fitScale.
		/// </summary>
		public static Vector2 AdjustForDirection(Vector2 pointTo, RectTransform rectTransform, int direction, bool fitToCircle = false)
		{
			Vector2 fitScale = new Vector2(1, 1);
			if (fitToCircle == true)
			{
				fitScale.x = (float)Math.Cos((float)Math.PI * 0.25f);
				fitScale.y = (float)Math.Sin((float)Math.PI * 0.25f);
			}
			if (direction != 0 /* None */)
			{
				if (direction == 1 /* Up-left */)
				{
					pointTo.x += rectTransform.rect.width * 0.5f * rectTransform.transform.lossyScale.x * fitScale.x;
					pointTo.y -= rectTransform.rect.height * 0.5f * rectTransform.transform.lossyScale.y * fitScale.x;
				}
				else if (direction == 2 /* Up */)
				{
					pointTo.y -= (rectTransform.rect.height * 0.5f) * rectTransform.transform.lossyScale.y;
				}
				else if (direction == 3 /* Up-right */)
				{
					pointTo.x -= rectTransform.rect.width * 0.5f * rectTransform.transform.lossyScale.x * fitScale.x;
					pointTo.y -= rectTransform.rect.height * 0.5f * rectTransform.transform.lossyScale.y * fitScale.x;
				}
				else if (direction == 4 /* Right */)
				{
					pointTo.x -= (rectTransform.rect.width * 0.5f) * rectTransform.transform.lossyScale.x;
				}
				else if (direction == 5 /* Down-right */)
				{
					pointTo.x -= rectTransform.rect.width * 0.5f * rectTransform.transform.lossyScale.x * fitScale.x;
					pointTo.y += rectTransform.rect.height * 0.5f * rectTransform.transform.lossyScale.y * fitScale.x;
				}
				else if (direction == 6 /* Down */)
				{
					pointTo.y += (rectTransform.rect.height * 0.5f) * rectTransform.transform.lossyScale.y;
				}
				else if (direction == 7 /* Down-left */)
				{
					pointTo.x += rectTransform.rect.width * 0.5f * rectTransform.transform.lossyScale.x * fitScale.x;
					pointTo.y += rectTransform.rect.height * 0.5f * rectTransform.transform.lossyScale.y * fitScale.x;
				}
				else if (direction == 8 /* Left */)
				{
					pointTo.x += (rectTransform.rect.width * 0.5f) * rectTransform.transform.lossyScale.x;
				}
			}

			return pointTo;
		}

		/// <summary>
		/// Same offsets taken from the text's world bounds, which are already in world units, so
		/// there is no lossyScale factor and no circle fitting.
		/// </summary>
		public static Vector2 AdjustForDirection(Vector2 pointTo, TextFieldBase textFieldBase, int direction)
		{
			if (direction != 0 /* None */)
			{
				if (direction == 1 /* Up-left */)
				{
					pointTo.x += (textFieldBase.worldTextBounds.width * 0.5f);
					pointTo.y -= (textFieldBase.worldTextBounds.height * 0.5f);
				}
				else if (direction == 2 /* Up */)
				{
					pointTo.y -= (textFieldBase.worldTextBounds.height * 0.5f);
				}
				else if (direction == 3 /* Up-right */)
				{
					pointTo.x -= (textFieldBase.worldTextBounds.width * 0.5f);
					pointTo.y -= (textFieldBase.worldTextBounds.height * 0.5f);
				}
				else if (direction == 4 /* Right */)
				{
					pointTo.x -= (textFieldBase.worldTextBounds.width * 0.5f);
				}
				else if (direction == 5 /* Down-right */)
				{
					pointTo.x -= (textFieldBase.worldTextBounds.width * 0.5f);
					pointTo.y += (textFieldBase.worldTextBounds.height * 0.5f);
				}
				else if (direction == 6 /* Down */)
				{
					pointTo.y += (textFieldBase.worldTextBounds.height * 0.5f);
				}
				else if (direction == 7 /* Down-left */)
				{
					pointTo.x += (textFieldBase.worldTextBounds.width * 0.5f);
					pointTo.y += (textFieldBase.worldTextBounds.height * 0.5f);
				}
				else if (direction == 8 /* Left */)
				{
					pointTo.x += (textFieldBase.worldTextBounds.width * 0.5f);
				}
			}

			return pointTo;
		}

		/// <summary>
		/// Converts the transform to its world rectangle and defers to the bounds overload.
		/// </summary>
		public static Vector2 GetWorldPointTo(RectTransform rectTransform, int direction)
		{
			var worldRectangle = rectTransform.GetWorldRect();
			return GetWorldPointTo(worldRectangle, direction);
		}

		public static Vector2 GetWorldPointTo(Rect worldRectangle, int direction)
		{
			return GetWorldPointTo(worldRectangle.xMin, worldRectangle.yMin, worldRectangle.xMax, worldRectangle.yMax, direction);
		}

		/// <summary>
		/// Returns the point on the target's bounds nearest the caption. For Up-left the caption
		/// sits lower-right, so the point is (maxX, minY). Direction 0 gives the center, and any
		/// value outside 0 to 8 leaves the zero vector.
		/// </summary>
		public static Vector2 GetWorldPointTo(float minX, float minY, float maxX, float maxY, int direction)
		{
			var pointTo = new Vector2();
			if (direction == 0 /* None */)
			{
				pointTo.x = (minX + maxX) * 0.5f;
				pointTo.y = (minY + maxY) * 0.5f;
			}
			else if (direction == 1 /* Up-left */)
			{
				pointTo.x = maxX;
				pointTo.y = minY;
			}
			else if (direction == 2 /* Up */)
			{
				pointTo.x = (minX + maxX) * 0.5f;
				pointTo.y = minY;
			}
			else if (direction == 3 /* Up-right */)
			{
				pointTo.x = minX;
				pointTo.y = minY;
			}
			else if (direction == 4 /* Right */)
			{
				pointTo.x = minX;
				pointTo.y = (minY + maxY) * 0.5f;
			}
			else if (direction == 5 /* Down-right */)
			{
				pointTo.x = minX;
				pointTo.y = maxY;
			}
			else if (direction == 6 /* Down */)
			{
				pointTo.x = (minX + maxX) * 0.5f;
				pointTo.y = maxY;
			}
			else if (direction == 7 /* Down-left */)
			{
				pointTo.x = maxX;
				pointTo.y = maxY;
			}
			else if (direction == 8 /* Left */)
			{
				pointTo.x = maxX;
				pointTo.y = (minY + maxY) * 0.5f;
			}

			return pointTo;
		}

		/// <summary>
		/// True only if values[index] is strictly greater than every other value, so ties return
		/// false. An out-of-range index returns false and a single value returns true; for (300,
		/// 300, 100, 50), index 0 is false because index 1 ties.
		/// </summary>
		private static bool IndexedValueIsGreaterThanOthers(int index, params float[] values)
		{
			if (index < 0 || index > (values.Length - 1))
			{
				return false;
			}

			if (values.Length == 0)
			{
				return false;
			}

			if (values.Length == 1)
			{
				return true;
			}

			float valueLargest = values[index];
			for (int i = 0; i < values.Length; i++)
			{
				if (i != index && values[i] >= valueLargest)
				{
					return false;
				}
			}

			return true;
		}
		/// <summary>
		/// Uses only the rectangle's center, through the private point overload, so the middle cell
		/// is decided by half height rather than by free space.
		/// </summary>
		public static int GetDirection(RectTransform rectTransform, XmlNode xmlWithInstructionAttribute = null)
		{
			return GetDirection(rectTransform.GetWorldRect().center, xmlWithInstructionAttribute);
		}

		public static int GetDirection(Rect worldRectangle, XmlNode xmlWithInstructionAttribute = null, bool allowCardinalDirections = true, bool allowSubcardinalDirections = true)
		{
			if (xmlWithInstructionAttribute != null && xmlWithInstructionAttribute.NodeExists("@instruction") == true)
			{
				return xmlWithInstructionAttribute.GetInt("@instruction");
			}

			Vector2 pointTo = worldRectangle.center;

			int direction = 0;
			if (pointTo.x > Screen.width * 0.6666667f)
			{
				if (pointTo.y > Screen.height * 0.6666667f)
				{
					direction = 3;
				}
				else if (pointTo.y > Screen.height * 0.33333334f)
				{
					direction = 4;
				}
				else
				{
					direction = 5;
				}
			}
			else if (pointTo.x > Screen.width * 0.33333334f)
			{
				if (pointTo.y > Screen.height * 0.6666667f)
				{
					direction = 2;
				}
				else if (pointTo.y > Screen.height * 0.33333334f)
				{
					// Centered target: the side with strictly the most free space picks the
					// direction (left 4, right 7, down 6, up 2). If no single side is largest, the
					// upper half gives 2 and the lower half 6.
					float spaceLeft = worldRectangle.xMin;
					float spaceRight = Screen.width - worldRectangle.xMax;
					float spaceDown = worldRectangle.yMin;
					float spaceUp = Screen.height - worldRectangle.yMax;
					
					if (IndexedValueIsGreaterThanOthers(0, spaceLeft, spaceRight, spaceDown, spaceUp))
					{
						direction = 4;
					}
					else if (IndexedValueIsGreaterThanOthers(1, spaceLeft, spaceRight, spaceDown, spaceUp))
					{
						direction = 7;
					}
					else if (IndexedValueIsGreaterThanOthers(2, spaceLeft, spaceRight, spaceDown, spaceUp))
					{
						direction = 6;
					}
					else if (IndexedValueIsGreaterThanOthers(3, spaceLeft, spaceRight, spaceDown, spaceUp))
					{
						direction = 2;
					}
					else if (pointTo.y > Screen.height * 0.5f)
					{
						direction = 2;
					}
					else
					{
						direction = 6;
					}
				}
				else
				{
					direction = 6;
				}
			}
			else if (pointTo.y > Screen.height * 0.6666667f)
			{
				direction = 1;
			}
			else if (pointTo.y > Screen.height * 0.33333334f)
			{
				direction = 8;
			}
			else
			{
				direction = 7;
			}

			/* 	Make sure that only certain directions are selected.

				So we translate the directions to a supercardinal direction, and then pick.
			*/
			if (allowCardinalDirections == false && allowSubcardinalDirections == false)
			{
				// With both kinds disallowed, no direction remains.
				direction = 0;
			}
			else
			{
				if (allowCardinalDirections == false)
				{
					// Each cardinal result becomes one of its neighbouring diagonals by comparing
					// the two perpendicular gaps; ties take the second option, so Up with equal
					// left and right space becomes 3.
					if (direction == 2 || direction == 4 || direction == 6 || direction == 8)
					{
						float spaceLeft = worldRectangle.xMin;
						float spaceRight = Screen.width - worldRectangle.xMax;
						float spaceDown = worldRectangle.yMin;
						float spaceUp = Screen.height - worldRectangle.yMax;

						if (direction == 2) // Up
						{
							if (spaceRight > spaceLeft)
							{
								direction = 1; // Up-left
							}
							else
							{
								direction = 3; // Up-right
							}
						}
						else if (direction == 4) // Right
						{
							if (spaceUp > spaceDown)
							{
								direction = 3; // Up-right
							}
							else
							{
								direction = 5; // Down-right
							}
						}
						else if (direction == 6) // Down
						{
							if (spaceRight > spaceLeft)
							{
								direction = 7; // down-left
							}
							else
							{
								direction = 5; // down-right
							}
						}
						else if (direction == 8) // Left
						{
							if (spaceUp > spaceDown)
							{
								direction = 1; // up-left
							}
							else
							{
								direction = 7; // down-left
							}
						}
					}
				}

				if (allowSubcardinalDirections == false)
				{
					// Each diagonal becomes one of its two cardinal neighbours by comparing a
					// vertical gap with a horizontal one. Ties always take the horizontal
					// cardinal, so Up-left with equal up and right space becomes 8.
					if (direction == 1 || direction == 3 || direction == 5 || direction == 7)
					{
						float spaceLeft = worldRectangle.xMin;
						float spaceRight = Screen.width - worldRectangle.xMax;
						float spaceDown = worldRectangle.yMin;
						float spaceUp = Screen.height - worldRectangle.yMax;

						if (direction == 1) // Up-left
						{
							if (spaceUp > spaceRight)
							{
								direction = 2; // Up
							}
							else
							{
								direction = 8; // Left
							}
						}
						else if (direction == 3) // Up-right
						{
							if (spaceUp > spaceLeft)
							{
								direction = 2; // Up
							}
							else
							{
								direction = 4; // Right
							}
						}
						else if (direction == 5) // Down-right
						{
							if (spaceDown > spaceLeft)
							{
								direction = 6; // Down
							}
							else
							{
								direction = 4; // Right
							}
						}
						else if (direction == 7) // Down-left
						{
							if (spaceDown > spaceRight)
							{
								direction = 6; // Down
							}
							else
							{
								direction = 8; // Left
							}
						}
					}
				}
			}

			return direction;
		}

		/// <summary>
		/// Point-only version of the grid with no free-space test, so the middle cell splits at
		/// half height into 2 or 6.
		/// </summary>
		private static int GetDirection(Vector2 pointTo, XmlNode xmlWithInstructionAttribute = null)
		{
			if (xmlWithInstructionAttribute != null && xmlWithInstructionAttribute.NodeExists("@instruction") == true)
			{
				return xmlWithInstructionAttribute.GetInt("@instruction");
			}

			int direction = 0;
			if (pointTo.x > Screen.width * 0.6666667f)
			{
				if (pointTo.y > Screen.height * 0.6666667f)
				{
					direction = 3;
				}
				else if (pointTo.y > Screen.height * 0.33333334f)
				{
					direction = 4;
				}
				else
				{
					direction = 5;
				}
			}
			else if (pointTo.x > Screen.width * 0.33333334f)
			{
				if (pointTo.y > Screen.height * 0.6666667f)
				{
					direction = 2;
				}
				else if (pointTo.y > Screen.height * 0.33333334f)
				{
					if (pointTo.y > Screen.height * 0.5f)
					{
						direction = 2;
					}
					else
					{
						direction = 6;
					}
				}
				else
				{
					direction = 6;
				}
			}
			else if (pointTo.y > Screen.height * 0.6666667f)
			{
				direction = 1;
			}
			else if (pointTo.y > Screen.height * 0.33333334f)
			{
				direction = 8;
			}
			else
			{
				direction = 7;
			}

			return direction;
		}

		public static List<InteractionInstruction> GetDefaultInstructions(Transform parent, string mainInstructionText, XmlNode tagWithInstructionAttribute, XmlNode fullThemeXml)
		{
			var defaultInstructions = new List<InteractionInstruction>();

			string instruction = mainInstructionText.Trim();
			if (instruction != "")
			{
				int iconDirection = tagWithInstructionAttribute.GetInt("@instruction", 5 /* Down-right */);
				Vector2 defaultIconPointTo = new Vector2();

				var instructionGameObject = new GameObject();
				instructionGameObject.transform.SetParent(parent, false);
				var interactionInstructionComponent = instructionGameObject.AddComponent<InteractionInstruction>();
				interactionInstructionComponent.fullThemeXml = fullThemeXml;
				// The local theme is the instructions subtree of the full theme; Start asserts
				// that it was found.
				interactionInstructionComponent.localThemeXml = fullThemeXml.SelectSingleNode(
				"template_component/content/interaction_instructions/instructions");
				interactionInstructionComponent.caption = instruction;
				interactionInstructionComponent.pointTo = defaultIconPointTo;
				interactionInstructionComponent.direction = iconDirection;
				interactionInstructionComponent.flags = Flags.Default;

				defaultInstructions.Add(interactionInstructionComponent);
			}

			return defaultInstructions;
		}
	}
}
