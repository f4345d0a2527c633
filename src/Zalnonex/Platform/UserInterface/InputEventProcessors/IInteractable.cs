/*
 * Exposes a read-only interactable flag and a settable enabled flag.
 */
namespace Zalnonex.Platform.UserInterface.InputEventProcessors
{
    public interface IInteractable
    {
        bool interactable { get; }
        bool enabled { get; set; }
    }
}
