namespace Garvovex.Printing
{
    public partial class UnappliedFilterResponse
    {
        /// <summary>
        /// Milliseconds spent before the filter was given up.
        /// </summary>
        public int ExecutionTime { get; set; }
    }
}
