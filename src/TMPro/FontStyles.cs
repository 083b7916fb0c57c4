namespace TMPro
{
    /// <summary>
    /// Style attributes options.
    /// </summary>
    public enum FontStyles
    {
        /// <summary>
        /// Each style is its own bit, so styles combine with |. Normal is 0, meaning no bits are
        /// set.
        /// </summary>
        Normal      = 0x00,
        Bold        = 0x01,
        Italic      = 0x02,
        Underline   = 0x04,
        LowerCase   = 0x08,
        UpperCase   = 0x10,
        SmallCaps   = 0x20,
        Strikethrough = 0x40,
        Superscript = 0x80,
        Subscript   = 0x100,
        Highlight   = 0x200
    }

    /// <summary>
    /// Text font weights for normal and italic styles.
    /// </summary>
    public enum FontWeights
    {
        /// <summary>
        /// Weights step by 100 from 100 to 900, with Normal at 400 and Bold at 700.
        /// </summary>
        Thin = 100,
        ExtraLight = 200,
        Light = 300,
        Normal = 400,
        Medium = 500,
        SemiBold = 600,
        Bold = 700,
        Heavy = 800,
        Black = 900
    }
}
