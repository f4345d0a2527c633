namespace Zalnonex.Platform.TextField
{
    /// <summary>
    /// Where the text of a TextFieldBase sits across its box.
    /// </summary>
    public enum TextFieldHorizontalAlign
    {
        Left,
        Center,
        Right
    }
}
