/*
 * Shows a window over a layered image, drawing its rectangle into two mask textures: the interior
 * one holds the rectangle and the exterior one holds its inverse. The masks' uvRects are then
 * shifted so they follow the window. The owning driver assigns the themes, xml, caption, both mask
 * RawImages and both texture sizes before Start runs; Start checks them and builds the frame,
 * caption and masks. Position is kept both as a scaled anchoredPosition and as an unscaled copy,
 * so dragging and parent resizes agree. The trap is released at the end of the first drag, or in
 * Start when the window is not movable.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using Zalnonex.Platform.Extensions;
using Zalnonex.Platform.InteractionTrapping;
using Zalnonex.Platform.TextField;
using Zalnonex.Platform.Theming;
using Zalnonex.Platform.UserInterface;
using Zalnonex.Platform.UserInterface.Accessibility;
using Zalnonex.Platform.UserInterface.InputEventProcessors;
using Zalnonex.Platform.UserInterface.InputEventProcessors.CustomCursors;
using Zalnonex.Platform.Utilities;
using UnityEngine;
using UnityEngine.UI;
using Mathf = UnityEngine.Mathf;
using Random = UnityEngine.Random;
using RectTransform = UnityEngine.RectTransform;
using Rect = UnityEngine.Rect;
using Vector2 = UnityEngine.Vector2;

namespace Zalnonex.Platform.PageContentObjects
{
    /// <summary>
    /// Start expects this object to be parented under a RectTransform already, since scaleFactor
    /// and the change detector both read transform.parent.
    /// </summary>
    public class LoadedMediaDriverXrayWindow : MonoBehaviour, IThemed, IXmlDriven, ITrappable,
        IInstructable
    {
        private XmlNode       _fullThemeXml;
        private XmlNode       _localThemeXml;
        private XmlNode       _xml;
        private string       _caption;
        /// <summary>
        /// DrawMasks gives both RawImages new textures and OnDestroy destroys those textures.
        /// </summary>
        private RawImage      _exteriorViewMaskRawImage;
        private RawImage      _interiorViewMaskRawImage;
        private Vector2       _exteriorViewTextureSize;
        /// <summary>
        /// Size of the main texture; positions and clamping are laid out in its units, centred on
        /// zero, before scaleFactor is applied.
        /// </summary>
        private Vector2       _textureSize;
        private RectTransform _rectTransformComponent;


        public event Action<ITrappable> OnTrapReleased;

        /// <summary>
        /// Clears the event after firing it, so each handler runs at most once and a second call
        /// does nothing.
        /// </summary>
        public void ReleaseTrap()
        {
            if(OnTrapReleased != null)
            {
                OnTrapReleased(this);

                OnTrapReleased = null;
            }
        }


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


        public XmlNode xml
        {
            get
            {
                return _xml;
            }
            
            // Can be assigned only once; a second assignment fails the Contract.Requires check.
            set
            {
                Contract.Requires(_xml == null, "_xml is null");
                _xml = value;
            }
        }


        public string caption
        {
            set
            {
                _caption = value;
            }
        }


        public RawImage exteriorViewMaskRawImage
        {
            set
            {
                _exteriorViewMaskRawImage = value;
            }
        }


        public RawImage interiorViewMaskRawImage
        {
            set
            {
                _interiorViewMaskRawImage = value;
            }
        }


        public Vector2 exteriorViewTextureSize
        {
            private get
            {
                return _exteriorViewTextureSize;
            }

            set
            {
                _exteriorViewTextureSize = value;
            }
        }

        
        public Vector2 textureSize
        {
            private get
            {
                return _textureSize;
            }

            set
            {
                _textureSize = value;
            }
        }
        



        /// <summary>
        /// Runs at the top of Start so a missing theme, xml, caption or mask image is reported
        /// before any of them is used.
        /// </summary>
        protected virtual void VerifyDependencies()
        {
            Contract.Requires(_fullThemeXml             != null, "_fullThemeXml is not null");
            Contract.Requires(_localThemeXml            != null, "_localThemeXml is not null");
            Contract.Requires(_xml                      != null, "_xml is not null");
            Contract.Requires(_caption                  != null, "_caption is not null");
            Contract.Requires(_exteriorViewMaskRawImage != null, "_exteriorViewMaskRawImage is not null");
            Contract.Requires(_interiorViewMaskRawImage != null, "_interiorViewMaskRawImage is not null");
            Contract.Requires(_exteriorViewTextureSize  != null, "_exteriorViewTextureSize is not null");
            Contract.Requires(_textureSize              != null, "_textureSize is not null");
        }


        /// <summary>
        /// Anchored position divided by scaleFactor, so OnParentRectTransformChange can rescale it
        /// when the parent is resized.
        /// </summary>
        private Vector2 _unscaledAnchoredPosition = Vector2.zero;


        private void Start()
        {
            VerifyDependencies();

            // make a rectTransform to adjust the size and position
            var multiplyScale  = new Vector2(2f, 2f);
            var anchoredPosition = new Vector2(-textureSize.x * 0.5f * multiplyScale.x + xml.GetFloat("@xray_x", textureSize.x * 0.5f * multiplyScale.x), +textureSize.y * 0.5f * multiplyScale.y - xml.GetFloat("@xray_y", textureSize.y * 0.5f * multiplyScale.y));
            // The frame is twice @xray_width/@xray_height, or twice the theme's size_delta when an
            // attribute is absent; e.g. @xray_width 150 gives a sizeDelta.x of 300.
            var sizeDelta  = new Vector2(xml.GetFloat("@xray_width",  _localThemeXml.GetFloat("frame/rect_transform/size_delta/x")) * multiplyScale.x, xml.GetFloat("@xray_height", _localThemeXml.GetFloat("frame/rect_transform/size_delta/y")) * multiplyScale.y);
            // Adding a RectTransform to this plain GameObject replaces its Transform; centred
            // anchors and pivot make anchoredPosition an offset from the parent's centre, which
            // SetInitialPosition, ClampPosition and UpdateMaskUvRects all assume.
            _rectTransformComponent = gameObject.AddComponent<RectTransform>();
            _rectTransformComponent.anchorMin = new Vector2(0.5f, 0.5f);
            _rectTransformComponent.anchorMax = new Vector2(0.5f, 0.5f);
            _rectTransformComponent.pivot = new Vector2(0.5f, 0.5f);
            _rectTransformComponent.sizeDelta = sizeDelta;
            _rectTransformComponent.anchoredPosition = anchoredPosition;

            // adding layout control
            gameObject.AddComponent<LayoutElement>().ignoreLayout = true;
            
            // add a rounded raw image
            gameObject.AddComponent<RawImageRounded>(_localThemeXml.SelectSingleNode("frame/raw_image_rounded"));

            // make draggable
            if(xml.GetBool("@xray_movable", true))
            {
                // Movable windows follow the pointer through OnDragging and release the trap in
                // OnEndDrag.
                var draggable = gameObject.AddComponent<Draggable>();
                draggable.OnDraggableEndDrag += OnEndDrag;
                draggable.OnDraggableDrag += OnDragging;
                draggable.overrideSortingWhenDragging = false;

                // custom cursor
                gameObject.AddComponent<FingerCursor>();
            }

            // set and add caption behaviors
            if(_caption == "")
            {
                // An empty caption means the driver found no second tab title, so the theme's
                // default title text is shown.
                _caption = _localThemeXml.GetString("title/display_text");
            }

            // The caption is a child that sizes itself to its text through the ContentSizeFitter,
            // parented without keeping world position so it stays in the frame's local space.
            var captionRefObject = new GameObject("Caption");
            captionRefObject.AddComponent<RawImageRounded>(_localThemeXml.SelectSingleNode("title/raw_image_rounded"));

            // attach a content fitter to the caption
            var captionRefRatio = captionRefObject.AddComponent<ContentSizeFitter>();
            captionRefRatio.horizontalFit = ContentSizeFitter.FitMode.PreferredSize;
            captionRefRatio.verticalFit = ContentSizeFitter.FitMode.PreferredSize;

            // attach a text field to the caption
            var captionRef = captionRefObject.AddComponent<TextFieldBase>(_localThemeXml.SelectSingleNode("title/text_field_base"));
            captionRef.text  = _caption;

            // set the parent
            captionRefObject.transform.SetParent(gameObject.transform, false);

            // Reads stroke weights from the RawImageRounded added above, so this must come after
            // that AddComponent; the mask rectangle is shrunk by these weights.
            DrawMasks(gameObject.GetComponent<RawImageRounded>().strokeWeights);
            
            // set the new position of the image box from shifting everything below it up
            SetInitialPosition();

            // clamp it to its parent (i.e. the imageBox)
            ClampPosition();

            // position the mask layers
            UpdateMaskUvRects();

            // add its change detector and subscribe to its change event
            transform.parent.gameObject.AddComponent<RectTransformChangeDetector>().OnChange += OnParentRectTransformChange;

            // turn-off the trap if this is not movable
            if(!xml.GetBool("@xray_movable", true))
                ReleaseTrap();


            // add accessible
            gameObject.AddAccessible(
                IAccessible.ObjectType.XrayWindow,
                localThemeXml: _localThemeXml,
                elementText: _caption);
        }


        /// <summary>
        /// Destroys the mask textures that DrawMasks created; the RawImage components themselves
        /// are left in place.
        /// </summary>
        void OnDestroy()
        {
            Destroy(_exteriorViewMaskRawImage.texture);
            Destroy(_interiorViewMaskRawImage.texture);
        }


        private void DrawMasks(RawImageRounded.StrokeWeights strokeWeights)
        {
            var imageSmall = (int)exteriorViewTextureSize.x;
            var imageTall = (int)exteriorViewTextureSize.y;
            var imageCenter = new Vector2(imageSmall * 0.5f, imageTall * 0.5f);

            // magic number, dividing by 2
            var mask = new Vector2(xml.GetFloat("@xray_width", _localThemeXml.GetFloat("frame/rect_transform/size_delta/x")), xml.GetFloat("@xray_height", _localThemeXml.GetFloat("frame/rect_transform/size_delta/y")));
            mask.x = mask.x - Mathf.FloorToInt((strokeWeights.left + strokeWeights.right) * 0.25f);
            mask.y = mask.y - Mathf.FloorToInt((strokeWeights.bottom + strokeWeights.top) * 0.25f);
            // FillPolygon yields the pixel array for the filled rectangle over the full texture
            // area, and both SetPixels calls below use that array.
            var color1x1 = ImageUtilities.FillPolygon(new[]
                                                      {
                                                              new Vector2(imageCenter.x - mask.x * 0.5f, imageCenter.y - mask.y * 0.5f),
                                                              new Vector2(imageCenter.x + mask.x * 0.5f, imageCenter.y - mask.y * 0.5f),
                                                              new Vector2(imageCenter.x + mask.x * 0.5f, imageCenter.y + mask.y * 0.5f),
                                                              new Vector2(imageCenter.x - mask.x * 0.5f, imageCenter.y + mask.y * 0.5f)
                                                      }, imageSmall, imageTall, new Color(1f, 1f, 1f));

            // create the interior mask and set the pixels after being applied.
            var maskImageSmall1X1 = imageSmall;
            var maskImageTall1X1 = imageTall;
            var maskTexture = ImageUtilities.MakeMaskTexture(maskImageSmall1X1, maskImageTall1X1);
            maskTexture.SetPixels(0, 0, maskImageSmall1X1, maskImageTall1X1, color1x1);
            // Apply uploads the pixels; without it the SetPixels change would not be shown.
            maskTexture.Apply();
            _interiorViewMaskRawImage.texture = maskTexture;

            // invert and create the exterior mask and set the pixels after being applied.
            ImageUtilities.InvertMask(color1x1);
            // The exterior texture is filled from the same array after InvertMask, so it must come
            // after the interior texture; the two masks cover complementary areas.
            var maskImageSmall1X1Outside = (int)exteriorViewTextureSize.x;
            var maskImageTall1X1Outside = (int)exteriorViewTextureSize.y;
            var maskTextureOutside1X1 = ImageUtilities.MakeMaskTexture(maskImageSmall1X1Outside, maskImageTall1X1Outside);
            maskTextureOutside1X1.SetPixels(0, 0, maskImageSmall1X1Outside, maskImageTall1X1Outside, color1x1);
            maskTextureOutside1X1.Apply();
            _exteriorViewMaskRawImage.texture = maskTextureOutside1X1;
        }


        /// <summary>
        /// Rescales the stored unscaled position when the parent is resized, so the window keeps
        /// its spot on the image: unscaled (100, 40) with a new scaleFactor of 0.5 gives (50, 20),
        /// which is then clamped and the masks realigned.
        /// </summary>
        private void OnParentRectTransformChange()
        {
            // don't do anything if the scale factor is invalid -- i.e. the scale would cause a division by zero.
            // such a scale factor can be legitimate if the UI has not drawn completely yet.
            var scaleFactor = this.scaleFactor;
            if(scaleFactor != 0f)
            {
                _rectTransformComponent.anchoredPosition = _unscaledAnchoredPosition * scaleFactor;
                ClampPosition();
                UpdateMaskUvRects();
            }
        }


        /// <summary>
        /// Sets the world position from the pointer plus the Draggable's offset, clamps it, and
        /// only then records the unscaled position, so the stored value is the clamped one.
        /// </summary>
        private void OnDragging(Draggable target)
        {
            // calculate the desired position of the window
            var desiredPosition = (Vector3) target.eventData.position + target.dragOffset;

            // set the position
            _rectTransformComponent.position = desiredPosition;

            // clamp it to its parent (i.e. the imageBox)
            ClampPosition();

            // remember the position independently of the current scale
            var scaleFactor = this.scaleFactor;
            if(scaleFactor != 0f)
                _unscaledAnchoredPosition = _rectTransformComponent.anchoredPosition / scaleFactor;

            // position the mask layers
            UpdateMaskUvRects();
        }


        /// <summary>
        /// Unsubscribes itself before releasing the trap, so only the first completed drag releases
        /// it; later drags still move the window through OnDragging.
        /// </summary>
        private void OnEndDrag(Draggable target)
        {
            // remove the listener on this delegate
            target.OnDraggableEndDrag -= OnEndDrag;

            // remove the trap
            ReleaseTrap();
        }

        
        private void SetInitialPosition()
        {
            var anchoredPosition = new Vector2(0f, 0f);

            // calculated extents
            var left = 0f - textureSize.x * 0.5f;
            var right = 0f + textureSize.x * 0.5f;
            var top = 0f + textureSize.y * 0.5f;
            var bottom = 0f - textureSize.y * 0.5f;

            // x position
            if(xml.NodeHasValue("@xray_x"))
            {
                anchoredPosition.x = Mathf.Lerp(left, right, xml.GetFloat("@xray_x")/exteriorViewTextureSize.x);
            }
            else
            {
                anchoredPosition.x = 0f;
            }

            // y position
            if(xml.NodeHasValue("@xray_y"))
            {
                anchoredPosition.y = Mathf.Lerp(top, bottom, xml.GetFloat("@xray_y")/exteriorViewTextureSize.y);
            }
            else
            {
                anchoredPosition.y = 0f;
            }

            // set the anchored position
            _rectTransformComponent.anchoredPosition = anchoredPosition;

            // Kept so OnParentRectTransformChange can rescale from this starting position.
            _unscaledAnchoredPosition = anchoredPosition;
        }


        // calculates and applies the appropriate clamping to the anchoredPosition
        // this function is intended to be called after any changes, that could affect the rect or its clamping.
        // note that if the default value of the component were Vector2.zero, and the image were clamped smaller that zero, then zero would be restored to the property when accessed.
        private void ClampPosition()
        {
            var scaleFactor = this.scaleFactor;

            // reverse engineer the desired position from the style properties border clamping styles, unless the clamping is partially or fully disabled
            var anchoredPosition = _rectTransformComponent.anchoredPosition;
            var rectTransform = _rectTransformComponent;
            // Bounds are half the scaled texture on each side, so the window's centre stays over
            // the image while its edges may extend past it; a texture of 800x600 at scaleFactor
            // 0.5 limits x to -200..200 and y to -150..150.
            var minLeft = 0f - textureSize.x * scaleFactor * 0.5f + rectTransform.rect.width * 0f;
            var maxRight = 0f + textureSize.x * scaleFactor * 0.5f - rectTransform.rect.width * 0f;
            var minBottom = 0f - textureSize.y * scaleFactor * 0.5f + rectTransform.rect.height * 0f;
            var maxTop = 0f + textureSize.y * scaleFactor * 0.5f - rectTransform.rect.height * 0f;
            anchoredPosition.x = Mathf.Clamp(anchoredPosition.x, minLeft, maxRight);
            anchoredPosition.y = Mathf.Clamp(anchoredPosition.y, minBottom, maxTop);

            // apply the anchoredPosition
            _rectTransformComponent.anchoredPosition = anchoredPosition;
        }


        /// <summary>
        /// Gives both masks the same uvRect. The offset is unscaled and turned into a negated
        /// fraction of the texture. The rect's size is half the scaleFactor times the
        /// main-to-exterior size ratio, and the fraction is scaled by that size and shifted by half
        /// the leftover to stay centred. For example, main 800, exterior 400 and scaleFactor 1 give
        /// width 0.5 * 2 = 1, so anchored x 200 becomes -0.25 * 1 + 0 = -0.25.
        /// </summary>
        private void UpdateMaskUvRects()
        {
            var scaleFactor = this.scaleFactor;

            // calculate and apply the uvRect to the exteriorViewMask
            var exteriorUvRect = _exteriorViewMaskRawImage.uvRect;
            var anchoredPositionSize = _rectTransformComponent.anchoredPosition / scaleFactor;
            var x = 0f - anchoredPositionSize.x / textureSize.x;
            var y = 0f - anchoredPositionSize.y / textureSize.y;
            exteriorUvRect.x = x;
            exteriorUvRect.y = y;

            // calculate and apply the uvRect to the interiorViewMask

            var exteriorImageWidth = textureSize.x / exteriorViewTextureSize.x;
            var exteriorImageHeight = textureSize.y / exteriorViewTextureSize.y;

            scaleFactor /= 2;
            var width = scaleFactor * exteriorImageWidth;
            var height = scaleFactor * exteriorImageHeight;

            exteriorUvRect.width = width;
            exteriorUvRect.height = height;


            exteriorUvRect.x = exteriorUvRect.x * width + ((1 - exteriorUvRect.width) * 0.5f);
            exteriorUvRect.y = exteriorUvRect.y * height + ((1 - exteriorUvRect.height) * 0.5f);
            _exteriorViewMaskRawImage.uvRect = exteriorUvRect;
            _interiorViewMaskRawImage.uvRect = exteriorUvRect;
        }


        /// <summary>
        /// Fit-inside scale of the main texture in the parent's rect: a parent of 400x400 and a
        /// texture of 800x600 give min(0.5, 0.667) = 0.5. It is 0 while the parent has no size yet,
        /// which OnParentRectTransformChange and OnDragging check for.
        /// </summary>
        private float scaleFactor
        {
            get
            {
                var rectTransform = gameObject.transform.parent.gameObject.GetComponent<RectTransform>();
                return Mathf.Min(rectTransform.rect.width / textureSize.x, rectTransform.rect.height / textureSize.y);
            }
        }
        
        
        public bool requiresInteractionIcon
        {
            get
            {
                return _xml != null && _xml.GetBool("@xray_movable", true);
            }
        }

        public List<InteractionInstruction> GetInteractionInstructions(string mainInstructionText)
        {
            const InteractionInstruction.Flags EXCLUDE_LINE_BEHAVIORS = InteractionInstruction.Flags.Normal;
            
            var interactionInstructions = new List<InteractionInstruction>();

            var defaultInstructions = _xml.GetString("@interaction_instructions", 
                                                     _localThemeXml.GetString("frame/instructions/display_text")).CleanUp().Trim();

            if(defaultInstructions != "" && requiresInteractionIcon)
            {
                var pointerDir = _xml.GetInt("@instruction", 6);

                var pointerPosition = new Vector2();
                // Casting the window's transform to RectTransform holds only after Start has added
                // that component.
                pointerPosition.x = ((RectTransform)gameObject.transform).position.x;
                pointerPosition.y = ((RectTransform)gameObject.transform).position.y;

                // adjust the pointer position
                pointerPosition = InteractionInstruction.AdjustForDirection(pointerPosition, (RectTransform)gameObject.transform, pointerDir);
                
                var interactionInstructionGameObject = new GameObject();
                interactionInstructionGameObject.transform.SetParent(gameObject.transform, false);
                
                var interactionInstruction = interactionInstructionGameObject.AddComponent<InteractionInstruction>();
                interactionInstruction.fullThemeXml     = _fullThemeXml;
                interactionInstruction.localThemeXml    = _fullThemeXml.SelectSingleNode("template_component/content/interaction_instructions/instructions");
                interactionInstruction.caption          = defaultInstructions;
                interactionInstruction.pointTo          = pointerPosition;
                interactionInstruction.direction        = pointerDir;
                interactionInstruction.flags            = EXCLUDE_LINE_BEHAVIORS;
                interactionInstructions.Add(interactionInstruction);
            }

            return interactionInstructions;
        }
    }
}
