namespace JaldaRex.Reporting
{
    /// <summary>
    /// The short forms the apps call on reporting objects: As, Is and Supports ask for a reporting
    /// interface the way UnknownAs, UnknownIs and UnknownSupports do.
    /// </summary>
    public static class ReportingObjectExtensions
    {
        public static T As<T>(this object @this) where T : class
        {
            return @this.UnknownAs<T>();
        }

        public static bool Is<T>(this object @this) where T : class
        {
            return @this.UnknownIs<T>();
        }

        public static bool Supports<T>(this object @this, out T implementingObject) where T : class
        {
            return @this.UnknownSupports(out implementingObject);
        }
    }
}
