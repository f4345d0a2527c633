/*
 * Reports a preferred width and height that reach the farthest edge of the object's direct
 * RectTransform children, measured from the parent's anchored origin, so a parent layout can size
 * the object to hold them. Only the preferred sizes are computed; min and flexible stay at -1,
 * which LayoutUtility treats as unset.
 */
namespace UnityEngine.UI
{
    /// <summary>
    /// Layout element that gets it's preferred size from children
    /// </summary>
    [ExecuteInEditMode]
    [RequireComponent(typeof(RectTransform))]
    public class LayoutElementContentSizeFitter : MonoBehaviour, ILayoutElement
    {
        public void CalculateLayoutInputHorizontal()
        {
            CalculateLayoutInput(0);
        }

        public void CalculateLayoutInputVertical()
        {
            CalculateLayoutInput(1);
        }

        /// <summary>
        /// Width is the largest anchoredPosition.x plus preferred width among the children,
        /// starting from 0. Height does the same with y negated, so children placed below the
        /// origin count positively. Example: a child at (30, -40) with preferred size 100 by 20
        /// gives width 130 and height 60. The results never fall below 0, and enumerating the
        /// transform includes inactive children.
        /// </summary>
        private void CalculateLayoutInput(int axis)
        {
            var root = gameObject;
            if (root != null)
            {
                if (axis == 0)
                {
                    var min_position = 0f;
                    var max_position = 0f;

                    foreach (Transform child in root.transform)
                    {
                        if (child is RectTransform rect_child)
                        {
                            var position = rect_child.anchoredPosition[axis];
                            min_position = Mathf.Min(min_position, position);
                            max_position = Mathf.Max(max_position, position + LayoutUtility.GetPreferredSize(rect_child, axis));
                        }
                    }

                    _preferredWidth = max_position;
                }
                else
                {
                    var min_position = 0f;
                    var max_position = 0f;

                    foreach (Transform child in root.transform)
                    {
                        if (child is RectTransform rect_child)
                        {
                            var distance = 0f;
                            var position = -rect_child.anchoredPosition[axis] + distance;
                            min_position = Mathf.Min(min_position, position);
                            max_position = Mathf.Max(max_position, position + LayoutUtility.GetPreferredSize(rect_child, axis));
                        }
                    }

                    _preferredHeight = max_position;
                }
            }
        }

        /// <summary>
        /// All start at -1; only the two preferred values are ever assigned.
        /// </summary>
        private float _minWidth = -1;
        private float _minHeight = -1;
        private float _preferredWidth = -1;
        private float _preferredHeight = -1;
        private float _flexibleWidth = -1;
        private float _flexibleHeight = -1;
        private int _layoutPriority;

        public float minWidth { get { return _minWidth; } }
        public float minHeight { get { return _minHeight; } }
        public float preferredWidth { get { return _preferredWidth; } }
        public float preferredHeight { get { return _preferredHeight; } }
        public float flexibleWidth { get { return _flexibleWidth; } }
        public float flexibleHeight { get { return _flexibleHeight; } }

        /// <summary>
        /// Stays 0 unless set, so an element of higher priority on the same object overrides these
        /// values.
        /// </summary>
        public int layoutPriority
        {
            get { return _layoutPriority; }
            set { _layoutPriority = value; }
        }
    }
}
