/*
 * A single parameterless Dismiss method that implementers provide.
 */
namespace Zalnonex.Platform
{
  public interface IDismissable
  {
    void Dismiss();
  }
}
