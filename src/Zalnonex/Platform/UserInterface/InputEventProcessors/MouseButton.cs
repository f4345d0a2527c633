/*
 * Mouse buttons numbered from Left at 0, then Middle 1, Right 2.
 */
namespace Zalnonex.Platform.UserInterface.InputEventProcessors
{
    public enum MouseButton
    {
        Left = 0,
        Middle,
        Right
    }
}
