/*
 * A Unity UI tab that builds its own visuals in Start: a stretched RectTransform, a rounded raw
 * image and a child text field styled from the local theme XML, plus components for clicks,
 * cursor, sound and accessibility. Its layout sizes come from the child text plus fixed padding
 * and are reported through ILayoutElement. The selected and interactable flags feed SetState,
 * which recolors the text and background, and they also decide whether raycasts hit the tab.
 * Clicks are passed on to OnClick subscribers with the tab itself. The theme XML, tab number and
 * title must all be set before Start, which checks them.
 */
#define ZALNONEX_PLATFORM_ENABLE_CONTRACT_CHECKING

namespace Zalnonex.Platform.PageContentObjects {
    using System;
    using System.Xml;

    using UnityEngine;
    using UnityEngine.UI;

    using Zalnonex.Platform.Theming;
    using Zalnonex.Platform.TextField;
    using Zalnonex.Platform.Extensions;
    using Zalnonex.Platform.UserInterface;
    using Zalnonex.Platform.UserInterface.Accessibility;
    using Zalnonex.Platform.UserInterface.InputEventProcessors;
    using Zalnonex.Platform.UserInterface.InputEventProcessors.CustomCursors;

    public class LoadedMediaDriverTabsTab : MonoBehaviour, ICanvasRaycastFilter, ILayoutElement, IThemed, IInteractable {
        /// <summary>
        /// RADIUS is added once to the text height, and PADDING_X is added on both sides of the
        /// text width.
        /// </summary>
        private const float RADIUS = 20.0F;
        private const float PADDING_X = 30.0F;
        private const float PADDING_Y = 10.0F;

        /// <summary>
        /// The explicit accessors keep a private delegate that OnClickableLeftClick can invoke
        /// directly.
        /// </summary>
        public event Action<LoadedMediaDriverTabsTab> OnClick {
            add {
                _onClick += value;
            } remove {
                _onClick -= value;
            }
        }
        private Action<LoadedMediaDriverTabsTab> _onClick;

        private bool _selected;
        private bool _interactable = true;
        private RawImageRounded _rawImageRoundedComponent;
        private TextFieldBase _tabTextFieldBaseComponent;

        /// <summary>
        /// Each of these stays -1 until a CalculateLayoutInput call runs after Start has created
        /// the text field, and Unity's layout system treats negative values as unset.
        /// </summary>
        private float _minHeight = -1.0F;
        private float _minWidth = -1.0F;
        private float _preferredHeight = -1.0F;
        private float _preferredWidth = -1.0F;
        private float _flexibleHeight = -1.0F;
        private float _flexibleWidth = -1.0F;
        private int _layoutPriority = 1;

        /// <summary>
        /// A disabled tab or the selected tab rejects every raycast, so it gets no pointer events
        /// and clicking the current tab never raises OnClick; the position and camera are ignored.
        /// </summary>
        public virtual bool IsRaycastLocationValid(Vector2 sp, Camera eventCamera) {
            if (!_interactable) {
                return false;
            }
            if (_selected) {
                return false;
            }
            return true;
        }

        public void CalculateLayoutInputHorizontal() {
            if (_tabTextFieldBaseComponent != null) {
                // The text's width gets PADDING_X on each side, for example a preferred text width
                // of 100 gives 100 + 2 × 30 = 160.
                _preferredWidth = _tabTextFieldBaseComponent.preferredWidth + PADDING_X * 2.0F;
                _minWidth = _tabTextFieldBaseComponent.minWidth + PADDING_X * 2.0F;
                _flexibleWidth = _tabTextFieldBaseComponent.flexibleWidth;
            }
        }

        public void CalculateLayoutInputVertical() {
            if (_tabTextFieldBaseComponent != null) {
                // For example, a text preferred height of 24 gives 24 + 20 = 44.
                _preferredHeight = _tabTextFieldBaseComponent.preferredHeight + RADIUS;
                _minHeight = _tabTextFieldBaseComponent.minHeight + RADIUS;
                _flexibleHeight = _tabTextFieldBaseComponent.flexibleHeight;
            }
        }

        public float flexibleHeight {
            get {
                return _flexibleHeight;
            }
        }

        public float flexibleWidth {
            get {
                return _flexibleWidth;
            }
        }

        public float minHeight {
            get {
                return _minHeight;
            }
        }

        public float minWidth {
            get {
                return _minWidth;
            }
        }

        public float preferredHeight {
            get {
                return _preferredHeight;
            }
        }

        public float preferredWidth {
            get {
                return _preferredWidth;
            }
        }

        public int layoutPriority {
            get {
                return _layoutPriority;
            } set {
                _layoutPriority = value;
            }
        }

        public XmlNode fullThemeXml {
            protected get {
                return _fullThemeXml;
            } set {
                _fullThemeXml = value;
            }
        }
        private XmlNode _fullThemeXml;

        public XmlNode localThemeXml {
            protected get {
                return _localThemeXml;
            } set {
                _localThemeXml = value;
            }
        }
        private XmlNode _localThemeXml;

        public int tabNumber {
            get {
                // The cast throws InvalidOperationException if the getter is read before a value
                // was assigned.
                return (int)_tabNumber;
            } set {
                _tabNumber = value;
            }
        }
        private int? _tabNumber;

        public string tabTitle {
            get {
                return _tabTitle;
            } set {
                _tabTitle = value;
            }
        }
        private string _tabTitle;

        /// <summary>
        /// Start calls this first, so whoever creates the tab must assign both theme nodes, the
        /// number and the title before the first frame.
        /// </summary>
        protected virtual void VerifyDependencies() {
            Contract.Requires(_fullThemeXml != null, "_fullThemeXml is not null");
            Contract.Requires(_localThemeXml != null, "_localThemeXml is not null");
            Contract.Requires(_tabNumber != null, "_tabNumber is not null");
            Contract.Requires(_tabTitle != null, "_tabTitle is not null");
        }

        private void Start() {
            VerifyDependencies();

            // The anchors stretch the tab over its parent's full rect, and the pivot sits at the
            // top-left corner.
            RectTransform rectTransformComponent = gameObject.AddComponent<RectTransform>();
            rectTransformComponent.anchorMin = new Vector2(0.0F, 0.0F);
            rectTransformComponent.anchorMax = new Vector2(1.0F, 1.0F);
            rectTransformComponent.pivot = new Vector2(0.0F, 1.0F);

            // The component is set up from the "raw_image_rounded" child node of the local theme.
            _rawImageRoundedComponent = gameObject.
                AddComponent<RawImageRounded>(
                    localThemeXml.SelectSingleNode("raw_image_rounded")
                );


            Clickable clickableComponent = gameObject.AddComponent<Clickable>();
            // Left clicks go through OnClickableLeftClick, which notifies OnClick subscribers.
            clickableComponent.OnLeftClick += OnClickableLeftClick;

            FingerCursor fingerCursorComponent = gameObject.AddComponent<FingerCursor>();

            ClickableSound clickableSoundComponent = gameObject.AddComponent<ClickableSound>();

            GameObject textGameObject = new GameObject("TabText");
            // Passing false keeps the child's local position, rotation and scale instead of
            // preserving its world placement.
            textGameObject.transform.SetParent(gameObject.transform, false);

            _tabTextFieldBaseComponent = textGameObject.
                AddComponent<TextFieldBase>(
                    localThemeXml.SelectSingleNode("text_field_base")
                );
            // The title is copied only here, so setting tabTitle after Start changes neither the
            // shown text nor the accessible name.
            _tabTextFieldBaseComponent.text = tabTitle;

            gameObject.AddAccessible(
                IAccessible.ObjectType.Tab,
                localThemeXml,
                null,
                _tabTitle,
                null
            );

            // Setters that ran before Start did not change any visuals because the components were
            // still null, so this call applies the current flags.
            SetState();
        }

        private void OnClickableLeftClick(Clickable target) {
            if (_onClick != null) {
                _onClick(this);
            }
            // After subscribers are notified, the click is stopped so it propagates no further.
            target.StopPropagation();
        }

        public bool selected {
            get {
                return _selected;
            } set {
                _selected = value;
                SetState();
            }
        }

        /// <summary>
        /// Maps to the MonoBehaviour's enabled flag, which is separate from interactable.
        /// </summary>
        bool IInteractable.enabled {
            get {
                return enabled;
            } set {
                enabled = value;
            }
        }

        public bool interactable {
            get {
                return _interactable;
            } set {
                _interactable = value;
                SetState();
            }
        }

        /// <summary>
        /// Before Start both components are null and nothing changes. Interactable picks the text
        /// color, and selected picks the top stroke weight and fill color, so the two flags act on
        /// separate parts and can be combined freely. Each variant reads the same theme path with a
        /// "disabled/" or "selected/" prefix.
        /// </summary>
        private void SetState() {
            if (_tabTextFieldBaseComponent != null && _rawImageRoundedComponent != null) {

                if (_interactable) {
                    _tabTextFieldBaseComponent.color = localThemeXml.
                        GetColor("text_field_base/color");
                } else {
                    _tabTextFieldBaseComponent.color = localThemeXml.
                        GetColor("disabled/text_field_base/color");
                }

                if (_selected) {
                     _rawImageRoundedComponent.topStrokeWeight =  localThemeXml.
                        GetFloat("selected/raw_image_rounded/stroke/weights/top");
                    _rawImageRoundedComponent.color = localThemeXml.
                        GetColor("selected/raw_image_rounded/fill/color");
                } else {
                    _rawImageRoundedComponent.topStrokeWeight =  _rawImageRoundedComponent.topStrokeWeight = localThemeXml.
                        GetFloat("raw_image_rounded/stroke/weights/top");
                    _rawImageRoundedComponent.color = localThemeXml.
                        GetColor("raw_image_rounded/fill/color");
                }
            }
        }
    }
}
