namespace Engine.Navigator.IxroRa.QV1210.Cache.Definitions
{
    /// <summary>
    /// Specifies the type of a CondEx() condition.
    /// </summary>
    public enum CondExDefTypeEnum : short
    {
        /// <summary>
        /// Values run 0, 1, 2 in declaration order, so reordering members changes the stored short
        /// codes.
        /// </summary>
        COND_EX_FALSE,
        COND_EX_TRUE,
        COND_EX_COND,
    }
}
