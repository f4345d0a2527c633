namespace Zalnonex.Platform.TextField
{
    /// <summary>
    /// Where the text of a TextFieldBase sits up and down its box.
    /// </summary>
    public enum TextFieldVerticalAlign
    {
        Top,
        Middle,
        Bottom,
        Baseline
    }
}
