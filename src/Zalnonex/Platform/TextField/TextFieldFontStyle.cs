namespace Zalnonex.Platform.TextField
{
    /// <summary>
    /// The font style of a TextFieldBase (the theme names them).
    /// </summary>
    public enum TextFieldFontStyle
    {
        Normal,
        Bold,
        Italic,
        Underline,
        Strikethrough,
        Subscript,
        Superscript,
        BoldItalic,
        BoldUnderline,
        ItalicUnderline,
        BoldItalicUnderline
    }
}
