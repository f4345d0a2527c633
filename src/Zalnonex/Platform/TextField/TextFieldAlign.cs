namespace Zalnonex.Platform.TextField
{
    /// <summary>
    /// How the lines of a TextFieldBase are aligned.
    /// </summary>
    public enum TextFieldAlign
    {
        Left,
        Center,
        Right,
        Justified
    }
}
