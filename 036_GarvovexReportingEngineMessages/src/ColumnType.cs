namespace Garvovex.Reporting.Engine.Messages
{
    /// <summary>
    /// The values start at 0 for Text, so renumbering changes any stored data.
    /// </summary>
    public enum ColumnType
    {
        Text,
        Double,    
        Datetime
    }
}
