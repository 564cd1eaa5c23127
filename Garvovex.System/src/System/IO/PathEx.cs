namespace System.IO
{
    /// <summary>
    /// Path checks that System.IO.Path keeps to itself.
    /// </summary>
    public static class PathEx
    {
        /// <summary>
        /// True when the path is not null and has none of the characters invalid in paths; with
        /// checkAdditional, the wildcards '?' and '*' count as invalid too.
        /// </summary>
        public static bool HasValidPathChars(string path, bool checkAdditional)
        {
            if (path == null) return false;
            if (path.IndexOfAny(Path.GetInvalidPathChars()) >= 0) return false;
            return !checkAdditional || path.IndexOfAny(new[] { '?', '*' }) < 0;
        }
    }
}
