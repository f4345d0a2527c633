/*
 * Builds a drop-down from code in Awake: a rounded box with a label and an arrow, kept in step
 * with its fields by UpdateSize, UpdateColors, UpdateLabel and UpdateInteractableState. Clicking
 * the box toggles between Show and Hide. Show builds a fresh list under a sorted canvas, with a
 * screen-covering blocker behind it; Hide tears the list down. Each item's click closure hides the
 * list, then sets selectedIndex, which raises OnValueChanged only when the index changes. Setting
 * options, or calling SetSelectedIndex, changes the selection without the event.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Zalnonex.Platform.Extensions;
using Zalnonex.Platform.UserInterface.InputEventProcessors;
using Zalnonex.Platform.UserInterface.InputEventProcessors.KeyboardControl;

namespace Zalnonex.Platform.UserInterface
{
    /// <summary>
    /// A drop-down list: a box showing the selected option (or the prompt, or a caption set by code) that opens
    /// a scrollable "Dropdown List" of the options under it (above it when there is no room below) when clicked.
    /// Clicking an option selects it; clicking anywhere else closes the list.
    /// </summary>
    public class ComboBox : MonoBehaviour, IInteractable, IKeyboardNavigationAccepter
    {
        /// <summary>
        /// At most this many rows show at once; further options scroll.
        /// </summary>
        private const int MAXIMUM_VISIBLE_ITEMS = 6;
        private const float TEXT_PADDING = 10f;

        private static TMP_FontAsset _fontAsset;

        private List<string> _options = new List<string>();
        /// <summary>
        /// -1 means nothing selected; ClampIndex keeps every stored value either a valid index or
        /// -1.
        /// </summary>
        private int _selectedIndex = -1;
        private string _prompt = "";
        /// <summary>
        /// null means no caption; any string, even an empty one, replaces the shown selection.
        /// </summary>
        private string _caption;
        private bool _interactable = true;
        private bool _fadeWhenNotInteractable = true;
        private float _width = 300f;
        private float _height = 60f;
        private float _unscalingFactor = 1f;
        private Color _borderColor = "0x282828".ToColor();
        private Color _fillColor = Color.white;

        private RectTransform _rectTransformComponent;
        private CanvasGroup _canvasGroupComponent;
        private RawImageRounded _boxRawImageRoundedComponent;
        private Clickable _boxClickableComponent;
        private TextMeshProUGUI _labelComponent;
        private RawImageArrow _arrowComponent;

        private GameObject _dropdownList;
        private Canvas _dropdownListCanvasComponent;
        private ScrollPanel _dropdownListScrollPanelComponent;
        /// <summary>
        /// The open list's item objects in option order, so an option index finds its row; empty
        /// while the list is closed.
        /// </summary>
        private List<GameObject> _items = new List<GameObject>();

        public event Action<ComboBox> OnValueChanged;

        //-------------------------------------------------------------------------

        public static TMP_FontAsset fontAsset
        {
            get { return _fontAsset; }
            set { _fontAsset = value; }
        }

        public List<string> options
        {
            get { return _options; }
            set
            {
                // An open list still shows the old options, so it is closed first.
                Hide();
                _options = value ?? new List<string>();
                // A new list invalidates the old index. It is reset quietly, with no
                // OnValueChanged, and RefreshShownValue drops any caption.
                _selectedIndex = -1;
                RefreshShownValue();
            }
        }

        /// <summary>The selected option's index, -1 for none. Setting a new index raises OnValueChanged.</summary>
        public int selectedIndex
        {
            get { return _selectedIndex; }
            set
            {
                // Out-of-range values become -1. E.g. with three options, setting 5 clears the
                // selection, and raises the event only if something was selected before.
                int index = ClampIndex(value);
                if (index != _selectedIndex)
                {
                    SetSelectedIndex(index);
                    if (OnValueChanged != null)
                    {
                        OnValueChanged(this);
                    }
                }
            }
        }

        public string selectedItem
        {
            // Empty string when nothing is selected; UpdateLabel reads this for the box text.
            get { return _selectedIndex >= 0 ? _options[_selectedIndex] : ""; }
        }

        public string prompt
        {
            get { return _prompt; }
            set { _prompt = value ?? ""; UpdateLabel(); }
        }

        /// <summary>Text shown in the box instead of the selection, until RefreshShownValue.</summary>
        public string caption
        {
            set { _caption = value; UpdateLabel(); }
        }

        public bool isExpanded
        {
            // The list object exists only between Show and Hide.
            get { return _dropdownList != null; }
        }

        public bool interactable
        {
            get { return _interactable; }
            set
            {
                _interactable = value;
                // A disabled box cannot keep its list open.
                if (!value)
                {
                    Hide();
                }
                UpdateInteractableState();
            }
        }

        public bool fadeWhenNotInteractable
        {
            set { _fadeWhenNotInteractable = value; UpdateInteractableState(); }
        }

        public float x
        {
            // x and y offset the box from its parent's centre, the anchor set in Awake.
            set { _rectTransformComponent.anchoredPosition = new Vector2(value, _rectTransformComponent.anchoredPosition.y); }
        }

        public float y
        {
            set { _rectTransformComponent.anchoredPosition = new Vector2(_rectTransformComponent.anchoredPosition.x, value); }
        }

        public float width
        {
            set { _width = value; UpdateSize(); }
        }

        public float height
        {
            set { _height = value; UpdateSize(); }
        }

        /// <summary>Undoes the scaling of the parents for the stroke, so it keeps its weight on the screen.</summary>
        public float unscalingFactor
        {
            set { _unscalingFactor = value; UpdateColors(); }
        }

        public Color borderColor
        {
            set { _borderColor = value; UpdateColors(); }
        }

        public Color fillColor
        {
            set { _fillColor = value; UpdateColors(); }
        }

        //-------------------------------------------------------------------------

        private void Awake()
        {
            _rectTransformComponent = gameObject.AddOrGetComponent<RectTransform>();
            // Centre anchors and pivot make sizeDelta the box's full size and the position an
            // offset from the parent's centre.
            _rectTransformComponent.anchorMin = new Vector2(0.5f, 0.5f);
            _rectTransformComponent.anchorMax = new Vector2(0.5f, 0.5f);
            _rectTransformComponent.pivot = new Vector2(0.5f, 0.5f);

            _canvasGroupComponent = gameObject.AddComponent<CanvasGroup>();
            gameObject.AddComponent<Keyable>();

            GameObject box = MakeChild("Box", gameObject);
            _boxRawImageRoundedComponent = box.AddComponent<RawImageRounded>();
            box.AddComponent<KeyboardNavigationIgnorer>();
            _boxClickableComponent = box.AddComponent<Clickable>();
            _boxClickableComponent.OnLeftClick += OnBoxClick;

            _labelComponent = MakeText("Label", box);
            _labelComponent.alignment = TextAlignmentOptions.MidlineLeft;

            GameObject arrow = new GameObject("Arrow");
            arrow.transform.SetParent(box.transform, false);
            _arrowComponent = arrow.AddComponent<RawImageArrow>();
            _arrowComponent.direction = RawImageArrow.ArrowDirection.Down;
            _arrowComponent.type = RawImageArrow.ArrowType.Full;
            _arrowComponent.raycastTarget = false;
            RectTransform arrowRectTransform = _arrowComponent.rectTransform;
            arrowRectTransform.anchorMin = new Vector2(1f, 0.5f);
            arrowRectTransform.anchorMax = new Vector2(1f, 0.5f);
            arrowRectTransform.pivot = new Vector2(1f, 0.5f);

            // Applies the field defaults, e.g. 300 by 60, a white fill and an empty prompt, to the
            // parts just made.
            UpdateSize();
            UpdateColors();
            UpdateLabel();
        }

        private void OnDestroy()
        {
            OnValueChanged = null;
        }

        //-------------------------------------------------------------------------

        /// <summary>Selects an option without raising OnValueChanged.</summary>
        public void SetSelectedIndex(int index)
        {
            // Silent counterpart of the selectedIndex setter; it also clears any caption.
            _selectedIndex = ClampIndex(index);
            RefreshShownValue();
        }

        /// <summary>Shows the selection (or the prompt) again in place of a caption.</summary>
        public void RefreshShownValue()
        {
            _caption = null;
            UpdateLabel();
        }

        /// <summary>Opens the list of options (again, with the current options when it is open).</summary>
        public void Show()
        {
            // Closing first makes a second call rebuild the list from the current options instead
            // of stacking a second list.
            Hide();
            // When disabled or with no options, the box simply stays closed.
            if (!_interactable || _options.Count == 0)
            {
                return;
            }

            _dropdownList = MakeChild("Dropdown List", gameObject);
            RectTransform listRectTransform = _dropdownList.GetComponent<RectTransform>();
            // E.g. ten options with a height of 60 show six rows, a list 360 units tall, and
            // scroll to reach the other four.
            int visibleItems = Mathf.Min(_options.Count, MAXIMUM_VISIBLE_ITEMS);
            Rect screen = (GetComponentInParent<Canvas>().rootCanvas.transform as RectTransform).GetWorldRect();
            Rect box = _rectTransformComponent.GetWorldRect();
            // Converted to world units with the box's scale, so it can be compared with the world
            // rects of the screen and the box.
            float listHeight = visibleItems * _height * _rectTransformComponent.lossyScale.y;
            // Opens below when the list fits under the box, and also when it would not fit above
            // either; only room above with none below opens it upward. E.g. a box spanning 100 to
            // 160, with a 360-tall list on a screen from 0 to 1080, has no room below but fits
            // above, so it opens upward.
            bool below = box.yMin - listHeight >= screen.yMin || box.yMax + listHeight > screen.yMax;
            // Below: anchored to the box's bottom edge with its top as pivot, so it hangs down.
            // Above: anchored to the top edge with its bottom as pivot.
            listRectTransform.anchorMin = new Vector2(0f, below ? 0f : 1f);
            listRectTransform.anchorMax = new Vector2(1f, below ? 0f : 1f);
            listRectTransform.pivot = new Vector2(0.5f, below ? 1f : 0f);
            // The stretched x anchors make the width follow the box; the height is one box height
            // per visible row, in local units.
            listRectTransform.sizeDelta = new Vector2(0f, visibleItems * _height);

            _dropdownListCanvasComponent = MakeSortedCanvas(_dropdownList, SortingOrder.MENUS);
            RawImageRounded listBackground = _dropdownList.AddComponent<RawImageRounded>();
            listBackground.color = _fillColor;
            listBackground.strokeColor = _borderColor;
            // Same stroke as the box, scaled by the unscaling factor.
            listBackground.strokeWeight = 2f * _unscalingFactor;

            // A screen-sized blocker under the list: a click outside the list closes it.
            GameObject blocker = MakeChild("Blocker", _dropdownList);
            RectTransform blockerRectTransform = blocker.GetComponent<RectTransform>();
            // The screen's corners in the list's local space, measured from its pivot. Anchoring
            // the blocker at that pivot with a zero pivot puts its bottom-left corner at min and
            // its size at max - min, covering the whole screen.
            Vector2 min = listRectTransform.InverseTransformPoint(screen.min);
            Vector2 max = listRectTransform.InverseTransformPoint(screen.max);
            blockerRectTransform.anchorMin = listRectTransform.pivot;
            blockerRectTransform.anchorMax = listRectTransform.pivot;
            blockerRectTransform.pivot = Vector2.zero;
            blockerRectTransform.anchoredPosition = min;
            blockerRectTransform.sizeDelta = max - min;
            // One order below the list: clicks on the list reach the items, and clicks anywhere
            // else hit the blocker.
            MakeSortedCanvas(blocker, SortingOrder.MENUS - 1);
            // A clear image still receives raycasts, giving the blocker a surface to be clicked.
            blocker.AddComponent<RawImage>().color = Color.clear;
            blocker.AddComponent<KeyboardNavigationIgnorer>();
            blocker.AddComponent<Clickable>().OnLeftClick += OnBlockerClick;

            GameObject container = new GameObject("Items");
            container.transform.SetParent(_dropdownList.transform, false);
            container.AddComponent<RectTransform>();
            container.AddComponent<LayoutElement>();
            VerticalLayoutGroup layoutGroup = container.AddComponent<VerticalLayoutGroup>();
            layoutGroup.childControlWidth = true;
            layoutGroup.childControlHeight = true;
            layoutGroup.childForceExpandWidth = true;
            layoutGroup.childForceExpandHeight = false;

            _items.Clear();
            // Every option gets a row, not just the visible ones; the scroll panel reaches the
            // rest.
            for (int i = 0; i < _options.Count; i++)
            {
                _items.Add(MakeItem(i, container));
            }

            // Built after the items, so the scroll panel is initialised with the filled container
            // and keeps it aligned to the top.
            GameObject scrollPanel = MakeChild("Scroll Panel", _dropdownList);
            _dropdownListScrollPanelComponent = scrollPanel.AddComponent<ScrollPanel>().Initialize(container);
            _dropdownListScrollPanelComponent.valign = ScrollPanelVerticalAlign.top;
        }

        public void Hide()
        {
            if (_dropdownList != null)
            {
                // Destroy takes effect only at the end of the frame, so deactivating first removes
                // the list from view and from input at once.
                _dropdownList.SetActive(false);
                Destroy(_dropdownList);
            }
            // Cleared even when nothing was open, so the list fields always go null together.
            _dropdownList = null;
            _dropdownListCanvasComponent = null;
            _dropdownListScrollPanelComponent = null;
            _items.Clear();
        }

        /// <summary>Scrolls the open list to show the option; true when it scrolled.</summary>
        public bool ScrollTo(int index)
        {
            // False when the list is closed or the index has no row; otherwise the row's world
            // rect is handed to the scroll panel.
            if (_dropdownListScrollPanelComponent == null || index < 0 || index >= _items.Count)
            {
                return false;
            }
            return _dropdownListScrollPanelComponent.ScrollTo((_items[index].transform as RectTransform).GetWorldRect());
        }

        /// <summary>The world rect of the option in the open list, or of the box; and the sorting order to draw focus above.</summary>
        public List<Rect> GetFocusRects(int index, out int sortingOrder)
        {
            if (_dropdownListCanvasComponent != null && index >= 0 && index < _items.Count)
            {
                // One above the list canvas, so focus drawn over an item is not hidden by the
                // list.
                sortingOrder = _dropdownListCanvasComponent.sortingOrder + 1;
                return new List<Rect> { (_items[index].transform as RectTransform).GetWorldRect() };
            }
            // Falls back to the box when the list is closed or the index is out of range.
            sortingOrder = transform.GetMaxSortingOrder() + 1;
            return new List<Rect> { _rectTransformComponent.GetWorldRect() };
        }

        //-------------------------------------------------------------------------

        private void OnBoxClick(Clickable target)
        {
            if (EventSystem.current != null)
            {
                // Selecting the root lets the EventSystem's selection follow the clicked combo
                // box.
                EventSystem.current.SetSelectedGameObject(gameObject);
            }
            if (isExpanded)
            {
                Hide();
            }
            else
            {
                Show();
            }
            target.StopPropagation();
        }

        private void OnBlockerClick(Clickable target)
        {
            // A click outside the list only closes it and stops there.
            Hide();
            target.StopPropagation();
        }

        private GameObject MakeItem(int index, GameObject container)
        {
            GameObject item = new GameObject("Item " + index);
            item.transform.SetParent(container.transform, false);
            item.AddComponent<RectTransform>();
            item.AddComponent<LayoutElement>().preferredHeight = _height;
            // The selected row is tinted 15% of the way from the fill to the border colour.
            item.AddComponent<RawImageRounded>().color = index == _selectedIndex ? _fillColor.Blend(_borderColor, 0.15f) : _fillColor;
            item.AddComponent<KeyboardNavigationIgnorer>();
            item.AddComponent<Clickable>().OnLeftClick += target =>
            {
                Hide();
                // The list is destroyed before the selection changes, so OnValueChanged handlers
                // already see isExpanded false; each closure captures its own item's index.
                selectedIndex = index;
                target.StopPropagation();
            };
            MakeText("Label", item).text = _options[index];
            return item;
        }

        private TextMeshProUGUI MakeText(string name, GameObject parent)
        {
            GameObject textObject = MakeChild(name, parent);
            TextMeshProUGUI text = textObject.AddComponent<TextMeshProUGUI>();
            text.font = _fontAsset;
            // Half the box height, e.g. 30 for a height of 60.
            text.fontSize = _height * 0.5f;
            text.color = Color.black;
            text.alignment = TextAlignmentOptions.MidlineLeft;
            text.textWrappingMode = TextWrappingModes.NoWrap;
            text.overflowMode = TextOverflowModes.Ellipsis;
            text.margin = new Vector4(TEXT_PADDING, 0f, TEXT_PADDING, 0f);
            // The text takes no raycasts, so clicks go to the box or item under it.
            text.raycastTarget = false;
            return text;
        }

        private static GameObject MakeChild(string name, GameObject parent)
        {
            GameObject child = new GameObject(name);
            child.transform.SetParent(parent.transform, false);
            // Anchors 0..1 with zero offsets make the child fill its parent.
            RectTransform rectTransform = child.AddComponent<RectTransform>();
            rectTransform.anchorMin = Vector2.zero;
            rectTransform.anchorMax = Vector2.one;
            rectTransform.anchoredPosition = Vector2.zero;
            rectTransform.sizeDelta = Vector2.zero;
            return child;
        }

        private static Canvas MakeSortedCanvas(GameObject target, int sortingOrder)
        {
            Canvas canvas = target.AddComponent<Canvas>();
            canvas.overrideSorting = true;
            canvas.sortingOrder = sortingOrder;
            // A canvas with its own sorting needs its own GraphicRaycaster for its graphics to
            // receive pointer events.
            target.AddComponent<GraphicRaycaster>();
            return canvas;
        }

        private int ClampIndex(int index)
        {
            return (index >= 0 && index < _options.Count) ? index : -1;
        }

        private void UpdateLabel()
        {
            if (_labelComponent == null)
            {
                return;
            }
            // The prompt shows, greyed, only when there is no caption and no selection; a caption
            // always wins. E.g. with no caption and index 2, option 2 shows in black.
            bool showPrompt = _caption == null && _selectedIndex < 0;
            _labelComponent.text = _caption ?? (showPrompt ? _prompt : selectedItem);
            _labelComponent.color = showPrompt ? "0x808080".ToColor() : Color.black;
        }

        private void UpdateSize()
        {
            // Returns until Awake has built the parts.
            if (_rectTransformComponent == null)
            {
                return;
            }
            _rectTransformComponent.sizeDelta = new Vector2(_width, _height);
            _labelComponent.fontSize = _height * 0.5f;
            // A right margin of one full height keeps the text clear of the arrow, e.g. 60 for a
            // height of 60.
            _labelComponent.margin = new Vector4(TEXT_PADDING, 0f, _height, 0f);
            // E.g. a height of 60 gives an arrow 24 by 15 whose right edge sits 18 in from the
            // box's right edge, set by the right-side anchor and pivot.
            _arrowComponent.rectTransform.sizeDelta = new Vector2(_height * 0.4f, _height * 0.25f);
            _arrowComponent.rectTransform.anchoredPosition = new Vector2(-_height * 0.3f, 0f);
        }

        private void UpdateColors()
        {
            if (_boxRawImageRoundedComponent == null)
            {
                return;
            }
            _boxRawImageRoundedComponent.color = _fillColor;
            _boxRawImageRoundedComponent.strokeColor = _borderColor;
            // Stroke 2 and corner radius 4, times the unscaling factor.
            _boxRawImageRoundedComponent.strokeWeight = 2f * _unscalingFactor;
            _boxRawImageRoundedComponent.radius = 4f * _unscalingFactor;
            _arrowComponent.color = _borderColor;
        }

        private void UpdateInteractableState()
        {
            _canvasGroupComponent.interactable = _interactable;
            _canvasGroupComponent.blocksRaycasts = _interactable;
            // Faded to half alpha only when disabled with fading on.
            _canvasGroupComponent.alpha = (_interactable || !_fadeWhenNotInteractable) ? 1f : 0.5f;
            // Disabling the box's Clickable as well keeps clicks from opening the list while
            // disabled.
            _boxClickableComponent.enabled = _interactable;
        }

        //-------------------------------------------------------------------------

        GameObject IKeyboardNavigationAccepter.gameObject
        {
            get { return gameObject; }
        }
    }
}
