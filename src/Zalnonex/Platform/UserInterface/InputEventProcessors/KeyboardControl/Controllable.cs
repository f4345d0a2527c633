/*
 * Wraps a GameObject as a keyboard-focus target: its components are looked up once when the object
 * is assigned, and its rectangles, screen frame, sorting order and interactability are derived
 * from them on each read. Reads recompute every time until BeginCaching stores a snapshot; the
 * getters then return the stored fields until EndCaching. Link-type items and combo boxes supply
 * their rectangles per itemIndex, and those reads also overwrite the sorting order. IsInteractable
 * checks the object and its parents for anything that turns interaction off.
 */
using System.Collections.Generic;
using Zalnonex.Platform.Extensions;
using Zalnonex.Platform.PageContentObjects;
using Zalnonex.Platform.UserInterface.Accessibility;
using Zalnonex.Platform.TextField;
using UnityEngine;
using UnityEngine.Accessibility;
using UnityEngine.UI;

namespace Zalnonex.Platform.UserInterface.InputEventProcessors.KeyboardControl
{
    public class Controllable: IControllable
    {
        /// <summary>
        /// Stays -1 when built from the GameObject-only constructor.
        /// </summary>
        int _itemIndex = -1;
        
        GameObject _gameObject;
        RectTransform _rectTransformComponent;
        TextFieldBase _textFieldBaseComponent;
        IFocusRectProvider _focusRectProviderComponent;
        Scrollbar _scrollBarComponent;
        ComboBox _comboBoxComponent;
        
        IControllable.Type _type;
        bool _selected;
        int _sortingOrder;
        int _tabIndex;
        AccessibilityNode _accessibilityNode;
        bool _interactable;
        Rect _rect;
        List<Rect> _rects;
        Rect _frame = new Rect();
        /// <summary>
        /// While true, every computed getter returns its stored field instead of recomputing.
        /// </summary>
        bool _usedCachedValues;

        /// <summary>
        /// False for null or inactive objects, or when an IInteractable, PageContentObject or
        /// CanvasGroup on the object or a parent disables it. The IInteractableStatusIgnorer check
        /// runs before activeSelf, so with the screen reader enabled even an inactive object
        /// carrying one counts as interactable.
        /// </summary>
        public static bool IsInteractable(GameObject instance)
        {
            if (instance == null)
                return false;

            IInteractableStatusIgnorer forceInteractable;
            if (ScreenReader.Instance != null && ScreenReader.Instance.enabled && instance.TryGetComponent(out forceInteractable))
                return true;
            
            if (!instance.activeSelf)
                return false;
            
            foreach(IInteractable interactable in instance.GetComponentsInParent<IInteractable>())
            {
                if (!interactable.interactable)
                    return false;
            }

            foreach (PageContentObject pageContentObject in instance.GetComponentsInParent<PageContentObject>())
            {
                if (!pageContentObject.visible)
                    return false;
            }
            
            foreach( CanvasGroup canvasGroup in instance.GetComponentsInParent<CanvasGroup>())
            {
                if (!canvasGroup.blocksRaycasts)
                    return false;
                if (!canvasGroup.interactable)
                    return false;
                // Exact comparison, so a group at alpha 0.01 still passes.
                if (canvasGroup.alpha == 0.0f)
                    return false;
                // Checked after this group's own tests pass, so groups further up the parent chain
                // are not consulted.
                if (canvasGroup.ignoreParentGroups)
                    break;
            }
            return true;
        }
        
        private Controllable() {}
        
        /// <summary>
        /// type keeps its default value and itemIndex stays -1.
        /// </summary>
        public Controllable(GameObject gameObject)
        {
            this.gameObject = gameObject;
        }

        public Controllable(GameObject gameObject, IControllable.Type type, int itemIndex)
        {
            this.type = type;
            this.gameObject = gameObject;
            this.itemIndex = itemIndex;
        }
        
        
        public IControllable.Type type
        {
            get => _type;
            private set => _type = value;
        }
        
        public GameObject gameObject
        {
            get => _gameObject;
            // Component references are resolved here once and reused by every getter. The starting
            // sorting order is one above what GetMaxSortingOrder reports for the transform.
            private set
            {
                _gameObject = value;
                _rectTransformComponent = _gameObject.GetComponent<RectTransform>();
                _textFieldBaseComponent = _gameObject.GetComponent<TextFieldBase>();
                _focusRectProviderComponent = _gameObject.GetComponent<IFocusRectProvider>();
                _scrollBarComponent = _gameObject.GetComponent<Scrollbar>();
                _comboBoxComponent = _gameObject.GetComponent<ComboBox>();
                _sortingOrder = gameObject != null ? gameObject.transform.GetMaxSortingOrder() + 1 : 0;
            }
        }

        /// <summary>
        /// Takes the first source that applies, in fixed priority: a Link's first text-field focus
        /// rect for itemIndex, then the focus-rect provider, the scrollbar handle, the combo box's
        /// first rect, and the RectTransform. With none of these it falls back to the last stored
        /// _rect. The Link and combo-box branches also overwrite _sortingOrder.
        /// </summary>
        Rect GetWorldRect()
        {
            Rect r;
            if (type == IControllable.Type.Link)
            {
                r = _textFieldBaseComponent.GetFocusRects(itemIndex, out _sortingOrder)[0];
            }
            else if( _focusRectProviderComponent != null)
            {
               r = _focusRectProviderComponent.rect;
            }
            else if (_scrollBarComponent != null)
            {
                r = _scrollBarComponent.handleRect.GetWorldRect();
            }
            else if (_comboBoxComponent != null)
            {
                r = _comboBoxComponent.GetFocusRects(itemIndex, out _sortingOrder)[0];
            }
            else if( _rectTransformComponent != null)
            {
                r = _rectTransformComponent.GetWorldRect();
            }
            else
            {
                r = this._rect;
            }

            return r;
        }

        public Rect frame
        {
            get
            {
                if (!_usedCachedValues && gameObject != null)
                {
                    _frame = GetWorldRect();
                    // The world rectangle is converted to screen space relative to the object's
                    // RectTransform.
                    _frame = _frame.WorldToScreen(_rectTransformComponent);
                }

                return _frame;
            }
        }

        public Rect rect
        {
            get
            {
                if (!_usedCachedValues && gameObject != null)
                {
                    _rect = GetWorldRect();
                    if (_rectTransformComponent != null)
                    {
                        // Clips the rectangle to the part of the RectTransform reported as
                        // viewable.
                        _rect = _rect.Intersect(_rectTransformComponent.GetViewableRect());
                    }
                }

                return _rect;
            }
        }

        /// <summary>
        /// Links and combo boxes return every focus rect for itemIndex; any other object yields a
        /// one-element list holding rect.
        /// </summary>
        public List<Rect> rects
        {
            get
            {
                if (!_usedCachedValues && gameObject != null)
                {
                    if (type == IControllable.Type.Link)
                    {
                        _rects =  _textFieldBaseComponent.GetFocusRects(itemIndex, out _sortingOrder);
                    }
                    else if (_comboBoxComponent != null)
                    {
                        _rects = _comboBoxComponent.GetFocusRects(itemIndex, out _sortingOrder);
                    }
                    else
                    {
                        _rects = GetRocusRects(out _sortingOrder);
                    }
                }
                return _rects;
            }
        }

        /// <summary>
        /// Reading rect here recomputes and clips it unless caching is on; the sorting order is
        /// reset to one above the transform's maximum.
        /// </summary>
        private List<Rect> GetRocusRects(out int sortingOrder)
        {
            sortingOrder = gameObject != null ? gameObject.transform.GetMaxSortingOrder() + 1 : 0;
            return new List<Rect>( new[]{rect});
        }

        public bool interactable
        {
            get
            {
                if (!_usedCachedValues && gameObject != null)
                    _interactable = IsInteractable(gameObject);
                return _interactable;
            }
        }

        public int itemIndex
        {
            get => _itemIndex;
            set => _itemIndex = value;
        }

        public bool selected
        {
            get => _selected;
            set => _selected = value;
        }

        /// <summary>
        /// Can change after a read of rect, rects or frame, because the Link and combo-box paths
        /// write it.
        /// </summary>
        public int sortingOrder => _sortingOrder;

        public int tabIndex
        {
            get => _tabIndex;
            set => _tabIndex = value;
        }

        public AccessibilityNode accessibilityNode
        {
            get => _accessibilityNode;
            set => _accessibilityNode = value;
        }

        /// <summary>
        /// Each property is read while _usedCachedValues is still false, so every value is freshly
        /// computed before the flag freezes them. Setting the flag first would freeze stale values.
        /// </summary>
        public void BeginCaching()
        {
            _interactable = interactable;
            _rect = rect;
            _rects = rects;
            _frame = frame;
            _usedCachedValues = true;
        }
        
        /// <summary>
        /// Stored values are kept; the next read simply recomputes them.
        /// </summary>
        public void EndCaching()
        {
            _usedCachedValues = false;
        }
    }
}
