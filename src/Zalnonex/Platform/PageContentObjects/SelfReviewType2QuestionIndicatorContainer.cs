/*
 * Sets up an empty GameObject as a layout container that stretches to its parent and sizes its
 * width to its content, and can give back one interaction instruction aimed just outside that
 * container. Both theme XML nodes and the instruction text must be set before Start runs.
 * GetInteractionInstructions uses the RectTransform that Start adds, so it has to be called after
 * Start.
 */
#define ZALNONEX_PLATFORM_ENABLE_CONTRACT_CHECKING

using System.Xml;
using System.Collections.Generic;
using Zalnonex.Platform.InteractionTrapping;
using Zalnonex.Platform.Extensions;
using Zalnonex.Platform.Theming;
using UnityEngine;
using UnityEngine.UI;

namespace Zalnonex.Platform.PageContentObjects
{
	public class SelfReviewType2QuestionIndicatorContainer: MonoBehaviour, IThemed, IInstructable
	{		
		private XmlNode _fullThemeXml;
		public XmlNode fullThemeXml { protected get { return _fullThemeXml; } set { _fullThemeXml = value; } }		
		private XmlNode _localThemeXml;
		public XmlNode localThemeXml { protected get { return _localThemeXml; } set { _localThemeXml = value; } }
		private string _interactionInstructions;
		public string interactionInstructions { set { _interactionInstructions = value; } }
		private RectTransform _rectTransformComponent;

		private void VerifyDependencies()
		{			
			// All three fields are set from outside before Start, so a missing assignment shows up
			// here rather than later as a null reference.
			Contract.Requires(_fullThemeXml != null, "_fullThemeXml is not null");
			Contract.Requires(_localThemeXml != null, "_localThemeXml is not null");
			Contract.Requires(_interactionInstructions != null, "_interactionInstructions is not null");
		}

		void Awake()
		{
			
		}

		void Start()
		{
			VerifyDependencies();
			
			//Add a RectTransform so it can be used by a InteractionInstruction
			_rectTransformComponent = gameObject.AddComponent<RectTransform>();
			// Anchors from (0,0) to (1,1) stretch the container over its parent, and the pivot at
			// (0,1) is its top-left corner.
			_rectTransformComponent.anchorMin = new Vector2(0,0);
			_rectTransformComponent.anchorMax = new Vector2(1,1);
			_rectTransformComponent.pivot = new Vector2(0,1);
			
			//Control the size of the container
			gameObject.AddComponent<VerticalLayoutGroup>();
			ContentSizeFitter csfComponent = gameObject.AddComponent<ContentSizeFitter>();
			// The width follows the preferred width that the VerticalLayoutGroup reports, while
			// the height is left as it is set.
			csfComponent.horizontalFit = ContentSizeFitter.FitMode.PreferredSize;
			csfComponent.verticalFit = ContentSizeFitter.FitMode.Unconstrained;
		}

		public bool requiresInteractionIcon { get { return true; } }

		public List<InteractionInstruction> GetInteractionInstructions(string mainInstructionText)
		{
			List<InteractionInstruction> instructions = new List<InteractionInstruction>();

			string captionText = _interactionInstructions;
			// An empty caption gives back an empty list, so no instruction is made.
			if(captionText != "")
			{
				// The same direction value goes into AdjustForDirection and into the instruction,
				// so the adjusted point and the pointer direction match.
				int direction = 8;
				
				//Get the center of the container
				Vector2 pointToAdjusted = _rectTransformComponent.GetWorldRect().center;				

				//Adjust the pointing location so that it is just outside the container
				pointToAdjusted = InteractionInstruction.AdjustForDirection(pointToAdjusted, _rectTransformComponent, direction, false);

				GameObject go = new GameObject();
				go.transform.SetParent(gameObject.transform, false);

				InteractionInstruction flagInstruction = go.AddComponent<InteractionInstruction>();
				flagInstruction.fullThemeXml = fullThemeXml;
				// The local theme comes from a fixed path in the full theme, not from this
				// container's localThemeXml.
				flagInstruction.localThemeXml = fullThemeXml.SelectSingleNode("template_component/content/interaction_instructions/instructions");
				flagInstruction.caption = captionText;
				flagInstruction.pointTo = pointToAdjusted;
				flagInstruction.direction = direction;
				flagInstruction.flags = InteractionInstruction.Flags.Normal;

				instructions.Add(flagInstruction);
			}

			return instructions;
		}
	}
}
