/*
 * Reference size of 800 by 600, exactly half of BaseSize on each axis.
 */
namespace Zalnonex.Platform
{
  internal static class BaseSizeFlashPlatform
  {
    public const float width = 800f;
    public const float height = 600f;
  }
}
