namespace Garvovex.JaldaRex.Repo.Service.PermissionFilters
{
    /// <summary>
    /// A generic CRUD permission filter.
    /// </summary>
    public interface ICrudPermissionFilter<T> : IWhereSubQuery<T>
    {
        /// <summary>
        /// Each check is a void method, so a denial has to surface some other way, for example as
        /// an exception.
        /// </summary>
        void CheckRead(T obj);
        void CheckCreate(T obj);
        void CheckUpdate(T obj);
        void CheckDelete(T obj);
    }
}
