namespace Garvovex.Printing.Filters
{
    /// <summary>
    /// Kind of a filter value. Text and Number are selected as they are; Formula is an expression
    /// the engine evaluates to find the values; SetValue is a set expression applied as written.
    /// String and Numeric are the other names callers use for Text and Number.
    /// </summary>
    public enum FilterFieldValueType
    {
        Text = 0,
        Number = 1,
        Formula = 2,
        SetValue = 3,

        String = Text,
        Numeric = Number
    }
}
