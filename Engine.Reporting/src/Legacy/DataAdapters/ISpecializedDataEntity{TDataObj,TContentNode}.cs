namespace Engine.Reporting.Legacy.DataAdapters
{
    /// <summary>
    /// A specialized data adapter bound to its data object type and content node type.
    /// </summary>
    internal interface ISpecializedDataEntity<TDataObj, TContentNode> : ISpecializedDataEntity<TContentNode>
        where TDataObj : DataObj
    {
    }
}
