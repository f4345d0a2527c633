using UnityEngine;
using UnityEngine.UI;
using Zalnonex.Platform.Extensions;

namespace Zalnonex.Platform.PageContentObjects
{
    /// <summary>
    /// Holds the place of a LoadedMedia in the layout while the media is shown elsewhere (in the zoom window): it takes the size the media would take.
    /// </summary>
    public class LoadedMediaDummy : MonoBehaviour, ILayoutElement, ISizeLimited
    {
        private LoadedMedia _loadedMediaToMatch;

        public LoadedMedia loadedMediaToMatch
        {
            set { _loadedMediaToMatch = value; }
        }

        public Vector2 maxSize
        {
            get { return _loadedMediaToMatch != null ? _loadedMediaToMatch.maxSize : Vector2.zero; }
        }

        public float aspectRatio
        {
            get { return _loadedMediaToMatch != null ? _loadedMediaToMatch.aspectRatio : 1f; }
        }

        private void Awake()
        {
            gameObject.AddOrGetComponent<RectTransform>();
        }

        public void CalculateLayoutInputHorizontal()
        {
        }

        public void CalculateLayoutInputVertical()
        {
        }

        public float minWidth => 0f;

        public float preferredWidth => maxSize.x;

        public float flexibleWidth => -1f;

        public float minHeight => 0f;

        public float preferredHeight => maxSize.y;

        public float flexibleHeight => -1f;

        public int layoutPriority => 1;
    }
}
