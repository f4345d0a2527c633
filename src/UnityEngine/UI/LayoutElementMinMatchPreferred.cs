/*
 * Sets its object's min width and/or height to that object's preferred size, so a layout group
 * cannot shrink it below what its content prefers. Each input pass asks LayoutUtility for the
 * combined preferred size and stores it as the min. Preferred and flexible stay at -1, so nothing
 * else is reported. Lifecycle events and changes to the match flags mark the layout for rebuild.
 */
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    [RequireComponent(typeof(RectTransform))]
    public class LayoutElementMinMatchPreferred : UIBehaviour, ILayoutElement
    {
        #region Layout Properties

        [SerializeField]
        private bool _matchWidth;

        [SerializeField]
        private bool _matchHeight;

        #endregion

        #region Layout Members

        private float _minWidth = -1;
        private float _minHeight = -1;
        private float _preferredWidth = -1;
        private float _preferredHeight = -1;
        private float _flexibleWidth = -1;
        private float _flexibleHeight = -1;

        #endregion

        protected LayoutElementMinMatchPreferred()
        { }

        protected override void OnEnable()
        {
            base.OnEnable();
            SetDirty();
        }

        protected override void OnTransformParentChanged()
        {
            SetDirty();
        }

        protected override void OnDisable()
        {
            SetDirty();
            base.OnDisable();
        }

        protected override void OnDidApplyAnimationProperties()
        {
            SetDirty();
        }

        protected override void OnBeforeTransformParentChanged()
        {
            SetDirty();
        }

        protected void SetDirty()
        {
            if (!IsActive())
                return;

            LayoutRebuilder.MarkLayoutForRebuild(transform as RectTransform);
        }

        #region Layout Properties Members

        public bool matchWidth { get { return _matchWidth; } set { if (_matchWidth != value) { _matchWidth = value; SetDirty(); } } }

        public bool matchHeight { get { return _matchHeight; } set { if (_matchHeight != value) { _matchHeight = value; SetDirty(); } } }

        #endregion

        #region ILayoutElement Members

        public void CalculateLayoutInputHorizontal()
        {
            if (_matchWidth)
            {
                // LayoutUtility's preferred width also takes min widths into account, so this
                // element's earlier minimum is hidden as -1 during the query; otherwise the stored
                // min would feed back into itself and could never shrink.
                float oldMinWidth = _minWidth;
                _minWidth = -1;
                float preferred = LayoutUtility.GetPreferredWidth(transform as RectTransform);
                // Restoring the old value first lets the property setter see whether the min
                // really changed and mark dirty only then.
                _minWidth = oldMinWidth;
                minWidth = preferred;
            }
            else
            {
                // With matching off, -1 withdraws the minimum.
                minWidth = -1;
            }
        }

        public void CalculateLayoutInputVertical()
        {
            if (_matchHeight)
            {
                float oldMinHeight = _minHeight;
                _minHeight = -1;
                float preferred = LayoutUtility.GetPreferredHeight(transform as RectTransform);
                _minHeight = oldMinHeight;
                minHeight = preferred;
            }
            else
            {
                minHeight = -1;
            }
        }

        public float minWidth { get { return _minWidth; } private set { if (SetPropertyUtility.SetStruct(ref _minWidth, value)) SetDirty(); } }

        public float minHeight { get { return _minHeight; } private set { if (SetPropertyUtility.SetStruct(ref _minHeight, value)) SetDirty(); } }

        public float preferredWidth { get { return _preferredWidth; } }

        public float preferredHeight { get { return _preferredHeight; } }

        public float flexibleWidth { get { return _flexibleWidth; } }

        public float flexibleHeight { get { return _flexibleHeight; } }

        /// <summary>
        /// Priority 1 lets this min win over lower-priority elements on the same object; elements
        /// of equal priority are combined by taking the maximum.
        /// </summary>
        public int layoutPriority { get { return 1; } }

        #endregion
    }
}
