/*
 * Drives its own RectTransform to match a target RectTransform's size and/or centre on each axis,
 * optionally capping size at a limiter's rect. A RectTransformChangeDetector is added to the
 * target, and its OnChange reruns fitting on both axes. The layout system also reruns fitting
 * through SetLayoutHorizontal and SetLayoutVertical after SetDirty marks a rebuild. Driven
 * properties are registered with a DrivenRectTransformTracker, which is cleared at each horizontal
 * pass and on disable.
 */
using System;
using Zalnonex.Platform.Extensions;
using Zalnonex.Platform.UserInterface;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    /// <summary>
    /// Resizes a RectTransform to fit it's target RectTransform.
    /// </summary>
    [ExecuteInEditMode]
    [RequireComponent(typeof(RectTransform))]
    public class FollowFitter : UIBehaviour, ILayoutSelfController, ILayoutIgnorer
    {
        [SerializeField] private RectTransform _target;

        [SerializeField]
        private bool _followPositionX;
        [SerializeField]
        private bool _followPositionY;
        [SerializeField]
        private bool _followSizeX;
        [SerializeField]
        private bool _followSizeY;
        [SerializeField]
        private RectTransform _maxSizeLimiter;

        /// <summary>
        /// Cached by the rectTransform property and not serialized, so it is looked up again after
        /// loading.
        /// </summary>
        [NonSerialized] private RectTransform _rectTransformComponent;
        private DrivenRectTransformTracker _tracker;
        /// <summary>
        /// Detector on the current target; HookTarget releases the old one before adding another,
        /// so a fitter keeps at most one.
        /// </summary>
        private RectTransformChangeDetector _rectTransformChangeDetector;

        private FollowFitter()
        { }

        /// <summary>
        /// The this != null test uses Unity's destroyed-object comparison, so a destroyed fitter
        /// returns the cached value, possibly null, without calling GetComponent.
        /// </summary>
        private RectTransform rectTransform
        {
            get
            {
                if (this != null && gameObject != null && _rectTransformComponent == null)
                {
                    _rectTransformComponent = gameObject.GetComponent<RectTransform>();
                }
                return _rectTransformComponent;
            }
        }

        /// <summary>
        /// Assigning a different target moves the detector to it and requests a relayout; assigning
        /// the same value does nothing.
        /// </summary>
        public RectTransform target { private get { return _target; } set { if (SetPropertyUtility.SetClass(ref _target, value)) { HookTarget(); SetDirty(); } } }

        public bool followPositionX { private get { return _followPositionX; } set { if (SetPropertyUtility.SetStruct(ref _followPositionX, value)) SetDirty(); } }

        public bool followPositionY { private get { return _followPositionY; } set { if (SetPropertyUtility.SetStruct(ref _followPositionY, value)) SetDirty(); } }

        public bool followSizeX { private get { return _followSizeX; } set { if (SetPropertyUtility.SetStruct(ref _followSizeX, value)) SetDirty(); } }

        public bool followSizeY { private get { return _followSizeY; } set { if (SetPropertyUtility.SetStruct(ref _followSizeY, value)) SetDirty(); } }

        public RectTransform maxSizeLimiter { private get { return _maxSizeLimiter; } set { if (SetPropertyUtility.SetClass(ref _maxSizeLimiter, value)) SetDirty(); } }

        /// <summary>
        /// A target set in the inspector gets its detector here, once the object starts.
        /// </summary>
        protected override void Start()
        {
            HookTarget();
        }

        private void HookTarget()
        {
            ReleaseDetector();
            if (target == null)
                return;

            _rectTransformChangeDetector = target.gameObject.AddComponent<RectTransformChangeDetector>();
            // The handler calls the fitting directly, outside a layout rebuild and without
            // clearing the tracker, so the follower updates as soon as OnChange is raised.
            _rectTransformChangeDetector.OnChange += () =>
            {
                HandleSelfFittingAlongAxis(0);
                HandleSelfFittingAlongAxis(1);
            };
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            SetDirty();
        }

        protected override void OnDisable()
        {
            // Clearing the tracker releases the driven properties, and the rebuild lets a parent
            // layout take the rect back over.
            _tracker.Clear();
            LayoutRebuilder.MarkLayoutForRebuild(rectTransform);
            base.OnDisable();
        }

        protected override void OnRectTransformDimensionsChange()
        {
            SetDirty();
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            ReleaseDetector();
        }

        private void ReleaseDetector()
        {
            if (_rectTransformChangeDetector != null)
            {
                // Destroy is the deferred play-mode call; because the component also runs in edit
                // mode, DestroyImmediate is needed there.
                if (Application.isPlaying)
                    Destroy(_rectTransformChangeDetector);
                else
                    DestroyImmediate(_rectTransformChangeDetector);
            }
            _rectTransformChangeDetector = null;
        }

        #region ILayoutIgnorer Members

        /// <summary>
        /// Parent layout groups skip this object, so only this component sizes and positions it.
        /// </summary>
        public bool ignoreLayout
        {
            // never want to interfer with layout
            get { return true; }
        }

        #endregion

        #region ILayoutSelfController Members

        public void SetLayoutHorizontal()
        {
            // The horizontal pass runs before the vertical one, so clearing here resets the
            // tracker once per layout round and the vertical pass only adds to it.
            _tracker.Clear();
            HandleSelfFittingAlongAxis(0);
        }

        public void SetLayoutVertical()
        {
            HandleSelfFittingAlongAxis(1);
        }

        #endregion

        /// <summary>
        /// Starts from the current anchors, pivot, size and position so the other axis is written
        /// back unchanged. Following size centres both anchors on the axis so sizeDelta equals the
        /// size. Following position centres the pivot and puts the rect's centre on the target's
        /// world-rect centre, converted into the parent's local space.
        /// </summary>
        private void HandleSelfFittingAlongAxis(int axis)
        {
            if (rectTransform == null)
                return;

            if (target == null)
                return;

            var shouldFollowSize = (axis == 0 ? followSizeX : followSizeY);
            var shouldFollowPosition = (axis == 0 ? followPositionX : followPositionY);
            if (!shouldFollowSize && !shouldFollowPosition)
            {
                // Registered with no driven properties, so the axis stays editable and nothing is
                // changed.
                _tracker.Add(this, rectTransform, DrivenTransformProperties.None);
                return;
            }

            var newSize = rectTransform.sizeDelta;
            Vector2 newPosition = rectTransform.localPosition;

            var newAnchorMin = rectTransform.anchorMin;
            var newAnchorMax = rectTransform.anchorMax;
            var newPivot = rectTransform.pivot;
            if (shouldFollowSize)
            {
                _tracker.Add(this, rectTransform, axis == 0 ? DrivenTransformProperties.AnchorMinX : DrivenTransformProperties.AnchorMinY);
                _tracker.Add(this, rectTransform, axis == 0 ? DrivenTransformProperties.AnchorMaxX : DrivenTransformProperties.AnchorMaxY);
                _tracker.Add(this, rectTransform, axis == 0 ? DrivenTransformProperties.SizeDeltaX : DrivenTransformProperties.SizeDeltaY);

                newAnchorMin[axis] = 0.5f;
                newAnchorMax[axis] = 0.5f;
                // Example: a target 200 wide at scale 0.5 gives 100, and a limiter 80 wide caps
                // that at 80.
                newSize[axis] = target.rect.size[axis] * target.localScale[axis];
                if (_maxSizeLimiter != null)
                {
                    newSize[axis] = Mathf.Min(newSize[axis], _maxSizeLimiter.rect.size[axis]);
                }
            }

            if (shouldFollowPosition)
            {
                _tracker.Add(this, rectTransform, axis == 0 ? DrivenTransformProperties.AnchoredPositionX : DrivenTransformProperties.AnchoredPositionY);
                _tracker.Add(this, rectTransform, axis == 0 ? DrivenTransformProperties.PivotX : DrivenTransformProperties.PivotY);
                newPivot[axis] = 0.5f;
                newPosition[axis] = rectTransform.parent.InverseTransformPoint(target.GetWorldRect().center)[axis];
            }

            rectTransform.anchorMin = newAnchorMin;
            rectTransform.anchorMax = newAnchorMax;
            rectTransform.pivot = newPivot;
            rectTransform.sizeDelta = newSize;
            rectTransform.localPosition = newPosition;
        }

        /// <summary>
        /// Does nothing while inactive; OnEnable calls it again once the component is active.
        /// </summary>
        protected void SetDirty()
        {
            if (!IsActive())
                return;

            LayoutRebuilder.MarkLayoutForRebuild(rectTransform);
        }
    }
}
