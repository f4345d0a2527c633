/*
 * Draws a slanted divider line over a pair of media views and lets the user drag it sideways to
 * reveal more of one view or the other. Start reads reveal attributes from the XML and builds the
 * divider graphic and two complementary mask textures split along the slanted line. When the
 * slider is movable, it also adds a drag handler and a hit strip. Dragging and parent resizes both
 * go through ClampPosition and then UpdateMaskUvRects, which slides the masks' UVs so the split
 * follows the divider. The position is also kept unscaled so it can be rescaled when the parent
 * changes, and the trap is released after the first drag ends, or at once when the slider is
 * fixed.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Xml;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Video;
using UnityEngine.Assertions;

using Zalnonex.Platform.Extensions;
using Zalnonex.Platform.HTTP;
using Zalnonex.Platform.Utilities;
using Zalnonex.Platform.Theming;
using Zalnonex.Platform.InteractionTrapping;
using Zalnonex.Platform.Debugging;
using Zalnonex.Platform.PageContentObjects.Extras;
using Zalnonex.Platform.UserInterface;
using Zalnonex.Platform.UserInterface.InputEventProcessors;
using Zalnonex.Platform.UserInterface.Accessibility;



namespace Zalnonex.Platform.PageContentObjects {
	public
	class LoadedMediaDriverRevealSlider : MonoBehaviour, IThemed, IXmlDriven, ITrappable, IInstructable {
		
		//
		// Constants
		//
		
		private const
		float FRAME_LINE_THICKNESS = 12;
		
		
		//
		// Member Variables
		//
		
		private
		XmlNode _fullThemeXml;
		
		private
		XmlNode _localThemeXml;
		
		private
		XmlNode _xml;
		
		private
		RawImage _exteriorViewMaskRawImage;
		
		private
		RawImage _interiorViewMaskRawImage;
		
		/// <summary>
		/// Size of the exterior view's texture, used as the pixel space for the reveal_x,
		/// reveal_min_x, reveal_max_x and reveal_y attributes.
		/// </summary>
		private
		Vector2 _exteriorViewTextureSize;
		
		/// <summary>
		/// Divider position in texture units, before multiplying by scaleFactor; used to restore
		/// the position when the parent is resized.
		/// </summary>
		private
		Vector2 _unscaledAnchoredPosition = Vector2.zero;
		
		/// <summary>
		/// Size of the mask textures; the divider moves within half this width either side of
		/// centre.
		/// </summary>
		private
		Vector2 _textureSize;
		
		private
		GameObject _divider;
		
		private
		RectTransform _rectTransformComponent;
		
		//
		// Events
		//
		
		private
		event Action<ITrappable> _onTrapReleased;
		public
		event Action<ITrappable> OnTrapReleased {
			add {
				_onTrapReleased += value;
			}
			remove {
				_onTrapReleased -= value;
			}
		}
		
		/// <summary>
		/// Invokes the handlers once, then drops them all, so calls after the first do nothing
		/// until new handlers are added.
		/// </summary>
		public
		void ReleaseTrap() {
			if(_onTrapReleased != null) {
				
				_onTrapReleased(this);
				_onTrapReleased = null;
				
			}
		}
		
		//
		// Properties
		//
		
		public
		XmlNode fullThemeXml {
			set {
				_fullThemeXml = value;
			}
		}
		
		public
		XmlNode localThemeXml {
			set {
				_localThemeXml = value;
			}
		}
		
		public
		XmlNode xml {
			get {
				return _xml;
			}
			set {
				// The XML may be assigned only once.
				Contract.Requires(_xml == null, "_xml is null");
				_xml = value;
			}
		}
		
		public
		RawImage exteriorViewMaskRawImage {
			set {
				_exteriorViewMaskRawImage = value;
			}
		}
		
		public
		RawImage interiorViewMaskRawImage {
			set {
				_interiorViewMaskRawImage = value;
			}
		}
		
		public
		Vector2 exteriorViewTextureSize {
			private get {
				return _exteriorViewTextureSize;
			}
			set {
				_exteriorViewTextureSize = value;
			}
		}
		
		public
		Vector2 textureSize {
			private get {
				return _textureSize;
			}
			set {
				_textureSize = value;
			}
		}
		
		//
		// Runtime
		//
		
		protected
		virtual
		void VerifyDependencies() {
			
			Contract.Requires(_fullThemeXml != null, "_fullThemeXml is not null");
			Contract.Requires(_localThemeXml != null, "_localThemeXml is not null");
			Contract.Requires(_xml != null, "_xml is not null");
			Contract.Requires(_exteriorViewMaskRawImage != null, "_exteriorViewMaskRawImage is not null");
			Contract.Requires(_interiorViewMaskRawImage != null, "_interiorViewMaskRawImage is not null");
			Contract.Requires(_exteriorViewTextureSize != null, "_exteriorViewTextureSize is not null");
			Contract.Requires(_textureSize != null, "_textureSize is not null");
			
		}
		
		private
		void Start() {
			VerifyDependencies();
			
			Vector2 scaleUnit = new Vector2(2, 2); // x2 beacuse texture is 960 at 1080, UI canvas is 1920 at 1080
			Vector2 initialMin = new Vector2(0, 0);
			
			if (xml.NodeHasValue("@reveal_min_x")) {
				initialMin.x = Mathf.Max(initialMin.x, xml.GetFloat("@reveal_min_x") * scaleUnit.x);
			}
			
			if (xml.NodeHasValue("@reveal_max_x")) {
				initialMin.x = Mathf.Min(initialMin.x, xml.GetFloat("@reveal_max_x") * scaleUnit.x);
			}
			
			// Anchors from -0.5 to 1.5 make the divider rect twice the parent's width, centred on
			// it.
			_rectTransformComponent = gameObject.AddComponent<RectTransform>();
			_rectTransformComponent.anchorMin = new Vector2(-0.5f, 0);
			_rectTransformComponent.anchorMax = new Vector2(1.5f, 1);
			_rectTransformComponent.pivot = new Vector2(0.5f, 0.5f);
			_rectTransformComponent.sizeDelta = new Vector2(0, 0);
			_rectTransformComponent.anchoredPosition = initialMin;
			
			gameObject.AddComponent<LayoutElement>().ignoreLayout = true;
			RawImageForRevealDivider rawImage = gameObject.AddComponent<RawImageForRevealDivider>();
			rawImage.lineThickness = FRAME_LINE_THICKNESS;
			rawImage.color = "0x282828".ToColor();
			rawImage.angle = angle;
			rawImage.arrowPivotY = arrowPivotY;
			rawImage.raycastTarget = false;
			
			Outline outline = gameObject.AddComponent<Outline>();
			outline.effectColor = new Color(1.0f, 1.0f, 1.0f);
			outline.effectDistance = new Vector2(2, 2);
			
			if (_xml.GetBool("@reveal_movable", true)) {
				Draggable dragableComponent = gameObject.AddComponent<Draggable>();
				dragableComponent.OnDraggableEndDrag += this.OnEndDrag;
				dragableComponent.OnDraggableDrag += this.OnDragging;
				dragableComponent.overrideSortingWhenDragging = false;
				gameObject.AddComponent<Zalnonex.Platform.UserInterface.InputEventProcessors.CustomCursors.FingerCursor>();
				
				// create clickable element
				GameObject raycastTarget = new GameObject("Raycast Target");
				// A 48-unit wide transparent strip, tilted by -angle to lie along the slanted
				// line, receives the pointer input, since the divider graphic itself has
				// raycastTarget off.
				RectTransform targetRectTransform = raycastTarget.AddComponent<RectTransform>();
				targetRectTransform.anchorMin = new Vector2(0.5f, 0f);
				targetRectTransform.anchorMax = new Vector2(0.5f, 1f);
				targetRectTransform.pivot = new Vector2(0.5f, 0.5f);
				targetRectTransform.sizeDelta = new Vector2(48, 0);
				targetRectTransform.Rotate(new Vector3(0, 0, -angle));
				RawImage raycastGraphic = raycastTarget.AddComponent<RawImage>();
				raycastGraphic.color = new Color(0.0f, 0.0f, 0.0f, 0.0f);
				raycastTarget.transform.SetParent(gameObject.transform, false);
			}
			
			
			
			// Masks are drawn before positioning, and the position must be clamped before the UVs
			// are derived from it.
			DrawMasks();
			
			SetInitialPosition();
			ClampPosition();
			UpdateMaskUvRects();
			
			// Parent size changes rescale the stored unscaled position.
			transform.parent.gameObject.AddComponent<RectTransformChangeDetector>().OnChange += OnParentRectTransformChange;
			
			// A fixed slider has no drag to wait for, so the trap is released straight away.
			if (_xml.GetBool("@reveal_movable", true) == false) {
				ReleaseTrap();
			}
			
			gameObject.AddAccessible(IAccessible.ObjectType.RevealSlider, _localThemeXml);
		}
		
		private
		void OnDestroy() {
			
			// Both mask textures are created in DrawMasks, so this component destroys them.
			Destroy(_exteriorViewMaskRawImage.texture);
			Destroy(_interiorViewMaskRawImage.texture);
			
		}
		
		private
		void DrawMasks() {
			
			//
			// Exterior
			//
			
			var originalWidth = (int)_textureSize.x;
			var originalHeight = (int)_textureSize.y;
			
			// The polygon covers the area right of a line through the texture centre, tilted by
			// angle: with angle 8 and height 540, tan 8° ≈ 0.14 puts the line about 38 pixels
			// right of centre at y 0 and 38 pixels left of it at the top row.
			var textureData = ImageUtilities.FillPolygon(new Vector2[] {
				new Vector2(originalWidth, 0),
				new Vector2((originalWidth * 0.5f) + ((originalHeight * 0.5f) * Mathf.Tan(angle * Mathf.Deg2Rad)), 0),
				new Vector2((originalWidth * 0.5f) - ((originalHeight * 0.5f) * Mathf.Tan(angle * Mathf.Deg2Rad)), originalHeight),
				new Vector2(originalWidth, originalHeight),
			}, originalWidth, originalHeight, new Color(1.0f, 1.0f, 1.0f));
			
			var exteriorTexture = ImageUtilities.MakeMaskTexture(originalWidth, originalHeight);
			exteriorTexture.SetPixels(0, 0, originalWidth, originalHeight, textureData);
			exteriorTexture.Apply();
			_exteriorViewMaskRawImage.texture = exteriorTexture;
			
			//
			// Interior
			//
			
			ImageUtilities.InvertMask(textureData);
			
			// textureData was inverted in place just above, so the interior mask is the complement
			// of the exterior one.
			var width = (int)_textureSize.x;
			var height = (int)_textureSize.y;
			var interiorTexture = ImageUtilities.MakeMaskTexture(width, height);
			interiorTexture.SetPixels(0, 0, width, height, textureData);
			interiorTexture.Apply();
			
			_interiorViewMaskRawImage.texture = interiorTexture;
			
		}
		
		private
		void OnParentRectTransformChange() {
			
			// Rebuilds the scaled position from the unscaled one; a zero scale is skipped so the
			// stored position is kept.
			var newScale = scaleFactor;
			
			if (newScale != 0) {
				_rectTransformComponent.anchoredPosition = _unscaledAnchoredPosition * newScale;
				ClampPosition();
				UpdateMaskUvRects(); 
			}
			
		}
		
		private
		void OnDragging(Draggable target) {
			
			// Places the divider at the pointer plus the offset held by the Draggable, in world
			// space, then lets ClampPosition pull it back into range.
			var position = (Vector3)target.eventData.position + target.dragOffset;
			_rectTransformComponent.transform.position = position;
			
			ClampPosition();
			UpdateMaskUvRects();
			
			var currentScale = scaleFactor;
			if (currentScale != 0) {
				// Stored after clamping so a later resize restores the clamped position.
				_unscaledAnchoredPosition = _rectTransformComponent.anchoredPosition / currentScale;
			}
			
		}
		
		private
		void OnEndDrag(Draggable target) {
			// Unsubscribing after the first end of drag means the trap is released once; later
			// drags still move the divider.
			target.OnDraggableEndDrag -= this.OnEndDrag;
			
			ReleaseTrap();
		}
		
		private
		void SetInitialPosition() {
			Vector2 _xmlXY = new Vector2(0, 0);
			var minX = 0 - textureSize.x * 0.5f;
			var maxX = 0 + textureSize.x * 0.5f;
			
			if (xml.NodeHasValue("@reveal_x")) {
				// Maps reveal_x from exterior-texture pixels to a centred offset: texture width
				// 960, exterior width 1920 and reveal_x 480 give Lerp(-480, 480, 0.25) = -240.
				// Mathf.Lerp clamps the fraction to 0..1.
				_xmlXY.x = Mathf.Lerp(minX, maxX, xml.GetFloat("@reveal_x") / exteriorViewTextureSize.x);
			} else {
				_xmlXY.x = 0;
			}
			
			_rectTransformComponent.anchoredPosition = _xmlXY;
			
			_unscaledAnchoredPosition = _xmlXY;
		}
		
		private
		void ClampPosition() {
			var scale = scaleFactor;
			
			Vector2 calculatedAnchoredPosition = _rectTransformComponent.anchoredPosition;
			
			var minX = 0 - textureSize.x * scale * 0.5f;
			var maxX = 0 + textureSize.x * scale * 0.5f;
			var minY = 0;
			var maxY = 0;
			
			// First keeps the divider within the scaled texture width and pins y to 0.
			calculatedAnchoredPosition.x = Mathf.Clamp(calculatedAnchoredPosition.x, minX, maxX);
			calculatedAnchoredPosition.y = Mathf.Clamp(calculatedAnchoredPosition.y, minY, maxY);
			
			// These bounds are always computed but applied only when the matching attribute
			// exists, and only one of them can act in a single call.
			var minXClamp = Mathf.Lerp(minX, maxX, xml.GetFloat("@reveal_min_x") / exteriorViewTextureSize.x);
			var maxXClamp = Mathf.Lerp(minX, maxX, xml.GetFloat("@reveal_max_x") / exteriorViewTextureSize.x);
			
			if (xml.NodeHasValue("@reveal_min_x") && calculatedAnchoredPosition.x < minXClamp) {
				calculatedAnchoredPosition.x = minXClamp;
			} else if (xml.NodeHasValue("@reveal_max_x") && calculatedAnchoredPosition.x > maxXClamp) {
				calculatedAnchoredPosition.x = maxXClamp;
			}
			
			_rectTransformComponent.anchoredPosition = calculatedAnchoredPosition;
		}
		
		private
		void UpdateMaskUvRects() {
			
			var scale = scaleFactor;
			
			var rect = _exteriorViewMaskRawImage.uvRect;
			
			// Example: unscaled x -240 with texture width 960 gives uv x 0.25, sliding the masks a
			// quarter width so the slanted edge sits under the divider.
			Vector2 currentUnscaledPosition = _rectTransformComponent.anchoredPosition / scale;
			
			float x = (0 - currentUnscaledPosition.x / textureSize.x);
			var y = 0f;
			
			rect.x = x;
			rect.y = y;
			
			_exteriorViewMaskRawImage.uvRect = rect;
			// Both masks share the same rect so they stay complementary.
			_interiorViewMaskRawImage.uvRect = rect;
		}
		
		//
		// Helpers
		//
		
		private
		float scaleFactor {
			get {
				
				var parentRectTransform = gameObject.transform.parent
					.gameObject.GetComponent<RectTransform>();
				
				// Fit scale of the texture within the parent: a 1920x1080 parent with a 960x540
				// texture gives min(2, 2) = 2.
				return Mathf.Min(
					parentRectTransform.rect.width / textureSize.x,
					parentRectTransform.rect.height / textureSize.y
					);
			}
		}
		
		private
		float angle {
			get {
				// Tilt of the divider line in degrees, 8 when the attribute is absent.
				return xml.GetFloat("@reveal_angle", 8);
			}
		}
		
		private
		float arrowPivotY {
			get {
				float arrowPivotYValue;
				if (xml.NodeHasValue("@reveal_y")) {
					// reveal_y counts pixels down from the top of the exterior texture; this flips
					// it to a 0..1 pivot from the bottom, so 270 of 1080 gives 0.75.
					arrowPivotYValue = 1 - (xml.GetFloat("@reveal_y") / exteriorViewTextureSize.y);
				} else {
					arrowPivotYValue = 0.5f;
				}
				return arrowPivotYValue;
			}
		}
		
		//
		//
		// Instructable
		//
		//
		//
		
		public
		bool requiresInteractionIcon {
			get {
				// False when no XML has been assigned.
				return (_xml != null) && (_xml.GetBool("@reveal_movable", true) == true);
			}
		}
		
		public
		List<InteractionInstruction> GetInteractionInstructions(string mainInstructionText) {
			
			var list = new List<InteractionInstruction>();
			
			// The attribute text wins; the theme's divider instruction text is the fallback.
			var instructionText = _xml.GetString("@interaction_instructions", _localThemeXml.GetString("divider/instructions/display_text")).CleanUp().Trim();
			
			// Returns an empty list when there is no text or the slider is fixed.
			if (instructionText != "" && requiresInteractionIcon == true) {
				
				var direction = _xml.GetInt("@instruction", 6);
				var pointTo = gameObject.GetComponent<RawImageForRevealDivider>().rect.center;
				
				// Direction depends on which screen third and half the divider's centre falls in:
				// the right third gives 3 above the middle and 5 below, the left third 3 and 7,
				// the centre 2 and 6.
				if (pointTo.x > Screen.width * (2f / 3f)) {
					if (pointTo.y > Screen.height * (1f / 2f)) {
						direction = 3;
					} else {
						direction = 5;
					}
				} else if (pointTo.x < Screen.width * (1f / 3f)) {
					if (pointTo.y > Screen.height * (1f / 2f)) {
						direction = 3;
					} else {
						direction = 7;
					}
				} else {
					if (pointTo.y > Screen.height * (1f / 2f)) {
						direction = 2;
					} else {
						direction = 6;
					}
				}
				
				var go = new GameObject();
				go.transform.SetParent(gameObject.transform, false);
				
				var instructionComponent = go.AddComponent<InteractionInstruction>();
				instructionComponent.fullThemeXml = _fullThemeXml;
				// The instruction takes its local theme from the full theme's
				// interaction_instructions section, not from this slider's local theme.
				instructionComponent.localThemeXml = _fullThemeXml.SelectSingleNode("template_component/content/interaction_instructions/instructions");
				instructionComponent.caption = instructionText;
				instructionComponent.pointTo = pointTo;
				instructionComponent.direction = direction;
				instructionComponent.flags = InteractionInstruction.Flags.Normal;
				list.Add(instructionComponent);
			}
			
			return list;
		}
		
		
	}
	
}
