namespace Engine.Navigator.IxroRa.QV1210.Cache.Definitions
{
    /// <summary>
    /// Specifies the type of a field attribute.
    /// </summary>
    public enum FieldAttributesTypeEnum : short
    {
        UNKNOWN,
        TEXT, REAL, DATE, TIME, TIMESTAMP, INTERVAL,
        /// <summary>
        /// UNKNOWN through INTERVAL take 0 to 6, INTEGER is pinned to 10, and FIX and MONEY follow
        /// as 11 and 12.
        /// </summary>
        INTEGER = 10, FIX, MONEY,
    }
}
