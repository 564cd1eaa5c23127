namespace Engine.Navigator.SolriRex.Cache
{
    using Garvovex.Printing;
    
    /// <summary>
    /// Provides support for caching <see cref="IGarvovexArtifactsCache"/> object based on the connection string.
    /// </summary>
    public interface IGarvovexArtifactsCachePool
    {
        /// <summary>
        /// One artifacts cache per connection string, so different data sources never share
        /// artifacts.
        /// </summary>
        IGarvovexArtifactsCache GetOrAdd(ConnectionString connectionString);

        /// <summary>
        /// Passed by ref so the caller's reference can be cleared once the cache goes back to the
        /// pool.
        /// </summary>
        void Release(ref IGarvovexArtifactsCache cache);
    }
}
