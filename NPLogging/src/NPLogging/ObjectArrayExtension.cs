/*
 * Provides an in-place string substitution over an object array that touches only string elements.
 */
namespace NPLogging
{
    public static class ObjectArrayExtension
    {
        /// <summary>
        /// Replacement pairs are applied in order, each on the previous result. A pair is skipped
        /// when replacementStrings has no entry at its index, and the same array is returned. For
        /// example, {"a\nb", 5} with {"\n"}→{"↓"} becomes {"a↓b", 5}.
        /// </summary>
        public static object[] ReplaceInArray(this object[] source, string[] originalStrings, string[] replacementStrings)
        {
            if (source != null && source.Length > 0)
            {
                for (var i = 0; i < source.Length; i++)
                {
                    if (source[i] is string)
                    {
                        if (originalStrings != null && originalStrings.Length > 0)
                        {
                            for (int j = 0; j < originalStrings.Length; j++)
                            {
                                if (replacementStrings != null && replacementStrings.Length > j)
                                {
                                    source[i] = source[i].ToString().Replace(originalStrings[j], replacementStrings[j]);
                                }
                            }
                        }
                    }
                }
            }

            return source;
        }
    }
}
