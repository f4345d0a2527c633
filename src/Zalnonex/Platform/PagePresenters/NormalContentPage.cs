using System.Xml;
using UnityEngine;
using Zalnonex.Platform.InteractionTrapping;

namespace Zalnonex.Platform.PagePresenters
{
	/// <summary>
	/// A page (or a branch's content part) of text, headers, bullets, media, branch links and inline questions.
	/// The page is complete once it is displayed and every trap of its items (questions answered, branches visited...) is released.
	/// </summary>
	public class NormalContentPage : PagePresenterBase
	{
		private TrappableTracker _trappableTrackerComponent;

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
		}

		protected override void PostProcessNode(XmlNode child, GameObject currentObject)
		{
			_trappableTrackerComponent.Add(currentObject);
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
