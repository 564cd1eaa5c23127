namespace Engine.Reporting.Legacy.DataAdapters
{
    /// <summary>
    /// A specialized cursor bound to its data object type and content node type.
    /// </summary>
    internal interface ISpecializedDataCursor<TDataObj, TContentNode> : ISpecializedDataCursor, ISpecializedDataEntity<TDataObj, TContentNode>
        where TDataObj : DataObj
    {
    }
}
