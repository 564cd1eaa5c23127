namespace Garvovex.Reporting.Engine.Messages
{
    /// <summary>
    /// The values start at 0 for Text, so renumbering changes any stored data.
    /// </summary>
    public enum ColumnType
    {
        Text,
        Double,    
        Datetime,
        Unknown,
        Dimension,
        Measure,
        MasterMeasure,

        // Other names callers use for the same kinds.
        String = Text,
        Numeric = Double,
        DateTime = Datetime,
        Undefined = Unknown
    }
}
