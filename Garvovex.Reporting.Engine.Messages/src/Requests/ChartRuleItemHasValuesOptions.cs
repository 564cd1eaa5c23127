namespace Garvovex.Reporting.Engine.Messages.Requests
{
    public enum ChartRuleItemHasValuesOptions
    {
        /// <summary>
        /// The values are explicit, so they stay stable on the wire.
        /// </summary>
        HasNoValues = 0,
        HasValues = 1,

        // Other names callers use for the same options.
        NoValues = HasNoValues,
        WithValue = HasValues
    }
}
