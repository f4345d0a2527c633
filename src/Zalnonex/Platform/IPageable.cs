/*
 * Declares forward and back navigation, each call returning a bool.
 */
namespace Zalnonex.Platform
{
  public interface IPageable
  {
    bool NavigateForward();
    bool NavigateBack();
  }
}
