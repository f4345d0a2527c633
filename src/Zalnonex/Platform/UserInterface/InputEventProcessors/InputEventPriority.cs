/*
 * Input event priority levels, spaced 10000 apart from NORMAL at 0.
 */
namespace Zalnonex.Platform.UserInterface.InputEventProcessors
{
    public enum InputEventPriority
    {
        NORMAL = 0,
        GLOBAL_ACCESSIBLE = 10000,
        GLOBAL_KEYBOARD_NAVIGATION = 20000
    }
}
