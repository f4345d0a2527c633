/*
 * Sizes a RectTransform to its content on each axis, like the base content size fitter, but adds
 * optional fixed preferred sizes, min and max clamps, uniform scaling to fit a maximum or the
 * parent, and placement by a chosen alignment. The layout system calls SetLayoutHorizontal and
 * then SetLayoutVertical, and both run the same per-axis routine. The horizontal pass clears the
 * shared tracker and sets a scale, and the vertical pass adds to that tracker and can reduce the
 * scale further. The vertical pass depends on the horizontal one having already run in the same
 * rebuild. All size settings use -1 to mean unset.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;

namespace UnityEngine.UI
{
    /// <summary>
    /// Resize the RectTransform so it fits the content it contains.
    /// </summary>
    [ExecuteInEditMode]
    [RequireComponent(typeof(RectTransform))]
    public class ContentSizeFitterMax : ContentSizeFitter
    {
        [NonSerialized]
        private RectTransform m_Rect;
        private RectTransform rectTransform
        {
            get
            {
                if (m_Rect == null)
                    m_Rect = GetComponent<RectTransform>();
                return m_Rect;
            }
        }

        /// <summary>
        /// This class keeps its own tracker, separate from the base fitter's. It is cleared only in
        /// SetLayoutHorizontal and OnDisable.
        /// </summary>
        private DrivenRectTransformTracker m_Tracker;

        //using parent anchor/alignment
        [SerializeField]
        private TextAnchor _childAlignment;
        [SerializeField]
        private float _minWidth = -1;
        [SerializeField]
        private float _minHeight = -1;
        /// <summary>
        /// When set to zero or more, replaces the layout system's preferred width in PreferredSize
        /// mode. MinSize mode ignores it.
        /// </summary>
        [SerializeField]
        private float _preferredWidth = -1;
        [SerializeField]
        private float _preferredHeight = -1;
        [SerializeField]
        private float _maxWidth = -1;
        [SerializeField]
        private float _maxHeight = -1;
        /// <summary>
        /// With this set, maxWidth no longer clamps the size and instead becomes the limit the
        /// uniform scale shrinks the content to.
        /// </summary>
        [SerializeField]
        private bool _scaleToFitWidth = false;
        [SerializeField]
        private bool _scaleToFitHeight = false;
        /// <summary>
        /// Scales the content down to fit inside the parent's width minus any LayoutGroup
        /// horizontal padding, within minWidth and maxWidth.
        /// </summary>
        [SerializeField]
        private bool _scaleToFitParentWidth = false;
        [SerializeField]
        private bool _scaleToFitParentHeight = false;
        [SerializeField]
        private bool _useChildAlignment = false;
        /// <summary>
        /// Not read by the shown code. The alignment step works on a local vector instead.
        /// </summary>
        private Vector2 _anchoredPositionAdjustment = new Vector2(0,0);

        public TextAnchor childAlignment { get { return _childAlignment; } set { if (SetPropertyUtility.SetStruct(ref _childAlignment, value)) SetDirty(); } }
        public bool useChildAlignment { get { return _useChildAlignment; } set { if (SetPropertyUtility.SetStruct(ref _useChildAlignment, value)) SetDirty(); } }

        public float minWidth { get { return _minWidth; } set { if (SetPropertyUtility.SetStruct(ref _minWidth, value)) SetDirty(); } }
        public float minHeight { get { return _minHeight; } set { if (SetPropertyUtility.SetStruct(ref _minHeight, value)) SetDirty(); } }

        public float preferredWidth { get { return _preferredWidth; } set { if (SetPropertyUtility.SetStruct(ref _preferredWidth, value)) SetDirty(); } }
        public float preferredHeight { get { return _preferredHeight; } set { if (SetPropertyUtility.SetStruct(ref _preferredHeight, value)) SetDirty(); } }

        public float maxWidth { get { return _maxWidth; } set { if (SetPropertyUtility.SetStruct(ref _maxWidth, value)) SetDirty(); } }
        public float maxHeight { get { return _maxHeight; } set { if (SetPropertyUtility.SetStruct(ref _maxHeight, value)) SetDirty(); } }
        public bool scaleToFitWidth { get { return _scaleToFitWidth; } set { if (SetPropertyUtility.SetStruct(ref _scaleToFitWidth, value)) SetDirty(); } }
        public bool scaleToFitHeight { get { return _scaleToFitHeight; } set { if (SetPropertyUtility.SetStruct(ref _scaleToFitHeight, value)) SetDirty(); } }
        public bool scaleToFitParentWidth { get { return _scaleToFitParentWidth; } set { if (SetPropertyUtility.SetStruct(ref _scaleToFitParentWidth, value)) SetDirty(); } }
        public bool scaleToFitParentHeight { get { return _scaleToFitParentHeight; } set { if (SetPropertyUtility.SetStruct(ref _scaleToFitParentHeight, value)) SetDirty(); } }

        protected ContentSizeFitterMax()
        { }

        protected override void OnEnable()
        {
            base.OnEnable();
            // Calls the base fitter's SetDirty so the new settings reach a layout rebuild.
            SetDirty();
        }

        protected override void OnDisable()
        {
            // Releases the size, scale and position properties this class drove, then asks for a
            // rebuild so the layout is recomputed without them.
            m_Tracker.Clear();
            LayoutRebuilder.MarkLayoutForRebuild(rectTransform);
            base.OnDisable();
        }

        /// <summary>
        /// Calculate and apply the size along the given axis to the RectTransform
        /// </summary>
        private void HandleSelfFittingAlongAxis(int axis)
        {
            FitMode fitting = (axis == 0 ? horizontalFit : verticalFit);
            // An Unconstrained axis is skipped completely: no drive, no scale and no alignment for
            // that pass.
            if (fitting == FitMode.Unconstrained)
            {
                return;
            }

            // Besides marking the axis as driven, this reads rectTransform, which fills m_Rect.
            // The LayoutUtility calls below use m_Rect directly, so this line must stay before
            // them.
            m_Tracker.Add(this, rectTransform, (axis == 0 ? DrivenTransformProperties.SizeDeltaX : DrivenTransformProperties.SizeDeltaY));

            // Set size to min or preferred size
            float min = (axis == 0 ? _minWidth : _minHeight);
            float pref = (axis == 0 ? _preferredWidth : _preferredHeight);
            float max = (axis == 0 ? _maxWidth : _maxHeight);

            float newSize;
            
            if (fitting == FitMode.MinSize)
                newSize = LayoutUtility.GetMinSize(m_Rect, axis);
            else
                newSize = pref >= 0 ? pref : LayoutUtility.GetPreferredSize(m_Rect, axis);
            
            if(axis == 0)
            {
                // Clamping to min and max applies only when the axis is not scaled. Example: a
                // measured 400 with min 100 and max 300 becomes 300. With a scale flag set, the
                // size keeps the full content size and the scale shrinks it instead.
                if (!scaleToFitParentWidth && !scaleToFitWidth && min != -1)
                {
                    newSize = Mathf.Max(newSize, min);
                }
            }
            else
            {
                if (!scaleToFitParentHeight && !scaleToFitHeight && min != -1)
                {
                    newSize = Mathf.Max(newSize, min);
                }
            }

            if(axis == 0)
            {
                if (!scaleToFitParentWidth && !scaleToFitWidth && max != -1 )
                {
                    newSize = Mathf.Min(newSize, max);
                }
            }
            else
            {
                if (!scaleToFitParentHeight && !scaleToFitHeight && max != -1 )
                {
                    newSize = Mathf.Min(newSize, max);
                }
            }

            float newScale;
            
            if(axis == 0)
            {
                if(scaleToFitParentWidth)
                {
                    //minparent, maxparent
                    if(rectTransform.parent != null && rectTransform.parent as RectTransform != null)
                    {
                        // Target width is the parent's width minus LayoutGroup horizontal padding,
                        // clamped to max and then to min, so min wins when it is larger. Example:
                        // parent 500, padding 20, max 400 gives 400. Content 800 then gets scale
                        // 0.5.
                        float parentWidth = (rectTransform.parent as RectTransform).rect.width;
                        if(rectTransform.parent.gameObject.GetComponent<LayoutGroup>() != null)
                            parentWidth -= rectTransform.parent.gameObject.GetComponent<LayoutGroup>().padding.horizontal;
                        parentWidth = Mathf.Min(parentWidth, max != -1 ? max : parentWidth);
                        parentWidth = Mathf.Max(parentWidth, min != -1 ? min : parentWidth);
                        // The scale only ever shrinks. Content at or below the target, or a size
                        // of zero, keeps scale 1 and avoids dividing by zero.
                        if(newSize > 0 && newSize > parentWidth)
                            newScale = parentWidth / newSize;
                        else 
                            newScale = 1;
                    }
                    else 
                    {
                        newScale = 1;
                    }
                }
                else if(scaleToFitWidth)
                {
                    // Example: maxWidth 300 and content 600 give scale 0.5. With no max set, the
                    // scale stays 1.
                    if(max != -1 && newSize > 0 && newSize > max )
                        newScale = max / newSize;
                    else 
                        newScale = 1;
                }
                else 
                {
                    // Without a scale flag, the scale is 1 on both branches. The value is used
                    // only by the alignment step below.
                    if(max == -1)
                        newScale = 1;
                    else 
                        newScale = 1;
                }
            }
            else
            {
                if(scaleToFitParentHeight)
                {
                    //minparent, maxparent
                    if(rectTransform.parent != null && rectTransform.parent as RectTransform != null)
                    {
                        // Same as the width case, but uses the parent's height and vertical
                        // padding.
                        float parentHeight = (rectTransform.parent as RectTransform).rect.height;
                        if(rectTransform.parent.gameObject.GetComponent<LayoutGroup>() != null)
                            parentHeight -= rectTransform.parent.gameObject.GetComponent<LayoutGroup>().padding.vertical;
                        parentHeight = Mathf.Min(parentHeight, max != -1 ? max : parentHeight);
                        parentHeight = Mathf.Max(parentHeight, min != -1 ? min : parentHeight);
                        if(newSize > 0 && newSize > parentHeight)
                            newScale = parentHeight / newSize;
                        else 
                            newScale = 1;
                    }
                    else 
                    {
                        newScale = 1;
                    }
                }
                else if(scaleToFitHeight)
                {
                    if(max != -1 && newSize > 0 && newSize > max )
                        newScale = max / newSize;
                    else 
                        newScale = 1;
                }
                else 
                {
                    if(max == -1)
                        newScale = 1;
                    else 
                        newScale = 1;
                }
            }

                if(axis == 0 )
                {
                    //width
                    if(scaleToFitParentWidth || _scaleToFitWidth)
                    {
                        // The scale is uniform on all three axes. The size is still set to the
                        // unscaled content size, so the visible width is newSize times the scale.
                        m_Tracker.Add(this, rectTransform, (DrivenTransformProperties.ScaleX | DrivenTransformProperties.ScaleY | DrivenTransformProperties.ScaleZ));
                        rectTransform.localScale = new Vector3(newScale, newScale, newScale);
                        rectTransform.SetSizeWithCurrentAnchors((RectTransform.Axis)axis, newSize );
                    }
                    else
                    {
                        rectTransform.SetSizeWithCurrentAnchors((RectTransform.Axis)axis, newSize );
                    }
                }
                else
                {
                    //height
                    if(scaleToFitParentHeight || _scaleToFitHeight)
                    {
                        // When width scaling is also on, the smaller of the two scales wins, so
                        // both axes fit. localScale.x holds the value from this rebuild's
                        // horizontal pass.
                        if(scaleToFitParentWidth || _scaleToFitWidth)
                        {
                            newScale = Mathf.Min(newScale, rectTransform.localScale.x);    
                        }
                        // Adding to a tracker already holding the horizontal pass's entries keeps
                        // both axes driven until the next SetLayoutHorizontal clears it.
                        m_Tracker.Add(this, rectTransform, (DrivenTransformProperties.ScaleX | DrivenTransformProperties.ScaleY | DrivenTransformProperties.ScaleZ));
                        rectTransform.localScale = new Vector3(newScale, newScale, newScale);
                        rectTransform.SetSizeWithCurrentAnchors((RectTransform.Axis)axis, newSize );
                    }
                    else
                    {
                        rectTransform.SetSizeWithCurrentAnchors((RectTransform.Axis)axis, newSize );
                    }
                }

            // This step runs in both passes. The vertical pass writes last, so its newScale sets
            // the final position on both axes.
            if(_useChildAlignment)
            {
                // The sums give the pivot's offset from the parent's top-left corner. x grows to
                // the right and y grows downward as negative values, which matches
                // anchoredPosition when the anchor point sits at that corner. With no parent, the
                // position becomes zero.
                Vector2 anchoredPositionAdjustment = new Vector2(0, 0);
                if(rectTransform.parent != null)
                {
                    RectTransform parentRectTransform = rectTransform.parent as RectTransform;
                    if(childAlignment == TextAnchor.LowerLeft || childAlignment == TextAnchor.MiddleLeft || childAlignment == TextAnchor.UpperLeft)
                    {
                        anchoredPositionAdjustment.x += 0;
                        if(rectTransform.parent.gameObject.GetComponent<LayoutGroup>() != null)
                            anchoredPositionAdjustment.x += rectTransform.parent.gameObject.GetComponent<LayoutGroup>().padding.left;
                    }
                    else if(childAlignment == TextAnchor.LowerCenter || childAlignment == TextAnchor.MiddleCenter || childAlignment == TextAnchor.UpperCenter)
                    {
                        // Centres the scaled width in the parent. Unlike the left and right cases,
                        // this ignores padding.
                        anchoredPositionAdjustment.x += (parentRectTransform.rect.width - (rectTransform.rect.width * newScale) )*0.5f;
                    }
                    else if(childAlignment == TextAnchor.LowerRight || childAlignment == TextAnchor.MiddleRight || childAlignment == TextAnchor.UpperRight)
                    {
                        anchoredPositionAdjustment.x += parentRectTransform.rect.width - (rectTransform.rect.width * newScale);
                        if(rectTransform.parent.gameObject.GetComponent<LayoutGroup>() != null)
                            anchoredPositionAdjustment.x -= rectTransform.parent.gameObject.GetComponent<LayoutGroup>().padding.right;
                    }
                    // Moves from the rect's left edge to its pivot. Example: parent 500 wide,
                    // child 200 wide, scale 1, pivot 0.5 centred gives 150+100=250.
                    anchoredPositionAdjustment.x += (rectTransform.rect.width * newScale) * rectTransform.pivot.x;

                    if(childAlignment == TextAnchor.LowerCenter || childAlignment == TextAnchor.LowerLeft || childAlignment == TextAnchor.LowerRight)
                    {
                        // Lower alignment drops the top edge by the spare height, and bottom
                        // padding raises it again.
                        anchoredPositionAdjustment.y -= (parentRectTransform.rect.height - (rectTransform.rect.height * newScale));
                        if(rectTransform.parent.gameObject.GetComponent<LayoutGroup>() != null)
                            anchoredPositionAdjustment.y += rectTransform.parent.gameObject.GetComponent<LayoutGroup>().padding.bottom;
                    }
                    else if(childAlignment == TextAnchor.MiddleCenter || childAlignment == TextAnchor.MiddleLeft || childAlignment == TextAnchor.MiddleRight)
                    {
                        anchoredPositionAdjustment.y -= (parentRectTransform.rect.height - (rectTransform.rect.height * newScale)) * 0.5f;
                    }
                    else if(childAlignment == TextAnchor.UpperCenter || childAlignment == TextAnchor.UpperLeft || childAlignment == TextAnchor.UpperRight)
                    {
                        anchoredPositionAdjustment.y += 0;
                        if(rectTransform.parent.gameObject.GetComponent<LayoutGroup>() != null)
                            anchoredPositionAdjustment.y -= rectTransform.parent.gameObject.GetComponent<LayoutGroup>().padding.top;
                    }
                    // Moves from the rect's top edge down to its pivot. Example: parent 400 high,
                    // child 100 high, scale 1, pivot 0.5, middle alignment gives -150-50=-200.
                    anchoredPositionAdjustment.y -= (rectTransform.rect.height * newScale) * (1 - rectTransform.pivot.y);

                }
                // Drives the position only when alignment is in use. Otherwise the anchored
                // position is left to the user.
                m_Tracker.Add(this, rectTransform, (DrivenTransformProperties.AnchoredPositionX | DrivenTransformProperties.AnchoredPositionY));
                rectTransform.anchoredPosition = anchoredPositionAdjustment;
            }
        }

        public override void SetLayoutHorizontal()
        {
            // Clearing here and not in the vertical pass lets the horizontal entries and the
            // vertical entries build up together within one rebuild.
            m_Tracker.Clear();
            HandleSelfFittingAlongAxis(0);
        }

        public override void SetLayoutVertical()
        {
            HandleSelfFittingAlongAxis(1);
        }
    }
}
