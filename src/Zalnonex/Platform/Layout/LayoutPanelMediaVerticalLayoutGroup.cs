using UnityEngine;

namespace Zalnonex.Platform.Layout
{
  /// <summary>
  /// Lays out the media of a media panel in a column; with childForceExpandHeight the spare height is shared
  /// out between the items.
  /// </summary>
  public class LayoutPanelMediaVerticalLayoutGroup : LayoutPanelMediaLayoutGroup
  {
    [SerializeField] private float m_Spacing = 0;
    [SerializeField] private bool m_ChildForceExpandHeight = true;

    public float spacing { get { return m_Spacing; } set { SetProperty(ref m_Spacing, value); } }
    public bool childForceExpandHeight { get { return m_ChildForceExpandHeight; } set { SetProperty(ref m_ChildForceExpandHeight, value); } }

    protected override int lineAxis => 1;
    protected override float lineSpacing => spacing;
    protected override bool expandLine => childForceExpandHeight;
  }
}
