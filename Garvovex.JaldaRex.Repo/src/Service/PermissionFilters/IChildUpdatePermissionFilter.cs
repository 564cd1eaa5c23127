namespace Garvovex.JaldaRex.Repo.Service.PermissionFilters
{
    /// <typeparam name="T">The child type</typeparam>
    public interface IChildUpdatePermissionFilter<T>
    {
        /// <summary>
        /// Permission check on updating a child object.
        /// </summary>
        void CheckUpdate(T obj);
    }
}
