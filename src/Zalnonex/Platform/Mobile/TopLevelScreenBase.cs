/*
 * A base Unity component for full-screen mobile screens. On Awake it makes itself fill its parent,
 * gives itself a light grey background and stacks its children vertically. Callers inject two
 * theme XML nodes and an LMS object through write-only setters, and Start checks that each one is
 * present. MakeContainers reads both theme nodes, so it must run after injection; it builds a top
 * bar with left and right button groups, and a main content area whose left bar holds an
 * accordion. showContainers shows or hides those containers, and the ReportError overloads route
 * errors to an OK/Cancel dialog.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using System.Xml;
using Zalnonex.Platform.Theming;
using Zalnonex.Platform.Mobile.Lms;
using Zalnonex.Platform.UserInterface;
using Zalnonex.Platform.UserInterface.Windows;
using Zalnonex.Platform.Extensions;

namespace Zalnonex.Platform.Mobile
{
    public class TopLevelScreenBase	: MonoBehaviour, IThemed
	{
		#region Fields

		/// <summary>
		/// The whole theme document. It supplies the accordion's theme, the side bar width and the
		/// styling of themed error dialogs.
		/// </summary>
		private XmlNode _fullThemeXml;

		/// <summary>
		/// The theme node for this screen, read at "main/top_bar/..." paths for the top bar's
		/// height and background.
		/// </summary>
		private XmlNode _localThemeXml;

		private ZalnonexLms _zalnonexLms;

		private GameObject _topBarContainer;

		protected GameObject _topBarLeftButtonContainer;

		protected GameObject _topBarRightButtonContainer;

		protected GameObject _leftBarContainer;

		protected GameObject _mainContentContainer;

		protected GameObject _navigationButtonContainer;

		#endregion Fields

		#region Properties

		/// <summary>
		/// The setter is public so outside code can inject the node, while the getter is protected
		/// so only this class and subclasses can read it.
		/// </summary>
		public XmlNode fullThemeXml
		{
			protected get
			{
				return _fullThemeXml;
			}

			set
			{
				_fullThemeXml = value;
			}
		}

		public XmlNode localThemeXml
		{
			protected get
			{
				return _localThemeXml;
			}

			set
			{
				_localThemeXml = value;
			}
		}

		public ZalnonexLms zalnonexLms
		{
			protected get
			{
				return _zalnonexLms;
			}

			set
			{
				_zalnonexLms = value;
			}
		}

		#endregion Properties

		#region Methods


		/// <summary>
		/// Called from Start, it checks through Contract.Requires that each of the three injected
		/// dependencies has been set. Overrides can add further checks.
		/// </summary>
		protected virtual void VerifyDependencies()
		{
			Contract.Requires(_fullThemeXml != null, "_fullThemeXml is not null");

			Contract.Requires(_localThemeXml != null, "_localThemeXml is not null");

			Contract.Requires(_zalnonexLms != null, "_zalnonexLms is not null");
		}

		#region Unity Methods

		/// <summary>
		/// Anchors from 0 to 1 with zero offsets make this rect fill its parent exactly.
		/// </summary>
		protected virtual void Awake()
		{
			RectTransform rt = gameObject.AddComponent<RectTransform>();
			rt.anchorMin = new Vector2(0, 0);
			rt.anchorMax = new Vector2(1, 1);
			rt.offsetMin = new Vector2(0, 0);
			rt.offsetMax = new Vector2(0, 0);
			RawImage background = gameObject.AddComponent<RawImage>() as RawImage;
			background.color = new Color(.9f, .9f, .9f);

			//add the components that don't require dependency injection
			VerticalLayoutGroup verticalLayout = gameObject.AddComponent<VerticalLayoutGroup>();
			// Children keep their own heights instead of stretching to share the screen height.
			verticalLayout.childForceExpandHeight = false;
			verticalLayout.childAlignment = TextAnchor.UpperLeft;
		}

		/// <summary>
		/// Unity runs Start after Awake and before the first frame update, so properties set right
		/// after AddComponent are already in place when this check runs.
		/// </summary>
		protected virtual void Start()
		{
			VerifyDependencies();
		}

		#endregion Unity Methods

		/// <summary>
		/// The hierarchy built here is: this object holds the Top Bar (with its Left and Right
		/// containers) and Main Content. Main Content holds the Left Bar, which holds the accordion
		/// GameObject, whose panel holds the Navigation Button container. Each call creates new
		/// objects and overwrites the fields, so a second call leaves a duplicate set behind.
		/// </summary>
		protected void MakeContainers()
		{
			//Create the top bar for title and maximize and minimize buttons
			_topBarContainer = new GameObject("Top Bar Container");
			_topBarContainer.transform.SetParent(gameObject.transform, false);
			RectTransform topBarRectTransform = _topBarContainer.AddComponent<RectTransform>();
			topBarRectTransform.anchorMin = new Vector2(0, 0);
			topBarRectTransform.anchorMax = new Vector2(0, 1);
			topBarRectTransform.offsetMin = new Vector2(0f, 0f);
			topBarRectTransform.offsetMax = new Vector2(0f, 0f);
			topBarRectTransform.sizeDelta = new Vector2(0f, 0f);
			topBarRectTransform.pivot = new Vector2(0f, 1f);

			HorizontalLayoutGroup topBarHbox = _topBarContainer.AddComponent<HorizontalLayoutGroup>();
			topBarHbox.childAlignment = TextAnchor.MiddleLeft;
			topBarHbox.childForceExpandWidth = true;
			topBarHbox.childForceExpandHeight = false;

            //Add Layout Elements
            LayoutElement topBarLayout = _topBarContainer.AddComponent<LayoutElement>();
			// Preferred and minimum height take the same theme value, so the layout cannot shrink
			// the top bar below it.
			topBarLayout.preferredHeight = localThemeXml.GetFloat("main/top_bar/height");
			topBarLayout.minHeight = localThemeXml.GetFloat("main/top_bar/height");
			ContentSizeFitter topBarFitter = _topBarContainer.AddComponent<ContentSizeFitter>() as ContentSizeFitter;
			topBarFitter.verticalFit = ContentSizeFitter.FitMode.PreferredSize;

			_topBarContainer.AddComponent<RawImage>(localThemeXml.SelectSingleNode("main/top_bar/raw_image_rounded"));
            _topBarContainer.AddComponent<CanvasGroup>();

            //Create the main container
            _mainContentContainer = new GameObject("Main Content Container");
			_mainContentContainer.transform.SetParent(gameObject.transform, false);
			RectTransform mainRectTransform = _mainContentContainer.AddComponent<RectTransform>();
			mainRectTransform.anchorMin = new Vector2(0, 0);
			mainRectTransform.anchorMax = new Vector2(0, 1);
			mainRectTransform.offsetMin = new Vector2(0f, 0f);
			mainRectTransform.offsetMax = new Vector2(0f, 0f);
			mainRectTransform.sizeDelta = new Vector2(0f, 0f);
			mainRectTransform.pivot = new Vector2(0f, 1f);

			HorizontalLayoutGroup mainRectTransformHbox = _mainContentContainer.AddComponent<HorizontalLayoutGroup>();
			mainRectTransformHbox.childAlignment = TextAnchor.UpperCenter;
			mainRectTransformHbox.childForceExpandWidth = false;
			mainRectTransformHbox.childForceExpandHeight = false;
			mainRectTransformHbox.childAlignment = TextAnchor.UpperLeft;

			_mainContentContainer.AddComponent<CanvasGroup>();

			//Left Bar Container
			_leftBarContainer = new GameObject("Left Bar Container");
			_leftBarContainer.transform.SetParent(_mainContentContainer.transform, false);

			VerticalLayoutGroup leftBarVBox = _leftBarContainer.AddComponent<VerticalLayoutGroup>();
			leftBarVBox.childForceExpandWidth = false;
			leftBarVBox.childForceExpandHeight = false;

            _leftBarContainer.AddComponent<CanvasGroup>();

			//Navigations Buttons Container Inside the Accordion
			_navigationButtonContainer = new GameObject("Navigation Button Container");

			RectTransform navRectTransform = _navigationButtonContainer.AddComponent<RectTransform>();
			navRectTransform.anchorMin = new Vector2(0, 0);
			navRectTransform.anchorMax = new Vector2(0, 1);
			navRectTransform.offsetMin = new Vector2(0f, 0f);
			navRectTransform.offsetMax = new Vector2(0f, 0f);
			navRectTransform.sizeDelta = new Vector2(0f, 0f);
			navRectTransform.pivot = new Vector2(0f, 1f);

			VerticalLayoutGroup navigationButtonContainerVLayout = _navigationButtonContainer.AddComponent<VerticalLayoutGroup>();
			navigationButtonContainerVLayout.childAlignment = TextAnchor.UpperCenter;
			navigationButtonContainerVLayout.childForceExpandWidth = true;
			navigationButtonContainerVLayout.childForceExpandHeight = true;

			_navigationButtonContainer.AddComponent<LayoutElementMinMatchPreferred>().matchWidth = true;
			_navigationButtonContainer.AddComponent<CanvasGroup>();

			GameObject accordionGO = new GameObject();
			accordionGO.gameObject.transform.SetParent(_leftBarContainer.transform, false);
			Accordion accordion = accordionGO.AddComponent<Accordion>();
			accordion.fullThemeXml = fullThemeXml; //dependency injection
			// The accordion's local theme comes from the full theme document, not from this
			// screen's local theme.
			accordion.localThemeXml = fullThemeXml.SelectSingleNode("template_component/content/accordion"); //dependency injection
			accordion.showExpandCollapseButton = true;
			accordion.collapseUnfocusedPanels = true;
			accordion.verticalAlignType = Accordion.VerticalAlign.top;

			LayoutElement layout = accordionGO.AddComponent<LayoutElement>();
			// The accordion's minimum width comes from the full theme, and a flexibleHeight of 1
			// lets it take the spare vertical space in the left bar.
			layout.minWidth = fullThemeXml.GetFloat("mobile/main/side_bar/width");
			layout.flexibleHeight = 1;

			RawImage navBackground = _navigationButtonContainer.AddComponent<RawImage>();
			navBackground.color = new Color(1, 1, 1);
			accordion.AddAccordionPanel(new GameObject(), _navigationButtonContainer, false);

			//Left Bar Buttons

			_topBarLeftButtonContainer = new GameObject("Top Bar Left Container");
			_topBarLeftButtonContainer.transform.SetParent(_topBarContainer.transform, false);
			HorizontalLayoutGroup topBarLeftButtonHBox = _topBarLeftButtonContainer.AddComponent<HorizontalLayoutGroup>();
			topBarLeftButtonHBox.childForceExpandWidth = false;
			topBarLeftButtonHBox.childAlignment = TextAnchor.MiddleLeft;
			topBarLeftButtonHBox.padding = new RectOffset(10, 10, 10, 10); //this padding is left, right, top, bottom
			topBarLeftButtonHBox.spacing = 10;

			_topBarLeftButtonContainer.AddComponent<CanvasGroup>();

			//Right Bar Buttons


			_topBarRightButtonContainer = new GameObject("Top Bar Right Container");
			_topBarRightButtonContainer.transform.SetParent(_topBarContainer.transform, false);
			HorizontalLayoutGroup topBarRightButtonHBox = _topBarRightButtonContainer.AddComponent<HorizontalLayoutGroup>();
			topBarRightButtonHBox.childForceExpandWidth = false;
			topBarRightButtonHBox.childAlignment = TextAnchor.MiddleRight;
			topBarRightButtonHBox.padding = new RectOffset(10, 10, 10, 10); //this padding is left, right, top, bottom
			topBarRightButtonHBox.spacing = 10;

			_topBarRightButtonContainer.AddComponent<CanvasGroup>();
		}

		/// <summary>
		/// Write-only. true sets every container's CanvasGroup alpha to 1, and false sets it to 0.
		/// Only alpha changes; interactable and blocksRaycasts are left as they are.
		/// </summary>
		protected bool showContainers
		{
			set
			{
				Action<GameObject> SetAlpha = delegate (GameObject containerWithCanvasGroup)
				{
					// Containers that are still null, for example before MakeContainers has run,
					// are skipped.
					if (containerWithCanvasGroup != null)
					{
						// MakeContainers adds a CanvasGroup to each of the six containers, so this
						// lookup finds one on each of them.
						CanvasGroup topBarLeftButtonContainerCanvasGroup = containerWithCanvasGroup.GetComponent<CanvasGroup>();
						if (value == true)
						{
							topBarLeftButtonContainerCanvasGroup.alpha = 1;
						}
						else
						{
							topBarLeftButtonContainerCanvasGroup.alpha = 0;
						}
					}
				};
				SetAlpha(_topBarContainer);
				SetAlpha(_topBarLeftButtonContainer);
				SetAlpha(_topBarRightButtonContainer);
				SetAlpha(_leftBarContainer);
				SetAlpha(_mainContentContainer);
				SetAlpha(_navigationButtonContainer);
            }
		}

        /// <summary>
        /// Fits a callback that takes only the error, and shows the dialog with no OK or Cancel
        /// handlers.
        /// </summary>
        protected void OnListingScreenError(ZalnonexLmsError error)
        {
            ReportError(error,null,null);
        }

        protected void ReportError(ZalnonexLmsError error,Action<OkCancelWindow> onOk=null,Action<OkCancelWindow> onCancel=null)
        {
            // The title is the error type followed by " Error"; a type of "Network" gives "Network
            // Error". The message passes through unchanged.
            ReportError(error.type + " Error",error.message,onOk,onCancel);
        }

        protected void ReportError(XmlNode errorDialogXml,Action<OkCancelWindow> onOk=null, Action<OkCancelWindow> onCancel = null)
        {
            // A null dialog node still produces a dialog, because the null title and message get
            // their defaults in the string overload.
            if (errorDialogXml != null)
            {
                ReportError(errorDialogXml.GetString("title"), errorDialogXml.GetString("message"), onOk, onCancel);
            }
            else
            {
                ReportError((String)null, (String)null, onOk, onCancel);
            }
        }

        protected void ReportError(String title,String message,Action<OkCancelWindow> onOk=null,Action<OkCancelWindow> onCancel=null)
        {
            // The raw message is logged before any default is applied, so a null message is logged
            // as null.
            Debug.LogError(message);
            title = (title != null) ? title : "Error";
            // After the line above, title is never null, so a missing message falls back to the
            // title. If both are null, the dialog shows "Error" as both title and message.
            message = (message != null) ? message : (title != null) ? title : "";
            // Without the full theme, the unthemed dialog is used, so errors can still be shown
            // before injection.
            if (_fullThemeXml != null)
            {
                gameObject.ShowOkCancelWindow(_fullThemeXml, title, message.CleanUpReturnedMessage(), onOk, onCancel);
            }
            else
            {
                gameObject.ShowUnthemedOkCancelWindow(title, message.CleanUpReturnedMessage(), onOk, onCancel);
            }
        }
		#endregion Methods
	}
}
