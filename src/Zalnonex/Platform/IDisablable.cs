/*
 * Declares one call that turns off an object's interactivity.
 */
namespace Zalnonex.Platform
{
  public interface IDisablable
  {
    void DisableInteractivity();
  }
}
