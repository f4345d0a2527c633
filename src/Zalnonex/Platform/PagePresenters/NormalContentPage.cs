using System.Xml;
using UnityEngine;
using Zalnonex.Platform.Controls;
using Zalnonex.Platform.Extensions;
using Zalnonex.Platform.InteractionTrapping;
using Zalnonex.Platform.PageContentObjects;

namespace Zalnonex.Platform.PagePresenters
{
	/// <summary>
	/// A page (or a branch's content part) of text, headers, bullets, media, branch links and inline questions.
	/// The page is complete once it is displayed and every trap of its items (questions answered, branches visited...) is released.
	/// </summary>
	public class NormalContentPage : PagePresenterBase
	{
		private TrappableTracker _trappableTrackerComponent;
		private PageBranchZonepopPopup _zonepopPopup;

		protected override void Awake()
		{
			base.Awake();

			_trappableTrackerComponent = gameObject.AddComponent<TrappableTracker>();
			_trappableTrackerComponent.OnAllTrapsReleased += OnAllTrapsReleased;
		}

		protected override void Start()
		{
			base.Start();

			ProcessXml(xml, true);
		}

		protected override void OnDestroy()
		{
			base.OnDestroy();

			Destroy(_trappableTrackerComponent);
			if (_zonepopPopup != null)
			{
				_zonepopPopup.Dismiss();
			}
		}

		protected override void PostProcessNode(XmlNode child, GameObject currentObject)
		{
			_trappableTrackerComponent.Add(currentObject);

			if (currentObject != null && currentObject.TryGetComponent(out BranchLink branchLink))
			{
				branchLink.OnClick += target => OpenBranch(target.branchNumber, null);
				branchLink.OnEnter += target => HighlightBranch(target.branchNumber, false);
				branchLink.OnExit += target => HighlightBranch(0, false);
			}
			else if (currentObject != null && currentObject.TryGetComponent(out LoadedMedia loadedMedia))
			{
				loadedMedia.OnControlClickBranch += target => OpenBranch(target.branchNumber, target);
				loadedMedia.OnControlEnterBranch += target => HighlightBranch(target.branchNumber, true);
				loadedMedia.OnControlExitBranch += target => HighlightBranch(0, true);
				// A zoompop page's media asks for the branch's bubble once it has zoomed in on the branch, and for it to go as it zooms out.
				loadedMedia.OnRequestZoompopOpen += (branch, targetRectangle) =>
					OpenZonepopPopup(branch, layoutPanelMediaComponent.ControlsForBranch(branch.SelectNodes("preceding-sibling::branch").Count + 1), targetRectangle);
				loadedMedia.OnRequestZoompopClose += () =>
				{
					if (_zonepopPopup != null)
					{
						_zonepopPopup.Dismiss();
					}
				};
			}
		}

		// A branch link and the media controls of the same branch are highlighted together while one of them is hovered
		// (0: none).
		private void HighlightBranch(int branchNumber, bool respondingToControl)
		{
			layoutPanelTextComponent.UnhighlightAllBranches();
			layoutPanelMediaComponent.UnhighlightAllBranches();
			if (branchNumber > 0)
			{
				layoutPanelTextComponent.HighlightBranch(branchNumber, respondingToControl);
				layoutPanelMediaComponent.HighlightBranch(branchNumber, respondingToControl);
			}
		}

		// Shows the branch in a popup window, or in a zonepop bubble at the control on a zonepop page. A branch without parts
		// (picflip, zoompan: the media shows it while its link is hovered) is visited when chosen, one with parts once its
		// popup is dismissed with all of them completed.
		private void OpenBranch(int branchNumber, Control control)
		{
			XmlNode branch = xml.SelectSingleNode("branch[" + branchNumber + "]");
			if (_zonepopPopup != null)
			{
				_zonepopPopup.Dismiss();
			}

			if (control != null && xml.GetInteractionType().IsZonepopType())
			{
				OpenZonepopPopup(branch, control, layoutPanelMediaComponent.ControlRectBranch(branchNumber));
			}
			else if (branch.SelectSingleNode("content") == null)
			{
				MarkBranchAsVisited(branch, branchNumber);
			}
			else
			{
				PageBranchPopup pageBranchPopup = MakePopup<PageBranchPopup>();
				pageBranchPopup.fullThemeXml = fullThemeXml;
				pageBranchPopup.localThemeXml = fullThemeXml.SelectSingleNode("template_component/content");
				pageBranchPopup.xml = branch;
				pageBranchPopup.OnDismissed += target => MarkBranchAsVisited(branch, branchNumber);
			}
		}

		private void OpenZonepopPopup(XmlNode branch, object target, Rect targetRectangle)
		{
			if (_zonepopPopup != null)
			{
				_zonepopPopup.Dismiss();
			}
			_zonepopPopup = MakePopup<PageBranchZonepopPopup>();
			_zonepopPopup.fullThemeXml = fullThemeXml;
			_zonepopPopup.localThemeXml = fullThemeXml.SelectSingleNode("template_component/content/zonepop_popup");
			_zonepopPopup.xml = branch;
			_zonepopPopup.target = target;
			_zonepopPopup.targetRectangle = targetRectangle;
			_zonepopPopup.zonepopAngle = branch.GetString("@zone_pop_angle");
			_zonepopPopup.zonepopLocation = "";
		}

		private T MakePopup<T>() where T : Component
		{
			GameObject popupGameObject = new GameObject();
			popupGameObject.transform.SetParent(Main.Instance.transform, false);
			return popupGameObject.AddComponent<T>();
		}

		private void MarkBranchAsVisited(XmlNode branch, int branchNumber)
		{
			foreach (XmlNode content in branch.SelectNodes("content"))
			{
				if (!Location.HasBeenCompleted(content))
				{
					return;
				}
			}
			layoutPanelTextComponent.MarkBranchAsVisited(branchNumber);
			layoutPanelTextComponent2?.MarkBranchAsVisited(branchNumber);
			layoutPanelMediaComponent.MarkBranchAsVisited(branchNumber);
		}

		protected override void AllItemsDisplayed()
		{
			base.AllItemsDisplayed();

			_trappableTrackerComponent.Begin();
		}

		private void OnAllTrapsReleased(TrappableTracker target)
		{
			target.OnAllTrapsReleased -= OnAllTrapsReleased;

			DispatchInteractionComplete();
		}
	}
}
