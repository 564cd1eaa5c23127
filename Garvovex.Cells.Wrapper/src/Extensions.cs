#region Using Directives


#endregion

namespace Garvovex.Cells.Wrapper
{
    /// <summary>
    ///     Class Extensions.
    /// </summary>
    public static class Extensions
    {
        #region Extended Methods

        /// <summary>
        ///     Converts objecttoasposerange.
        /// </summary>
        /// <param name="L">This list object.</param>
        /// <returns>AsposeRange.</returns>
        public static AsposeRange ToAsposeRange(this IWrappedListObject L)
        {
            // The sheet comes from the list object's DataRange, and the bounds are the list
            // object's own inclusive start and end.
            return new AsposeRange(L);
        }

        /// <summary>
        ///     Converts objecttoasposerange.
        /// </summary>
        /// <param name="R">This range.</param>
        /// <returns>AsposeRange.</returns>
        public static AsposeRange ToAsposeRange(this IWrappedRange R)
        {
            return new AsposeRange(R);
        }

        #endregion Extended Methods
    }
}
