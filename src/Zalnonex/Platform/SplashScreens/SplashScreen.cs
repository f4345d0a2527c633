/*
 * Base class for a themed splash overlay that stays hidden until its content is built, then
 * dismisses itself on any click, key press or timer. Start checks that every theme and text setter
 * was assigned, then builds a canvas with Background, Category, Custom Image and Frame children
 * laid out from the local theme XML, at alpha 0. When called, LoadLogos loads each logo; after the
 * last one, or at once if there are none, MakeFrame loads the frame texture and calls the
 * MakeTextFields hook. There a subclass can build its labels with the Make helpers and call
 * DispatchCompleteEvent to show the screen and raise OnComplete. Dismiss hides the object, raises
 * OnSplashScreenRemoved and destroys it.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Xml;
using Zalnonex.Platform.UserInterface.InputEventProcessors.CustomCursors;
using Zalnonex.Platform.Extensions;
using Zalnonex.Platform.TextField;
using Zalnonex.Platform.FileLoaders;
using Zalnonex.Platform.Theming;
using Zalnonex.Platform.UserInterface.InputEventProcessors;


namespace Zalnonex.Platform.SplashScreens
{
	public abstract class SplashScreen : MonoBehaviour, IThemed, IDismissable
	{
		/// <summary>
		/// The events wrap private delegate fields so that OnDestroy can drop every subscriber by
		/// nulling those fields.
		/// </summary>
		public event Action<SplashScreen> OnComplete { add { _onComplete += value; } remove { _onComplete -= value; } }
		public event Action<SplashScreen> OnSplashScreenRemoved { add { _onSplashScreenRemoved += value; } remove { _onSplashScreenRemoved -= value; } }
		/// <summary>
		/// These properties are publicly write-only and must all be set before Start, because
		/// VerifyDependencies runs at the top of Start.
		/// </summary>
		public XmlNode fullThemeXml { protected get { return _fullThemeXml; } set { _fullThemeXml = value; } }
		public XmlNode localThemeXml { protected get { return _localThemeXml; } set { _localThemeXml = value; } }
		public string themeGraphicsPath { protected get { return _themeGraphicsPath; } set { _themeGraphicsPath = value; } }
		public string categoryCode { protected get { return _categoryCode; } set { _categoryCode = value; } }
		public string unitTitle { set { _unitTitle = value; } }
		public string unitSubtitle { set { _unitSubtitle = value; } }
		public string lapTitle { set { _lapTitle = value; } }
		public string multimediaPartNumber { set { _multimediaPartNumber = value; } }
		public string copyright { set { _copyright = value; } }

		event Action<SplashScreen> _onComplete;
		event Action<SplashScreen> _onSplashScreenRemoved;
		XmlNode _fullThemeXml;
		XmlNode _localThemeXml;
		string _themeGraphicsPath;
		string _categoryCode;
		string _unitTitle;
		string _unitSubtitle;
		string _lapTitle;
		string _multimediaPartNumber;
		string _copyright;
		CanvasGroup _canvasGroupComponent;
		GameObject _background;
		GameObject _category;
		GameObject _customImage;
		GameObject _frame;

		/// <summary>
		/// An override that does not call base loses these checks.
		/// </summary>
		protected virtual void VerifyDependencies ()
		{
			Contract.Requires(_fullThemeXml != null, "_fullThemeXml is not null");
			Contract.Requires(_localThemeXml != null, "_localThemeXml is not null");
			Contract.Requires(_themeGraphicsPath != null, "_themeGraphicsPath is not null");
			// File paths are built by plain concatenation, so the base path must be empty or end
			// in a slash: "gfx/" + "logo.png" gives "gfx/logo.png", while "gfx" would give
			// "gfxlogo.png".
			Contract.Requires(_themeGraphicsPath == "" || _themeGraphicsPath.Substring(_themeGraphicsPath.Length - 1, 1) == "/" || _themeGraphicsPath.Substring(_themeGraphicsPath.Length - 1, 1) == "\\", "_themeGraphicsPath is empty string or terminated by a slash");
			Contract.Requires(_categoryCode != null, "_categoryCode is not null");
			Contract.Requires(_unitTitle != null, "_unitTitle is not null");
			Contract.Requires(_unitSubtitle != null, "_unitSubtitle is not null");
			Contract.Requires(_lapTitle != null, "_lapTitle is not null");
			Contract.Requires(_multimediaPartNumber != null, "_multimediaPartNumber is not null");
			Contract.Requires(_copyright != null, "_copyright is not null");
		}

		/// <summary>
		/// Clicks are handled at NORMAL priority and keys at GLOBAL_ACCESSIBLE, and both lead to
		/// Dismiss.
		/// </summary>
		protected virtual void Awake ()
		{
			GlobalClickable globalClickableComponent = gameObject.AddComponent<GlobalClickable>();
			globalClickableComponent.priority = InputEventPriority.NORMAL;
			globalClickableComponent.OnClick += OnGlobalClickableClick;
			Keyable keyableComponent = gameObject.AddComponent<Keyable>();
			keyableComponent.priority = InputEventPriority.GLOBAL_ACCESSIBLE;
			keyableComponent.OnKeyDown += OnKeyableKeyDown;
		}

		protected virtual void Start ()
		{
			VerifyDependencies();
			gameObject.AddComponent<FingerCursor>();
			// Layout for the root and for each child comes from its own node path in the local
			// theme XML.
			gameObject.AddComponent<RectTransform>(_localThemeXml.SelectSingleNode("rect_transform"));
			Canvas canvasComponent = gameObject.AddComponent<Canvas>();
			canvasComponent.overrideSorting = true;
			canvasComponent.sortingOrder = SortingOrder.SPLASH_SCREENS;
			// Overriding sorting draws the splash at the SPLASH_SCREENS order, whatever the parent
			// canvas's order is.
			canvasComponent.vertexColorAlwaysGammaSpace = true;
			gameObject.AddComponent<UnityEngine.UI.GraphicRaycaster>();
			_canvasGroupComponent = gameObject.AddComponent<CanvasGroup>();
			// The screen stays invisible until DispatchCompleteEvent sets alpha to 1.
			_canvasGroupComponent.alpha = 0;
			_background = new GameObject("Background");
			_background.AddComponent<RectTransform>(_localThemeXml.SelectSingleNode("background/rect_transform"));
			_background.AddComponent<RawImage>(_localThemeXml.SelectSingleNode("background/raw_image"));
			// Passing false keeps the local layout taken from the theme instead of preserving
			// world position.
			_background.transform.SetParent(gameObject.transform, false);
			_category = new GameObject("Category");
			_category.AddComponent<RectTransform>(_localThemeXml.SelectSingleNode("category/rect_transform"));
			_category.transform.SetParent(gameObject.transform, false);
			_customImage = new GameObject("Custom Image");
			_customImage.AddComponent<RectTransform>(_localThemeXml.SelectSingleNode("custom_image/rect_transform"));
			_customImage.transform.SetParent(gameObject.transform, false);
			_frame = new GameObject("Frame");
			_frame.AddComponent<RectTransform>(_localThemeXml.SelectSingleNode("frame/rect_transform"));
			_frame.transform.SetParent(gameObject.transform, false);
		}

		/// <summary>
		/// The events are cleared before teardown, so subscribers get no more calls. Stopping
		/// coroutines also stops any pending removal timer. Textures on this object and sounds tied
		/// to this instance are then released.
		/// </summary>
		void OnDestroy ()
		{
			_onComplete = null;
			_onSplashScreenRemoved = null;
			StopAllCoroutines();
			gameObject.DestroyTextures();
			Sound.StopSounds(this);
		}

		/// <summary>
		/// The simulated click passes null, so propagation is stopped only for a real input target.
		/// </summary>
		protected virtual void OnGlobalClickableClick (GlobalClickable target)
		{
			Dismiss();

			if (target != null)
			{
				target.StopPropagation();
			}
		}

		protected virtual void OnKeyableKeyDown (Keyable target)
		{
			Dismiss();

			if (target != null)
			{
				target.StopPropagation();
			}
		}

		/// <summary>
		/// Starts one async load for each logo node whose logosource is non-empty and returns how
		/// many loads it started. The local handler shares the logosToLoad counter and lowers it on
		/// each completion, and the completion that brings it to zero calls MakeFrame. Example:
		/// with two logos the method returns 2, the first completion leaves 1, and the second
		/// leaves 0 and builds the frame.
		/// </summary>
		protected int LoadLogos ()
		{
			int logosToLoad = 0;

			foreach (XmlNode node in localThemeXml.SelectNodes("logo"))
			{
				string logoSource = node.GetString("logosource");

				if (logoSource != "")
				{
					string filePath;
					logosToLoad++;
					filePath = themeGraphicsPath + logoSource;
					ImageFileLoader imageFileLoaderComponent = new ImageFileLoader(this);
					imageFileLoaderComponent.OnFileLoadComplete += OnFileLoadComplete;
					imageFileLoaderComponent.Load(filePath);
				}
			}

			if (logosToLoad == 0)
			{
				MakeFrame();
			}

			return logosToLoad;

			void OnFileLoadComplete (ImageFileLoader target)
			{
				// Unsubscribing means each loader calls the handler at most once.
				target.OnFileLoadComplete -= OnFileLoadComplete;
				logosToLoad--;
				GameObject logo = new GameObject("Logo");
				logo.transform.SetParent(gameObject.transform, false);
				RectTransform rectTransformComponent = logo.AddComponent<RectTransform>();
				// Each logo is sized to its texture's pixel dimensions and placed at the splash's
				// anchored origin.
				rectTransformComponent.sizeDelta = new Vector2(target.content.width, target.content.height);
				rectTransformComponent.anchoredPosition = new Vector2();
				RawImage rawImageComponent = logo.AddComponent<RawImage>();
				rawImageComponent.texture = target.content;

				if (logosToLoad == 0)
				{
					MakeFrame();
				}
			}
		}

		/// <summary>
		/// Loads the frame texture named in the theme and applies the frame/image settings to
		/// _frame. It then calls MakeTextFields, so text is built only after the frame image
		/// exists.
		/// </summary>
		protected void MakeFrame ()
		{
			string imageFilePath = _themeGraphicsPath + localThemeXml.GetString("frame/image/sprite/texture/file");
			ImageFileLoader imageFileLoader = new ImageFileLoader(this);
			imageFileLoader.OnFileLoadComplete += OnFileLoadComplete;
			imageFileLoader.Load(imageFilePath);

			void OnFileLoadComplete (ImageFileLoader target)
			{
				target.OnFileLoadComplete -= OnFileLoadComplete;
				_frame.MakeImage(localThemeXml.SelectSingleNode("frame/image"), target.content);
				MakeTextFields();
			}
		}

		/// <summary>
		/// Runs once the frame image is in place. The base version does nothing, so the screen
		/// stays at alpha 0 unless an override calls DispatchCompleteEvent.
		/// </summary>
		protected virtual void MakeTextFields ()
		{
		}

		/// <summary>
		/// The returned object has no parent, and the caller places it. The subtitle is added in
		/// parentheses only when non-empty: "Unit 3" with "Review" gives "Unit 3 (Review)", and
		/// with "" it stays "Unit 3".
		/// </summary>
		protected GameObject MakeUnitTitle ()
		{
			GameObject gameobject = new GameObject("Unit Title");
			TextFieldBase textFieldBaseComponent = gameobject.AddComponent<TextFieldBase>(localThemeXml.SelectSingleNode("group1/unit_title/text_field_base"));
			textFieldBaseComponent.text = _unitTitle + (_unitSubtitle != "" ? " (" + _unitSubtitle + ")" : "");
			return gameobject;
		}

		protected GameObject MakeLapTitle ()
		{
			GameObject gameobject = new GameObject("LAP Title");
			TextFieldBase textFieldBaseComponent = gameobject.AddComponent<TextFieldBase>(localThemeXml.SelectSingleNode("group1/lap_title/text_field_base"));
			textFieldBaseComponent.text = _lapTitle;
			return gameobject;
		}

		protected GameObject MakeMultimediaPartNumber ()
		{
			GameObject gameobject = new GameObject("Multimedia Part Number");
			TextFieldBase textFieldBaseComponent = gameobject.AddComponent<TextFieldBase>(localThemeXml.SelectSingleNode("group2/multimedia_part_number/text_field_base"));
			textFieldBaseComponent.text = _multimediaPartNumber;
			return gameobject;
		}

		protected GameObject MakeCopyright ()
		{
			GameObject gameobject = new GameObject("Copyright");
			TextFieldBase textFieldBaseComponent = gameobject.AddComponent<TextFieldBase>(localThemeXml.SelectSingleNode("group2/copyright/text_field_base"));
			textFieldBaseComponent.text = _copyright;
			return gameobject;
		}

		protected void DispatchCompleteEvent ()
		{
			// Alpha is set before notifying, so subscribers already see the screen shown.
			_canvasGroupComponent.alpha = 1;

			if (_onComplete != null)
			{
				_onComplete(this);
			}
		}

		/// <summary>
		/// Gives subclasses the placeholder child to fill with category content; customImage below
		/// does the same for the custom image.
		/// </summary>
		protected GameObject category
		{
			get
			{
				return _category;
			}
		}

		protected GameObject customImage
		{
			get
			{
				return _customImage;
			}
		}

		/// <summary>
		/// A delay of zero or less dismisses at once. A positive delay waits that many seconds of
		/// scaled time, so StartRemovalTimer(3) dismisses after 3 seconds.
		/// </summary>
		protected void StartRemovalTimer (float delay = 0)
		{
			if (delay > 0)
			{
				StartCoroutine(WaitSeconds(delay));
			}
			else
			{
				Dismiss();
			}

			IEnumerator WaitSeconds (float delayInSeconds)
			{
				yield return new WaitForSeconds(delayInSeconds);
				Dismiss();
			}
		}

		/// <summary>
		/// The activeSelf guard means that when a click and a timer both call this, only the first
		/// call hides, notifies and destroys. Destroy takes effect at the end of the frame, so the
		/// object still exists while the removed event runs.
		/// </summary>
		public void Dismiss ()
		{
			if (gameObject.activeSelf)
			{
				gameObject.SetActive(false);

				if (_onSplashScreenRemoved != null)
				{
					_onSplashScreenRemoved(this);
				}

				Destroy(gameObject);
			}
		}

		/// <summary>
		/// Runs the click path with no input target, so the screen is dismissed but no propagation
		/// is stopped.
		/// </summary>
		public void DoSimulatedOnGlobalClickableClick ()
		{
			OnGlobalClickableClick(null);
		}
	}
}
