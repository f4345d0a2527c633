namespace Zalnonex.Platform.Layout
{
  /// <summary>
  /// Title page layout: as the fullscreen page, the media panel fills the page and the text panel sits in the
  /// text safe area (the theme's title_page/text_safe_area) of the content rectangle.
  /// </summary>
  public class PageTitlePageLayoutGroup : PageFullscreenLayoutGroup
  {
  }
}
