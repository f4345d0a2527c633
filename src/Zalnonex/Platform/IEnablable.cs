/*
 * Declares one call that turns on an object's interactivity.
 */
namespace Zalnonex.Platform
{
  public interface IEnablable
  {
    void EnableInteractivity();
  }
}
