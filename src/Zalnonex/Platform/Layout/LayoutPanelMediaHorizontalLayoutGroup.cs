using UnityEngine;

namespace Zalnonex.Platform.Layout
{
  /// <summary>
  /// Lays out the media of a media panel in a row.
  /// </summary>
  public class LayoutPanelMediaHorizontalLayoutGroup : LayoutPanelMediaLayoutGroup
  {
    [SerializeField] private float m_Spacing = 0;

    public float spacing { get { return m_Spacing; } set { SetProperty(ref m_Spacing, value); } }

    protected override int lineAxis => 0;
    protected override float lineSpacing => spacing;
  }
}
