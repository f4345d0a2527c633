using System.Collections.Generic;
using System.Xml;
using UnityEngine;
using Zalnonex.Platform.Extensions;
using Zalnonex.Platform.InteractionTrapping;
using Zalnonex.Platform.UserInterface;

namespace Zalnonex.Platform.PagePresenters
{
	/// <summary>
	/// A page shown in steps: step 0 is the page's own content, then each content part of each branch, under a header (Step 1,
	/// Step 2a...). The steps navigation (@navigation_type: bar, arrows or wheel; bar by default) and the page's next and back
	/// move through the steps; next and back leave the page only beyond its first and last step. The page is complete once
	/// every step has been shown.
	/// </summary>
	public class StepsPage : PagePresenterBase
	{
		private StepsPageNavigationBase _navigationComponent;

		protected override void Start()
		{
			base.Start();

			GameObject navigation = new GameObject("Steps Page Navigation");
			navigation.transform.SetParent(gameObject.transform, false);
			switch (xml.GetString("@navigation_type"))
			{
				case PageNavigationTypeValue.WHEEL:
					_navigationComponent = navigation.AddComponent<StepsPageNavigationWheel>();
					break;
				case PageNavigationTypeValue.ARROWS:
					_navigationComponent = navigation.AddComponent<StepsPageNavigationArrows>();
					break;
				default:
					_navigationComponent = navigation.AddComponent<StepsPageNavigationBar>();
					break;
			}
			_navigationComponent.fullThemeXml = fullThemeXml;
			_navigationComponent.localThemeXml = localThemeXml.SelectSingleNode("steps_page/navigation");
			_navigationComponent.xml = xml;
			_navigationComponent.OnNavigate += OnNavigate;

			ShowCurrentStep();
		}

		protected override void OnDestroy()
		{
			base.OnDestroy();

			if (_navigationComponent != null)
			{
				Destroy(_navigationComponent.gameObject);
			}
		}

		//-------------------------
		private void OnNavigate(StepsPageNavigationBase target)
		{
			ShowCurrentStep();
		}

		// The current step's content under its header.
		private void ShowCurrentStep()
		{
			XmlNode stepXml;
			if (_navigationComponent.currentBranchNumber == 0)
			{
				stepXml = xml.Clone();
			}
			else
			{
				stepXml = xml.SelectSingleNode("branch[" + _navigationComponent.currentBranchNumber + "]/content[" + _navigationComponent.currentBranchPartNumber + "]").Clone();
			}
			XmlNode headerXml = stepXml.PrependChild("<H4><text></text></H4>");
			headerXml.SelectSingleNode("text").InnerText = _navigationComponent.GetThemedHeader();

			// The page takes away all its children but its panels when its items change: the navigation stays out meanwhile.
			_navigationComponent.transform.SetParent(null, false);
			ProcessXml(stepXml, true, false, true);
			_navigationComponent.transform.SetParent(gameObject.transform, false);
		}

		protected override bool PreProcessNode(XmlNode child)
		{
			return child.LocalName == "branch";
		}

		protected override void AllItemsDisplayed()
		{
			base.AllItemsDisplayed();

			if (!completed && _navigationComponent.allStepsVisited)
			{
				DispatchInteractionComplete();
			}
		}

		//-------------------------
		public override bool NavigateForward()
		{
			return _navigationComponent.NavigateForward();
		}

		public override bool NavigateBack()
		{
			return _navigationComponent.NavigateBack();
		}

		public override bool requiresInteractionIcon
		{
			get { return _navigationComponent.requiresInteractionIcon; }
		}

		public override List<InteractionInstruction> GetInteractionInstructions(string mainInstructionText)
		{
			List<InteractionInstruction> interactionInstructions = base.GetInteractionInstructions(mainInstructionText);
			interactionInstructions.AddRange(_navigationComponent.GetInteractionInstructions(mainInstructionText));
			return interactionInstructions;
		}
	}
}
