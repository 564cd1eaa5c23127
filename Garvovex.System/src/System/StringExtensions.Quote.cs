namespace System
{
    public static class StringQuoteExtensions
    {
        /// <summary>
        /// Encloses the text in the quote character, doubling that character inside it.
        /// </summary>
        public static string Quote(this string @this, char quote)
        {
            return Quote(@this, quote, quote, quote, true, null, true);
        }

        /// <summary>
        /// Puts the escape character before every closing quote, every character of
        /// otherCharsToEscape and, when escapeEscapeChar is set, every escape character in the
        /// text; with enclose set the result is wrapped in the opening and closing quotes.
        /// </summary>
        public static string Quote(this string @this, char openingQuote, char closingQuote, char escapeChar, bool escapeEscapeChar, char[] otherCharsToEscape, bool enclose)
        {
            if (@this == null) throw new ArgumentNullException(nameof(@this));
            var builder = new Text.StringBuilder(@this.Length + 2);
            if (enclose) builder.Append(openingQuote);
            foreach (var c in @this)
            {
                if (c == closingQuote || (escapeEscapeChar && c == escapeChar) || (otherCharsToEscape != null && Array.IndexOf(otherCharsToEscape, c) >= 0))
                    builder.Append(escapeChar);
                builder.Append(c);
            }
            if (enclose) builder.Append(closingQuote);
            return builder.ToString();
        }
    }
}
