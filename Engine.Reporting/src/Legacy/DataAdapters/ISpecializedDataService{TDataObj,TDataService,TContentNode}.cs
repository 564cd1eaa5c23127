namespace Engine.Reporting.Legacy.DataAdapters
{
    /// <summary>
    /// The service key under which a data object resolves the adapter that answers one reporting
    /// interface (TDataService) for one content node type.
    /// </summary>
    internal interface ISpecializedDataService<TDataObj, TDataService, TContentNode> : ISpecializedDataService<TDataObj>
        where TDataObj : DataObj where TDataService : class
    {
    }
}
