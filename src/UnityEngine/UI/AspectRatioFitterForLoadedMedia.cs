/*
 * Keeps a UI element's RectTransform at a fixed width-to-height ratio, either by deriving one side
 * from the other or by fitting inside or covering its parent. Each property setter, enable, parent
 * change and size change runs UpdateRect right away, which recomputes the size and marks the
 * properties it writes as driven; the empty layout callbacks play no part. Whether a parent exists
 * is cached on enable and on parent change, and Start disables the component once if its canvas
 * setup or its mode cannot work.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using System;

namespace UnityEngine.UI
{
    [ExecuteAlways]
    [RequireComponent(typeof (RectTransform))]
    [DisallowMultipleComponent]
    public class AspectRatioFitterForLoadedMedia : UIBehaviour, ILayoutSelfController
    {
        // Maintain Position
        [SerializeField]
        private bool _maintainPosition;
        /// <summary>
        /// Decides whether FitInParent and EnvelopeParent also force anchoredPosition to zero, or
        /// leave the position free for the user to set.
        /// </summary>
        public bool maintainPosition
        { 
            get { return _maintainPosition; }

            set
            {
                if (SetPropertyUtility.SetStruct(ref _maintainPosition, value))
                {
                    SetDirty();
                }
            }
        }

        /// <summary>
        /// UpdateRect has no case for None, so this mode only clears the tracker and leaves the
        /// current size alone.
        /// </summary>
        public enum AspectMode
        {
            None,
            WidthControlsHeight,
            HeightControlsWidth,
            FitInParent,
            EnvelopeParent
        }

        [SerializeField]
        private AspectMode m_AspectMode = AspectMode.None;

        /// <summary>
        /// Width divided by height. HeightControlsWidth multiplies the height by it, and
        /// WidthControlsHeight divides the width by it.
        /// </summary>
        [SerializeField]
        private float m_AspectRatio = 1;

        public AspectMode aspectMode { get { return m_AspectMode;  } set { if (SetPropertyUtility.SetStruct(ref m_AspectMode, value)) SetDirty(); } }

        public float aspectRatio { get { return m_AspectRatio;  } set { if (SetPropertyUtility.SetStruct(ref m_AspectRatio, value)) SetDirty(); } }

        [NonSerialized]
        private RectTransform m_Rect;

        /// <summary>
        /// Looks up the RectTransform once and caches it. RequireComponent makes sure one is
        /// present.
        /// </summary>
        private RectTransform rectTransform
        {
            get
            {
                if (m_Rect == null)
                    m_Rect = GetComponent<RectTransform>();
                return m_Rect;
            }
        }

        private bool m_DelayedSetDirty = false;

        /// <summary>
        /// Read through DoesParentExists and refreshed only in OnEnable and
        /// OnTransformParentChanged, so UpdateRect and IsAspectModeValid see the state as of the
        /// last of those calls.
        /// </summary>
        private bool m_DoesParentExist = false;

        /// <summary>
        /// Marks the properties this component writes as driven, so the inspector locks them.
        /// Clearing it releases them.
        /// </summary>
        private DrivenRectTransformTracker m_Tracker;

        protected AspectRatioFitterForLoadedMedia() {}
        
        protected override void OnEnable()
        {
            base.OnEnable();
            // The flag is refreshed before SetDirty, so the fit that follows sees the current
            // parent.
            m_DoesParentExist = rectTransform.parent ? true : false;
            SetDirty();
        }

        protected override void Start()
        {
            base.Start();

            // Turns the component off once at startup in two cases: it sits on a root canvas that
            // is not world space, or a parent-based mode has no parent.
            if (!IsComponentValidOnObject() || !IsAspectModeValid())
            {
                enabled = false;
            }
        }

        protected override void OnDisable()
        {
            // Releases the driven properties, then asks for a rebuild so other layout code can
            // take the rect back.
            m_Tracker.Clear();
            LayoutRebuilder.MarkLayoutForRebuild(rectTransform);
            base.OnDisable();
        }

        protected override void OnTransformParentChanged()
        {
            base.OnTransformParentChanged();
            m_DoesParentExist = rectTransform.parent ? true : false;
            SetDirty();
        }

        protected virtual void Update()
        {
            if (m_DelayedSetDirty)
            {
                m_DelayedSetDirty = false;
                SetDirty();
            }
        }

        /// <summary>
        /// A parent resize changes the size of a rect with stretched anchors, so Fit and Envelope
        /// recompute through this callback.
        /// </summary>
        protected override void OnRectTransformDimensionsChange()
        {
            UpdateRect();
        }

        private void UpdateRect()
        {
            if (!IsActive() || !IsComponentValidOnObject())
                return;

            // Clearing before re-adding means that switching modes releases properties the old
            // mode drove and the new one does not.
            m_Tracker.Clear();

            switch (m_AspectMode)
            {
                case AspectMode.HeightControlsWidth:
                {
                    m_Tracker.Add(this, rectTransform, DrivenTransformProperties.SizeDeltaX);
                    // Example: height 200 and ratio 1.5 give width 300.
                    rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, rectTransform.rect.height * m_AspectRatio);
                    break;
                }
                case AspectMode.WidthControlsHeight:
                {
                    m_Tracker.Add(this, rectTransform, DrivenTransformProperties.SizeDeltaY);
                    // Example: width 300 and ratio 1.5 give height 200.
                    rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, rectTransform.rect.width / m_AspectRatio);
                    break;
                }
                case AspectMode.FitInParent:
                case AspectMode.EnvelopeParent:
                {
                    if (DoesParentExists())
                    {
                        // Drives the anchors and both size-delta axes. It drives the anchored
                        // position as well, unless maintainPosition is set.
                        m_Tracker.Add(this, rectTransform,
                            DrivenTransformProperties.Anchors | (_maintainPosition ? DrivenTransformProperties.None : DrivenTransformProperties.AnchoredPosition)
                            | DrivenTransformProperties.SizeDeltaX | DrivenTransformProperties.SizeDeltaY);
                        rectTransform.anchorMin = Vector2.zero;
                        rectTransform.anchorMax = Vector2.one;
                        if(!_maintainPosition)
                            rectTransform.anchoredPosition = Vector2.zero;

                        // Anchors stretch over the parent, so a zero delta on an axis means that
                        // axis takes the parent's full size.
                        Vector2 sizeDelta = Vector2.zero;
                        Vector2 parentSize = GetParentSize();
                        // Parent 400x300, ratio 2. Since 300*2=600 is not below 400, the left side
                        // is false. FitInParent makes the XOR true, so the height becomes
                        // 400/2=200 (delta -100) and the result is 400x200 inside the parent.
                        // EnvelopeParent makes the XOR false, so the width becomes 300*2=600
                        // (delta +200) and the result is 600x300, covering the parent.
                        if ((parentSize.y * aspectRatio < parentSize.x) ^ (m_AspectMode == AspectMode.FitInParent))
                        {
                            sizeDelta.y = GetSizeDeltaToProduceSize(parentSize.x / aspectRatio, 1);
                        }
                        else
                        {
                            sizeDelta.x = GetSizeDeltaToProduceSize(parentSize.y * aspectRatio, 0);
                        }
                        rectTransform.sizeDelta = sizeDelta;
                    }   
                    break;
                }
            }
        }

        /// <summary>
        /// Stretched size equals parent size times the anchor span plus sizeDelta. This solves that
        /// equation for the delta. The anchors were just set to 0..1, so the result is size minus
        /// parent size.
        /// </summary>
        private float GetSizeDeltaToProduceSize(float size, int axis)
        {
            return size - GetParentSize()[axis] * (rectTransform.anchorMax[axis] - rectTransform.anchorMin[axis]);
        }

        /// <summary>
        /// Returns zero when the parent is missing or is a plain Transform. The fit math then
        /// produces deltas equal to the target size.
        /// </summary>
        private Vector2 GetParentSize()
        {
            RectTransform parent = rectTransform.parent as RectTransform;
            if (!parent)
                return Vector2.zero;
            return parent.rect.size;
        }

        /// <summary>
        /// Both layout callbacks do nothing. Sizing happens in UpdateRect, which runs outside the
        /// layout rebuild.
        /// </summary>
        public virtual void SetLayoutHorizontal() {}

        public virtual void SetLayoutVertical() {}

        protected void SetDirty()
        {
            UpdateRect();
        }

        /// <summary>
        /// Returns false only when this same GameObject has a Canvas that is the root canvas and is
        /// not rendered in world space.
        /// </summary>
        public bool IsComponentValidOnObject()
        {
            Canvas comp = gameObject.GetComponent<Canvas>();
            if (comp && comp.isRootCanvas && comp.renderMode != RenderMode.WorldSpace)
            {
                return false;
            }
            
            return true;
        }

        /// <summary>
        /// Returns false only for FitInParent or EnvelopeParent while the cached flag says there is
        /// no parent.
        /// </summary>
        public bool IsAspectModeValid()
        {
            if (!DoesParentExists())
                if (aspectMode == AspectMode.EnvelopeParent || aspectMode == AspectMode.FitInParent)
                    return false;
            return true;
        }

        private bool DoesParentExists()
        {
            return m_DoesParentExist;
        }
    }
}
