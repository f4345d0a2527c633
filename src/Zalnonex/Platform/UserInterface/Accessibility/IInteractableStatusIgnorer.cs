/*
 * A marker interface with no members, so implementing it only affects type checks.
 */
namespace Zalnonex.Platform.UserInterface.Accessibility
{
  public interface IInteractableStatusIgnorer
  {
  }
}
