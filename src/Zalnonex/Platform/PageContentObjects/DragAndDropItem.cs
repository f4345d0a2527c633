using System.Collections;
using System.Collections.Generic;
using System.Xml;
using UnityEngine;
using UnityEngine.UI;
using Zalnonex.Platform.Extensions;
using Zalnonex.Platform.InteractionTrapping;
using Zalnonex.Platform.TextField;
using Zalnonex.Platform.Tweening;
using Zalnonex.Platform.UserInterface;

namespace Zalnonex.Platform.PageContentObjects
{
	/// <summary>
	/// Base of the draggers and drop targets of a drag and drop page. An item shows one of its state images (default, hovered,
	/// dragging, dropped: defaultImage|hoveredImage|draggingImage|droppedImage/media, the missing ones being the default one), its
	/// caption (caption/text: over the item, or above or below its images by @textPosition) and a zone box (@zoneVisibility;
	/// shown by default when the item has no image). It is sized by @width/@height (XML units) or by its content, placed with its
	/// top left at @x/@y (XML units from the top left of its container) when it has them, and scaled like the page's first graphic.
	/// It is ready to display once all its media are loaded.
	/// Local theme (drag_and_drop_page): dragger|drop_target/{zone/raw_image_rounded, caption/{text_field_base, padding, max_width}}.
	/// </summary>
	public abstract class DragAndDropItem : PageContentObject
	{
		private float _graphicScale = 1f;
		private Vector3 _initialPosition;
		private int _mediaToLoadCounter;
		private bool _mediaLoaded;

		private GameObject _imageState1;
		private GameObject _imageState2;
		private GameObject _imageState3;
		private GameObject _imageState4;
		private GameObject _zone;
		private GameObject _caption;
		private TextFieldBase _captionTextFieldBaseComponent;
		private GameObject _captionBubble;
		private float _captionHeight;

		//-------------------------
		/// <summary>
		/// The page's first graphic's scale (the items are shown at 0.5 / graphicScale, as the graphic fitted to the page).
		/// </summary>
		public float graphicScale
		{
			get { return _graphicScale; }
			set { _graphicScale = value; }
		}

		protected float scale
		{
			get { return 0.5f / _graphicScale; }
		}

		public bool hasPosition
		{
			get { return xml.NodeHasValue("@x") || xml.NodeHasValue("@y"); }
		}

		protected Vector3 initialPosition
		{
			get { return _initialPosition; }
			set { _initialPosition = value; }
		}

		public virtual float x
		{
			get { return transform.localPosition.x; }
			set { transform.localPosition = new Vector3(value, transform.localPosition.y, transform.localPosition.z); }
		}

		public virtual float y
		{
			get { return transform.localPosition.y; }
			set { transform.localPosition = new Vector3(transform.localPosition.x, value, transform.localPosition.z); }
		}

		protected GameObject imageState1
		{
			get { return _imageState1; }
		}

		protected GameObject imageState2
		{
			get { return _imageState2; }
		}

		protected GameObject imageState3
		{
			get { return _imageState3; }
		}

		protected GameObject imageState4
		{
			get { return _imageState4; }
		}

		protected TextFieldBase captionTextFieldBaseComponent
		{
			get { return _captionTextFieldBaseComponent; }
		}

		/// <summary>
		/// Height of the caption shown above or below the images (not part of preferredHeight).
		/// </summary>
		public float captionHeight
		{
			get { return _captionHeight; }
		}

		public bool captionAtTop
		{
			get { return _caption != null && hasImage && xml.GetString("@textPosition") == DragAndDropItemTextPositionValue.TOP; }
		}

		public bool captionAtBottom
		{
			get { return _caption != null && hasImage && xml.GetString("@textPosition") == DragAndDropItemTextPositionValue.BOTTOM; }
		}

		// The caption lies over the item: it has no image, or its text is centred.
		private bool captionIsBody
		{
			get { return _caption != null && !captionAtTop && !captionAtBottom; }
		}

		private bool hasImage
		{
			get { return _imageState1 != null || xml.SelectSingleNode("dropLocations/dropLocation/defaultImage/media").IsDisplayableMedia(); }
		}

		protected virtual XmlNode itemThemeXml
		{
			get { return localThemeXml.SelectSingleNode("dragger"); }
		}

		private float captionPadding
		{
			get { return itemThemeXml.GetFloat("caption/padding", 10f); }
		}

		//-------------------------
		protected override void Start()
		{
			base.Start();

			rectTransformComponent.localScale = new Vector3(scale, scale, 1f);

			// Held until the caption is measurable (next frame), so that media loading at once does not end the loading early.
			IncrementMediaToLoadCounter();
			AddZone();
			AddCaption();
			LoadMedia();
			StartCoroutine(DecrementMediaToLoadCounterNextFrame());
		}

		private IEnumerator DecrementMediaToLoadCounterNextFrame()
		{
			yield return null;
			DecrementMediaToLoadCounter();
		}

		protected void IncrementMediaToLoadCounter()
		{
			_mediaToLoadCounter++;
		}

		protected void DecrementMediaToLoadCounter()
		{
			_mediaToLoadCounter--;
			if (_mediaToLoadCounter == 0 && !_mediaLoaded)
			{
				_mediaLoaded = true;
				SizeToContent();
				if (hasPosition)
				{
					Rect containerRect = ((RectTransform)transform.parent).rect;
					SetLocalPosition(new Vector3(
						containerRect.xMin + xml.GetFloat("@x") * 2f + preferredWidth * scale * 0.5f,
						containerRect.yMax - xml.GetFloat("@y") * 2f - (preferredHeight * 0.5f + (captionAtTop ? captionHeight : 0f)) * scale,
						0f));
				}
				SetVisibility();
				DispatchReadyToDisplay();
			}
		}

		/// <summary>
		/// Places the item (its position to return to, too) at once.
		/// </summary>
		public void SetLocalPosition(Vector3 position)
		{
			_initialPosition = position;
			GlideController glideController = GetComponent<GlideController>();
			if (glideController != null)
			{
				glideController.SetLocalPosition(position);
			}
			else
			{
				transform.localPosition = position;
			}
		}

		//-------------------------
		#region Size
		public override void CalculateLayoutInputHorizontal()
		{
			if (xml.NodeHasValue("@width"))
			{
				preferredWidth = xml.GetFloat("@width") * 2f;
			}
			else
			{
				preferredWidth = Mathf.Max(GetImageSize(_imageState1).x, GetImageSize(_imageState2).x, GetImageSize(_imageState3).x, GetImageSize(_imageState4).x);
				if (captionIsBody)
				{
					preferredWidth = Mathf.Max(preferredWidth, Mathf.Min(_captionTextFieldBaseComponent.preferredWidth, itemThemeXml.GetFloat("caption/max_width", 300f)) + captionPadding * 2f);
				}
			}
			minWidth = preferredWidth;
		}

		public override void CalculateLayoutInputVertical()
		{
			float textHeight = _caption != null ? LayoutUtility.GetPreferredHeight((RectTransform)_caption.transform) : 0f;
			_captionHeight = captionAtTop || captionAtBottom ? textHeight : 0f;

			if (xml.NodeHasValue("@height"))
			{
				preferredHeight = xml.GetFloat("@height") * 2f;
			}
			else
			{
				preferredHeight = Mathf.Max(GetImageSize(_imageState1).y, GetImageSize(_imageState2).y, GetImageSize(_imageState3).y, GetImageSize(_imageState4).y);
				if (captionIsBody)
				{
					preferredHeight = Mathf.Max(preferredHeight, textHeight + captionPadding * 2f);
				}
			}
			minHeight = preferredHeight;
		}

		private static Vector2 GetImageSize(GameObject image)
		{
			return image != null ? image.GetComponent<ISizeLimited>().maxSize : Vector2.zero;
		}

		// Sizes the item to its preferred size, the caption wrapping at the item's width.
		private void SizeToContent()
		{
			RectTransform captionRectTransform = _caption != null ? (RectTransform)_caption.transform : null;
			if (captionRectTransform != null)
			{
				PlaceCaption();
				LayoutRebuilder.ForceRebuildLayoutImmediate(captionRectTransform);
			}
			CalculateLayoutInputHorizontal();
			rectTransformComponent.sizeDelta = new Vector2(preferredWidth, 0f);
			if (captionRectTransform != null)
			{
				LayoutRebuilder.ForceRebuildLayoutImmediate(captionRectTransform);
			}
			CalculateLayoutInputVertical();
			rectTransformComponent.sizeDelta = new Vector2(preferredWidth, preferredHeight);
			PlaceCaption();
		}
		#endregion

		//-------------------------
		#region Parts
		private void AddZone()
		{
			_zone = new GameObject("Zone");
			_zone.transform.SetParent(transform, false);
			RectTransform zoneRectTransform = _zone.AddComponent<RectTransform>();
			zoneRectTransform.anchorMin = new Vector2(0f, 0f);
			zoneRectTransform.anchorMax = new Vector2(1f, 1f);
			zoneRectTransform.sizeDelta = new Vector2(0f, 0f);
			_zone.AddComponent<RawImageRounded>(itemThemeXml.SelectSingleNode("zone/raw_image_rounded"));
		}

		private void AddCaption()
		{
			if (xml.GetString("caption/text").CleanUp() == "")
			{
				return;
			}
			_caption = new GameObject("Caption");
			_caption.transform.SetParent(transform, false);
			_caption.AddComponent<RectTransform>();
			_captionTextFieldBaseComponent = _caption.AddComponent<TextFieldBase>(itemThemeXml.SelectSingleNode("caption/text_field_base"));
			_captionTextFieldBaseComponent.text = xml.GetString("caption/text").CleanUp();
		}

		// Over the item (inside its padding), or above or below it as wide as the item.
		private void PlaceCaption()
		{
			if (_caption == null)
			{
				return;
			}
			RectTransform captionRectTransform = (RectTransform)_caption.transform;
			if (captionAtTop || captionAtBottom)
			{
				float edge = captionAtTop ? 1f : 0f;
				captionRectTransform.anchorMin = new Vector2(0f, edge);
				captionRectTransform.anchorMax = new Vector2(1f, edge);
				captionRectTransform.pivot = new Vector2(0.5f, 1f - edge);
				captionRectTransform.sizeDelta = new Vector2(-captionPadding * 2f, _captionHeight);
				captionRectTransform.anchoredPosition = new Vector2(0f, 0f);
			}
			else
			{
				captionRectTransform.anchorMin = new Vector2(0f, 0f);
				captionRectTransform.anchorMax = new Vector2(1f, 1f);
				captionRectTransform.offsetMin = new Vector2(captionPadding, captionPadding);
				captionRectTransform.offsetMax = new Vector2(-captionPadding, -captionPadding);
			}
			_caption.transform.SetAsLastSibling();
		}

		/// <summary>
		/// Loads the item's images (all four states, or only the default one for all of them) and covers the item.
		/// </summary>
		protected virtual void LoadMedia()
		{
			LoadMedia(true);
			AddCover();
		}

		protected void LoadMedia(bool allStates)
		{
			_imageState1 = LoadStateMedia("defaultImage/media", null);
			_imageState2 = allStates ? LoadStateMedia("hoveredImage/media", _imageState1) : _imageState1;
			_imageState3 = allStates ? LoadStateMedia("draggingImage/media", _imageState1) : _imageState1;
			_imageState4 = allStates ? LoadStateMedia("droppedImage/media", _imageState1) : _imageState1;
		}

		private GameObject LoadStateMedia(string xpath, GameObject fallback)
		{
			if (!xml.SelectSingleNode(xpath).IsDisplayableMedia())
			{
				return fallback;
			}
			GameObject image = LoadMedia(xml.SelectSingleNode(xpath));
			image.transform.SetParent(transform, false);
			return image;
		}

		/// <summary>
		/// A media of the item, shown once loaded; the item is not ready before it is. The caller places it.
		/// </summary>
		protected GameObject LoadMedia(XmlNode mediaXml)
		{
			IncrementMediaToLoadCounter();

			GameObject image = new GameObject("Image");
			LoadedMedia loadedMedia = image.AddComponent<LoadedMedia>();
			loadedMedia.fullThemeXml = fullThemeXml;
			loadedMedia.localThemeXml = fullThemeXml.SelectSingleNode("template_component/content/graphic");
			loadedMedia.xml = mediaXml;
			loadedMedia.graphicsPath = Location.graphicsPath;
			loadedMedia.xmlsPath = Location.xmlsPath;
			loadedMedia.startVisible = true;
			loadedMedia.useTransition = false;
			loadedMedia.OnReadyToDisplay += OnMediaReadyToDisplay;
			return image;
		}

		private void OnMediaReadyToDisplay(PageContentObject target)
		{
			target.OnReadyToDisplay -= OnMediaReadyToDisplay;
			target.Display();
			DecrementMediaToLoadCounter();
		}

		/// <summary>
		/// A clear image over the whole item, so that it takes the pointer anywhere on it.
		/// </summary>
		protected void AddCover()
		{
			GameObject cover = new GameObject("Cover");
			cover.transform.SetParent(transform, false);
			RectTransform coverRectTransform = cover.AddComponent<RectTransform>();
			coverRectTransform.anchorMin = new Vector2(0f, 0f);
			coverRectTransform.anchorMax = new Vector2(1f, 1f);
			coverRectTransform.sizeDelta = new Vector2(0f, 0f);
			cover.AddComponent<RawImage>().color = new Color(1f, 1f, 1f, 0f);
		}
		#endregion

		//-------------------------
		#region Visibility
		/// <summary>
		/// Shows the parts of the item for its state.
		/// </summary>
		protected abstract void SetVisibility();

		/// <summary>
		/// Whether a visibility attribute (DragAndDropItemVisibilityValue words) shows a part in the item's state.
		/// </summary>
		protected abstract bool GetVisibility(string visibilityAttribute);

		protected void SetZoneVisibility()
		{
			string defaultVisibility = hasImage ? DragAndDropItemVisibilityValue.NEVER : DragAndDropItemVisibilityValue.ALWAYS;
			SetActive(_zone, GetVisibility(xml.GetString("@zoneVisibility", defaultVisibility)));
		}

		protected void SetCaptionVisibility(bool visible)
		{
			SetActive(_caption, visible);
		}

		/// <summary>
		/// Shows or hides a part (none before all media are loaded: a media hidden before it starts would never load).
		/// </summary>
		protected void SetActive(GameObject part, bool active)
		{
			if (part != null && _mediaLoaded && part.activeSelf != active)
			{
				part.SetActive(active);
			}
		}
		#endregion

		//-------------------------
		#region Caption bubble
		/// <summary>
		/// Shows the caption in a bubble over the item: the dragger, the only item with one, chooses the text for its state.
		/// </summary>
		protected virtual void AddCaptionBubble(bool forceNonRemediationCaption, bool forceCorrectRemediationMessage = false)
		{
		}

		protected void AddBubble(XmlNode captionBubbleXml)
		{
			if (captionBubbleXml == null || _captionBubble != null)
			{
				return;
			}

			_captionBubble = new GameObject("Caption Bubble");
			_captionBubble.transform.SetParent(transform, false);

			CaptionBubble captionBubbleComponent = _captionBubble.AddComponent<CaptionBubble>();
			captionBubbleComponent.fullThemeXml = fullThemeXml;
			captionBubbleComponent.localThemeXml = fullThemeXml.SelectSingleNode("template_component/content/caption_bubble");
			captionBubbleComponent.xml = captionBubbleXml;
		}

		protected void RemoveCaptionBubble()
		{
			if (_captionBubble != null)
			{
				DestroyImmediate(_captionBubble);
				_captionBubble = null;
			}
		}
		#endregion

		//-------------------------
		public virtual void DisableInteractivity()
		{
			interactable = false;
		}

		/// <summary>
		/// The item's own instruction (its text node), pointing at it.
		/// </summary>
		public List<InteractionInstruction> GetInteractionInstructions(string mainInstructionText)
		{
			List<InteractionInstruction> interactionInstructions = new List<InteractionInstruction>();
			string instructionText = xml.GetString("text").CleanUp().Trim();
			if (instructionText != "" && visible && interactable)
			{
				Rect worldRect = rectTransformComponent.GetWorldRect();
				int direction = InteractionInstruction.GetDirection(worldRect, xml);

				GameObject instructionObject = new GameObject("Interaction Instruction");
				instructionObject.transform.SetParent(transform, false);
				InteractionInstruction interactionInstructionComponent = instructionObject.AddComponent<InteractionInstruction>();
				interactionInstructionComponent.fullThemeXml = fullThemeXml;
				interactionInstructionComponent.localThemeXml = fullThemeXml.SelectSingleNode("template_component/content/interaction_instructions/instructions");
				interactionInstructionComponent.caption = instructionText;
				interactionInstructionComponent.pointTo = InteractionInstruction.GetWorldPointTo(worldRect, direction);
				interactionInstructionComponent.direction = direction;
				interactionInstructionComponent.flags = InteractionInstruction.Flags.Normal;
				interactionInstructions.Add(interactionInstructionComponent);
			}
			return interactionInstructions;
		}
	}
}
