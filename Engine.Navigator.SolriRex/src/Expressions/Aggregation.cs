namespace Engine.Navigator.SolriRex.Expressions
{
    /// <summary>
    /// Aggregation functions by the name written in formulas.
    /// </summary>
    public sealed class Aggregation
    {
        /// <summary>
        /// Takes a field's value as it stands, without aggregating over several values.
        /// </summary>
        public static readonly Aggregation NO_AGGR = new Aggregation("Only");

        private Aggregation(string argName)
        {
            ArgName = argName;
        }

        public string ArgName { get; }
    }
}
