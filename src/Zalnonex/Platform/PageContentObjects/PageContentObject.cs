using System;
using System.Collections;
using System.Collections.Generic;
using System.Xml;
using UnityEngine;
using UnityEngine.UI;
using Zalnonex.Platform.Extensions;
using Zalnonex.Platform.InteractionTrapping;
using Zalnonex.Platform.TextField;
using Zalnonex.Platform.Theming;

namespace Zalnonex.Platform.PageContentObjects
{
	/// <summary>
	/// Base of the items a page shows (text, headers, media, answers...).
	/// An item loads itself after Start and dispatches OnReadyToDisplay; Display() then shows it (fading in when useTransition,
	/// unless it started visible) and FadeInComplete runs; the item dispatches OnDisplayComplete when it is done (by default at once,
	/// or after its voice when a subclass plays one).
	/// </summary>
	public abstract class PageContentObject : InstructionRequesterBase, ILayoutElement, IThemed, IXmlDriven
	{
		private const float FADE_IN_SECONDS = 0.25f;

		private XmlNode _fullThemeXml;
		private XmlNode _localThemeXml;
		private XmlNode _xml;
		private bool? _startVisible;
		private bool? _useTransition;

		private RectTransform _rectTransformComponent;
		private CanvasGroup _canvasGroupComponent;

		private float _minWidth = -1;
		private float _preferredWidth = -1;
		private float _flexibleWidth = -1;
		private float _minHeight = -1;
		private float _preferredHeight = -1;
		private float _flexibleHeight = -1;

		private event Action<PageContentObject> _onReadyToDisplay;
		private event Action<PageContentObject> _onDisplayStarted;
		private event Action<PageContentObject> _onDisplayComplete;

		//-------------------------
		public event Action<PageContentObject> OnReadyToDisplay
		{
			add
			{
				_onReadyToDisplay += value;
			}
			remove
			{
				_onReadyToDisplay -= value;
			}
		}

		public event Action<PageContentObject> OnDisplayStarted
		{
			add
			{
				_onDisplayStarted += value;
			}
			remove
			{
				_onDisplayStarted -= value;
			}
		}

		public event Action<PageContentObject> OnDisplayComplete
		{
			add
			{
				_onDisplayComplete += value;
			}
			remove
			{
				_onDisplayComplete -= value;
			}
		}

		//-------------------------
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

		public XmlNode xml
		{
			get
			{
				return _xml;
			}
			set
			{
				_xml = value;
			}
		}

		public bool startVisible
		{
			get
			{
				return _startVisible.GetValueOrDefault(); // false until set, as a serialized bool
			}
			set
			{
				_startVisible = value;
			}
		}

		public bool useTransition
		{
			get
			{
				return _useTransition.GetValueOrDefault(); // false until set, as a serialized bool
			}
			set
			{
				_useTransition = value;
			}
		}

		protected RectTransform rectTransformComponent
		{
			get
			{
				return _rectTransformComponent;
			}
		}

		protected CanvasGroup canvasGroupComponent
		{
			get
			{
				return _canvasGroupComponent;
			}
		}

		public bool visible
		{
			get
			{
				return _canvasGroupComponent.alpha == 1;
			}
			set
			{
				_canvasGroupComponent.alpha = value ? 1 : 0;
				_canvasGroupComponent.blocksRaycasts = value && _canvasGroupComponent.interactable; // a hidden item catches no pointer
			}
		}

		public bool interactable
		{
			get
			{
				return _canvasGroupComponent.interactable;
			}
			set
			{
				_canvasGroupComponent.interactable = value;
				_canvasGroupComponent.blocksRaycasts = value;
			}
		}

		/// <summary>
		/// The item's rectangle in world (screen) space.
		/// </summary>
		public Rect rect
		{
			get
			{
				return _rectTransformComponent.GetWorldRect();
			}
		}

		//-------------------------
		#region ILayoutElement
		public virtual void CalculateLayoutInputHorizontal()
		{
		}

		public virtual void CalculateLayoutInputVertical()
		{
		}

		public float minWidth
		{
			get
			{
				return _minWidth;
			}
			protected set
			{
				_minWidth = value;
			}
		}

		public float preferredWidth
		{
			get
			{
				return _preferredWidth;
			}
			protected set
			{
				_preferredWidth = value;
			}
		}

		public float flexibleWidth
		{
			get
			{
				return _flexibleWidth;
			}
			protected set
			{
				_flexibleWidth = value;
			}
		}

		public float minHeight
		{
			get
			{
				return _minHeight;
			}
			protected set
			{
				_minHeight = value;
			}
		}

		public float preferredHeight
		{
			get
			{
				return _preferredHeight;
			}
			protected set
			{
				_preferredHeight = value;
			}
		}

		public float flexibleHeight
		{
			get
			{
				return _flexibleHeight;
			}
			protected set
			{
				_flexibleHeight = value;
			}
		}

		public int layoutPriority
		{
			get
			{
				return 1;
			}
		}
		#endregion

		//-------------------------
		protected virtual void VerifyDependencies()
		{
			Contract.Requires(_fullThemeXml != null, "_fullThemeXml is not null");
			Contract.Requires(_localThemeXml != null, "_localThemeXml is not null");
			Contract.Requires(_xml != null, "_xml is not null");
			Contract.Requires(_startVisible.HasValue, "_startVisible is not null");
			Contract.Requires(_useTransition.HasValue, "_useTransition is not null");
		}

		protected virtual void Awake()
		{
			_rectTransformComponent = gameObject.AddOrGetComponent<RectTransform>();
			_canvasGroupComponent = gameObject.AddOrGetComponent<CanvasGroup>();
		}

		protected virtual void Start()
		{
			VerifyDependencies();

			if (!startVisible)
			{
				visible = false;
			}
		}

		protected virtual void OnDestroy()
		{
			_onReadyToDisplay = null;
			_onDisplayStarted = null;
			_onDisplayComplete = null;

			StopAllCoroutines();
		}

		//-------------------------
		/// <summary>
		/// Shows the item; FadeInComplete runs once it is shown.
		/// </summary>
		public void Display()
		{
			if (_onDisplayStarted != null)
			{
				_onDisplayStarted(this);
			}

			if (startVisible)
			{
				FadeInComplete();
			}
			else if (useTransition && isActiveAndEnabled)
			{
				StartCoroutine(FadeIn());
			}
			else
			{
				visible = true;
				FadeInComplete();
			}
		}

		private IEnumerator FadeIn()
		{
			for (float time = 0; time < FADE_IN_SECONDS; time += Time.deltaTime)
			{
				_canvasGroupComponent.alpha = time / FADE_IN_SECONDS;
				yield return null;
			}
			visible = true;
			FadeInComplete();
		}

		protected virtual void FadeInComplete()
		{
			DispatchDisplayComplete();
		}

		protected virtual void SoundPlaybackComplete()
		{
			DispatchDisplayComplete();
		}

		/// <summary>
		/// Plays the voice of the node (queued after the voices already playing unless playImmediately); SoundPlaybackComplete runs after it, or at once when there is none.
		/// </summary>
		protected void PlayVoice(XmlNode node, bool playImmediately)
		{
			string voice = node.NodeExists("voice") ? node.GetVoice(Main.Instance.currentNarrator) : "";

			if (voice == "")
			{
				SoundPlaybackComplete();
			}
			else if (playImmediately)
			{
				Sound.PlaySound(this, voice, OnVoicePlaybackComplete);
			}
			else
			{
				Sound.EnqueueSound(this, voice, OnVoicePlaybackComplete);
			}
		}

		private void OnVoicePlaybackComplete(Sound target)
		{
			SoundPlaybackComplete();
		}

		protected void DispatchReadyToDisplay()
		{
			if (_onReadyToDisplay != null)
			{
				_onReadyToDisplay(this);
			}
		}

		protected void DispatchDisplayComplete()
		{
			if (_onDisplayComplete != null)
			{
				_onDisplayComplete(this);
			}
		}

		//-------------------------
		/// <summary>
		/// A branch without any content part cannot be opened: it is shown, but not available (unless the page's media
		/// shows its branches: picflip, zoompan).
		/// </summary>
		public bool notAvailable
		{
			get
			{
				return _xml != null && _xml.LocalName == "branch" && _xml.SelectNodes("content").Count == 0
					&& !_xml.ParentNode.GetInteractionType().IsFlipType() && _xml.ParentNode.GetInteractionType() != PageInteractionTypeValue.ZOOM_PAN;
			}
		}

		public string notAvailableMessage
		{
			get
			{
				return _fullThemeXml.GetString("template_component/content/not_available/display_text").CleanUp();
			}
		}

		/// <summary>
		/// Adds the not-available message as a text under parent.
		/// </summary>
		protected void AddNotAvailableMessage(GameObject parent)
		{
			GameObject messageGameObject = new GameObject("Not Available Message");
			messageGameObject.transform.SetParent(parent.transform, false);
			TextFieldBase textFieldBaseComponent = messageGameObject.AddComponent<TextFieldBase>(_fullThemeXml.SelectSingleNode("template_component/content/not_available/text_field_base"));
			textFieldBaseComponent.text = notAvailableMessage;
		}

		/// <summary>
		/// Fills the item with one text field, styled by the theme node, that takes the item's width.
		/// </summary>
		protected TextFieldBase AddTextField(XmlNode textFieldBaseThemeXml)
		{
			VerticalLayoutGroup verticalLayoutGroupComponent = gameObject.AddComponent<VerticalLayoutGroup>();
			verticalLayoutGroupComponent.childControlWidth = true;
			verticalLayoutGroupComponent.childControlHeight = true;
			verticalLayoutGroupComponent.childForceExpandWidth = true;
			verticalLayoutGroupComponent.childForceExpandHeight = false;

			GameObject textField = new GameObject("Text");
			textField.transform.SetParent(gameObject.transform, false);
			return textField.AddComponent<TextFieldBase>(textFieldBaseThemeXml);
		}

		/// <summary>
		/// Scales maxSize down to the @width and @height of the item's XML.
		/// </summary>
		protected Vector2 AdjustMaxSize(Vector2 maxSize)
		{
			return IXmlDrivenExtensions.AdjustMaxSize(this, maxSize);
		}

		GameObject IXmlDriven.gameObject
		{
			get
			{
				return gameObject;
			}
		}
	}
}
