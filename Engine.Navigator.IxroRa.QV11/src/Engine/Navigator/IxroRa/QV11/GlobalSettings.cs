namespace Engine.Navigator.IxroRa.QV11
{
    /// <summary>
    /// Settings shared by every document the adapter opens.
    /// </summary>
    internal static class GlobalSettings
    {
        /// <summary>The font field values are drawn with: black text (RGB 0).</summary>
        public static readonly FontSettings DefaultFont = new FontSettings(0);

        internal sealed class FontSettings
        {
            public FontSettings(int color)
            {
                Color = color;
            }

            /// <summary>The text colour as RGB.</summary>
            public int Color { get; }
        }
    }
}
