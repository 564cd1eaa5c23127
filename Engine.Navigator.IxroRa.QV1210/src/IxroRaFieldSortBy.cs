using System;

namespace Engine.Navigator.IxroRa.QV1210
{
    /// <summary>
    /// Specifies options that control the way field values are sorted.
    /// Implements: Document.GetSortMode()
    /// </summary>
    [Flags]
    public enum IxroRaFieldSortBy
    {
        /// <summary>
        /// Each sort option is a distinct bit, so options combine; Descending (16) can be added to
        /// any other, e.g. Text | Descending = 18.
        /// </summary>
        Numeric = 1,
        Text = 2,
        NaturalText = 4,
        LoadOrder = 8,
        Descending = 16,
    }
}
