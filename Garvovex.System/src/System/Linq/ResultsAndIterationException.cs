namespace System.Linq
{
    /// <summary>
    /// The results gathered so far and the exception that ended the iteration, if any.
    /// </summary>
    internal sealed class ResultsAndIterationException<TResults, TException> where TException : Exception
    {
        public readonly TResults results;
        public readonly TException exception;

        public ResultsAndIterationException(TResults results, TException exception)
        {
            this.results = results;
            this.exception = exception;
        }
    }
}
