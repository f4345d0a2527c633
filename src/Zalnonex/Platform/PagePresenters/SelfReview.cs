using System.Xml;
using UnityEngine;
using Zalnonex.Platform.Extensions;
using Zalnonex.Platform.SplashScreens;
using Zalnonex.Platform.UserInterface.Windows;

namespace Zalnonex.Platform.PagePresenters
{
	/// <summary>
	/// Base of the self-review pages: a splash screen is shown first, the page loads (ContinueLoading) once it is removed.
	/// Checking the answers shows "N of M" in a remediation window; dismissing it completes the page.
	/// </summary>
	public abstract class SelfReview : PagePresenterBase
	{
		private SplashScreenSelfReview _splashScreenSelfReviewComponent;

		protected override void Start()
		{
			base.Start();

			GameObject splashScreen = new GameObject("Self Review Splash Screen");
			splashScreen.transform.SetParent(gameObject.transform, false);
			_splashScreenSelfReviewComponent = splashScreen.AddComponent<SplashScreenSelfReview>();
			_splashScreenSelfReviewComponent.fullThemeXml = fullThemeXml;
			_splashScreenSelfReviewComponent.localThemeXml = fullThemeXml.SelectSingleNode("template_component/splash_screen_self_review");
			_splashScreenSelfReviewComponent.OnSplashScreenRemoved += OnSplashScreenRemoved;
		}

		private void OnSplashScreenRemoved(SplashScreenSelfReview target)
		{
			target.OnSplashScreenRemoved -= OnSplashScreenRemoved;
			_splashScreenSelfReviewComponent = null;

			ContinueLoading();
		}

		/// <summary>
		/// Loads the page once the splash screen is removed.
		/// </summary>
		protected abstract void ContinueLoading();

		public bool splashScreenVisible
		{
			get
			{
				return _splashScreenSelfReviewComponent != null && _splashScreenSelfReviewComponent.gameObject.activeSelf;
			}
		}

		public void RemoveSplashScreen()
		{
			if (_splashScreenSelfReviewComponent != null)
			{
				_splashScreenSelfReviewComponent.RemoveSplashScreen();
			}
		}

		//-------------------------
		/// <summary>
		/// Shows how many of the questions are correct; remediationXml holds the strings.
		/// </summary>
		protected void ShowRemediation(int totalNumber, int numberCorrect, XmlNode remediationXml)
		{
			bool successful = numberCorrect >= totalNumber;
			string title = remediationXml.GetString(successful ? "successful/header/display_text" : "unsuccessful/header/display_text");
			string message = remediationXml.GetString("number_correct/display_text") + " " + numberCorrect + " "
				+ remediationXml.GetString("of_word/display_text") + " " + totalNumber;

			if (!successful)
			{
				message += "\n" + remediationXml.GetString("percentage/display_text") + " " + ((float)numberCorrect / (float)totalNumber).ToString("P1");
			}

			ShowRemediationWindow(title, message, successful, OnDismissedRemediationWindow);
		}

		protected virtual void OnDismissedRemediationWindow(RemediationWindow target)
		{
			target.OnDismissed -= OnDismissedRemediationWindow;

			DispatchShowInteractionInstructions(false);
			DispatchInteractionComplete();
		}

		/// <summary>
		/// Ends a display of the items: each flag says what to dispatch.
		/// </summary>
		protected void AllItemsDisplayed(bool dispatchDisplayComplete, bool showInteractionInstructions, bool hideInteractionInstructions, bool requestMarkComplete)
		{
			if (dispatchDisplayComplete)
			{
				DispatchDisplayComplete();
			}
			if (showInteractionInstructions)
			{
				DispatchShowInteractionInstructions(true);
			}
			if (hideInteractionInstructions)
			{
				DispatchShowInteractionInstructions(false);
			}
			if (requestMarkComplete)
			{
				DispatchRequestMarkComplete();
			}
		}
	}
}
