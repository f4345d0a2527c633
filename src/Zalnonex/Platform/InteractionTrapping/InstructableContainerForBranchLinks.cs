/*
 * Builds the interaction instructions for every BranchLink under this object. Links that need the
 * interaction icon are merged into one bounding box, and that box gets a single main instruction
 * pointing at it. Every other link adds its own instructions. The theme XML from the two setters
 * goes to the instruction created here, so set both before calling GetInteractionInstructions.
 */
using System.Collections.Generic;
using System.Xml;
using UnityEngine;
using Zalnonex.Platform.Extensions;
using Zalnonex.Platform.PageContentObjects;
using Zalnonex.Platform.Theming;

namespace Zalnonex.Platform.InteractionTrapping
{
	/// <summary>
	/// Gives the instructions of the branch links grouped under it: the main instruction once, pointing at the group of
	/// links still to visit, plus the messages of the links that are not available.
	/// </summary>
	public class InstructableContainerForBranchLinks : MonoBehaviour, IThemed, IInstructable
	{
		private XmlNode _fullThemeXml;
		private XmlNode _localThemeXml;

		public XmlNode fullThemeXml
		{
			set
			{
				_fullThemeXml = value;
			}
		}

		public XmlNode localThemeXml
		{
			set
			{
				_localThemeXml = value;
			}
		}

		public bool requiresInteractionIcon
		{
			get
			{
				foreach (BranchLink branchLink in gameObject.GetComponentsInChildren<BranchLink>())
				{
					if (branchLink.requiresInteractionIcon)
					{
						return true;
					}
				}
				return false;
			}
		}

		public List<InteractionInstruction> GetInteractionInstructions(string mainInstructionText)
		{
			List<InteractionInstruction> result = new List<InteractionInstruction>();

			// The bounds start inverted, so minX <= maxX below holds only when at least one link
			// that needs the icon was merged.
			float minX = float.MaxValue;
			float minY = float.MaxValue;
			float maxX = float.MinValue;
			float maxY = float.MinValue;
			foreach (BranchLink branchLink in gameObject.GetComponentsInChildren<BranchLink>())
			{
				if (branchLink.requiresInteractionIcon)
				{
					Rect rect = branchLink.rectText;
					minX = Mathf.Min(minX, rect.xMin);
					minY = Mathf.Min(minY, rect.yMin);
					maxX = Mathf.Max(maxX, rect.xMax);
					maxY = Mathf.Max(maxY, rect.yMax);
				}
				else
				{
					// These links build their own instructions, with an empty main text.
					result.AddRange(branchLink.GetInteractionInstructions(""));
				}
			}

			string caption = mainInstructionText.Trim();
			if (caption != "" && minX <= maxX)
			{
				// The box centre picks the direction; e.g. xMin 1000 and xMax 1400 on a 1920-wide
				// screen give a centre of 1200 > 960, so 4.
				int direction = (minX + maxX) * 0.5f > Screen.width * 0.5f ? 4 : 8;

				GameObject instructionGameObject = new GameObject();
				// With false, the new object keeps its local transform values, not its world ones.
				instructionGameObject.transform.SetParent(gameObject.transform, false);
				InteractionInstruction interactionInstruction = instructionGameObject.AddComponent<InteractionInstruction>();
				interactionInstruction.fullThemeXml = _fullThemeXml;
				interactionInstruction.localThemeXml = _localThemeXml;
				interactionInstruction.caption = caption;
				interactionInstruction.pointTo = InteractionInstruction.GetWorldPointTo(minX, minY, maxX, maxY, direction);
				interactionInstruction.direction = direction;
				interactionInstruction.flags = InteractionInstruction.Flags.BranchLink;

				result.Add(interactionInstruction);
			}

			return result;
		}
	}
}
