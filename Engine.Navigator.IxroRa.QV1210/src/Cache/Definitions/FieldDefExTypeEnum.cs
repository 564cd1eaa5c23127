namespace Engine.Navigator.IxroRa.QV1210.Cache.Definitions
{
    /// <summary>
    /// Specifies the type of a field definition. Note that it can also indicate an expression (chart), a variable or a drill-down-, or cyclic group.
    /// Implements <see cref="IIxroRaFieldDef.Type"/>.
    /// </summary>
    public enum FieldDefExTypeEnum : short
    {
        /// <summary>
        /// Implicit values 0 to 5 line up with DimensionKind NotPresent through Expression, which
        /// have the same numbers.
        /// </summary>
        NOT_PRESENT, PRESENT, IS_CYCLIC_GROUP, IS_DRILL_GROUP, IS_VAR, IS_EXPR,
    }
}
