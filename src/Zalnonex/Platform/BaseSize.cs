/*
 * Reference size of 1600 by 1200, its 4:3 aspect ratio, and a scale of 2.
 */
namespace Zalnonex.Platform
{
  internal static class BaseSize
  {
    public const float width = 1600f;
    public const float height = 1200f;
    public const float aspectRatio = width / height;
    public const float scale = 2f;
  }
}
