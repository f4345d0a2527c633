/*
 * Lays out ClassificationBin children in a bottom-centred horizontal row and builds an instruction
 * callout aimed at their combined bounds. Callers set both theme nodes and the instruction text
 * before Start, which verifies them and then adds the layout group. Once complete is set, no
 * further instructions are produced.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Linq;
using UnityEngine;
using UnityEngine.Assertions;
using UnityEngine.UI;
using Zalnonex.Platform.Extensions;
using Zalnonex.Platform.InteractionTrapping;
using Zalnonex.Platform.Theming;

namespace Zalnonex.Platform.PageContentObjects
{
	public class ClassificationBinContainer : MonoBehaviour, Zalnonex.Platform.Theming.IThemed, Zalnonex.Platform.InteractionTrapping.IInstructable
	{
		private const float GRID_SPACING = 20f;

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
		
		public string interactionInstructions
		{
			set
			{
				_interactionInstructions = value;
			}
		}
		
		private void VerifyDependencies()
		{
			Contract.Requires(_fullThemeXml != null, "_fullThemeXml is not null");
			Contract.Requires(_localThemeXml != null, "_localThemeXml is not null");
			Contract.Requires(_interactionInstructions != null, "_interactionInstructions is not null");
		}
		
		//
		// Constructors
		//
		
		private void Awake()
		{
			// Anchors stretch the container over its parent, and the pivot sits at the top-left
			// corner.
			_rectTransformComponent = gameObject.AddComponent<RectTransform>();
			_rectTransformComponent.anchorMin = new Vector2(Convert.ToSingle(0), Convert.ToSingle(0));
			_rectTransformComponent.anchorMax = new Vector2(Convert.ToSingle(1), Convert.ToSingle(1));
			_rectTransformComponent.pivot = new Vector2(Convert.ToSingle(0), Convert.ToSingle(1));
		}

		private void Start()
		{
			VerifyDependencies();
			
			HorizontalLayoutGroup bottomHorizontalLayoutGroupComponent = gameObject.AddComponent<HorizontalLayoutGroup>();
			bottomHorizontalLayoutGroupComponent.spacing = GRID_SPACING;
			bottomHorizontalLayoutGroupComponent.childAlignment = TextAnchor.LowerCenter;
			// Bins keep their own heights and line up along the bottom edge.
			bottomHorizontalLayoutGroupComponent.childForceExpandHeight = false;
		}

		//
		// Public interface
		//

		private bool _complete;
		/// <summary>
		/// Only the setter is public; the flag is read internally to suppress instructions.
		/// </summary>
		public bool complete // complete means one of the bins was selected
		{
			private get
			{
				return _complete;
			}
			set
			{
				_complete = value;
			}
		}
		
		//
		// IInstructable
		//
		
		public bool requiresInteractionIcon
		{
			get
			{
				return true;
			}
		}
		
		public List<InteractionInstruction> GetInteractionInstructions(string mainInstructionText)
		{
			List<InteractionInstruction> result = new List<InteractionInstruction>();

			// only if the classification has not been completed
			if(!_complete)
			{
				// An empty instruction string yields no callout.
				string instruction = _interactionInstructions;
				if(instruction != "")
				{
					int direction = 6;
			
					Vector2 pointTo = new Vector2();
					
					// Seeded with extremes so the first bin found sets the bounds.
					float minXValue = float.MaxValue;
					float maxXValue = float.MinValue;
					float minYValue = float.MaxValue;
					float maxYValue = float.MinValue;
					foreach(Transform transform in base.transform)
					{
						ClassificationBin bin = transform.gameObject.GetComponent<ClassificationBin>();
						if(bin != null)
						{
							// The bounds grow to the union of all bin rects, e.g. bins spanning x
							// 0–200 and 220–420 give 0–420.
							minXValue = Mathf.Min(minXValue, bin.rect.xMin);
							maxXValue = Mathf.Max(maxXValue, bin.rect.xMax);
							minYValue = Mathf.Min(minYValue, bin.rect.yMin);
							maxYValue = Mathf.Max(maxYValue, bin.rect.yMax);
						}
					}

					// The callout target is derived from the combined box rather than from any
					// single bin.
					pointTo = InteractionInstruction.GetWorldPointTo(minXValue, minYValue, maxXValue, maxYValue, direction);
					
					GameObject gameObject = new GameObject();
					// base.gameObject is needed because the local variable hides the inherited
					// property.
					gameObject.transform.SetParent(base.gameObject.transform, false);
					InteractionInstruction interactionInstructionComponent = gameObject.AddComponent<InteractionInstruction>();
					interactionInstructionComponent.fullThemeXml = _fullThemeXml;
					// Unlike CalculationPageAnswerBox, the callout uses the local theme node the
					// caller provided.
					interactionInstructionComponent.localThemeXml = _localThemeXml;
					interactionInstructionComponent.caption = instruction;
					interactionInstructionComponent.pointTo = pointTo;
					interactionInstructionComponent.direction = direction;
					interactionInstructionComponent.flags = InteractionInstruction.Flags.Normal;
					
					result.Add(interactionInstructionComponent);
				}
			}
			
			return result;
		}
		
		//
		// Properties
		// 
		
		private XmlNode _fullThemeXml;
		private XmlNode _localThemeXml;
		private string _interactionInstructions;

		/// <summary>
		/// Created in Awake, which Unity runs before Start adds the layout group.
		/// </summary>
		private RectTransform _rectTransformComponent;
    }
}
