namespace Engine.Reporting.Legacy.DataAdapters
{
    /// <summary>
    /// A specialized adapter that serves a data object of the given type.
    /// </summary>
    internal interface ISpecializedDataService<out TDataObj> where TDataObj : DataObj
    {
    }
}
