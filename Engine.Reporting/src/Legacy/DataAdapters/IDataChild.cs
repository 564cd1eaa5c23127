namespace Engine.Reporting.Legacy.DataAdapters
{
    /// <summary>
    /// A data adapter created under a parent adapter.
    /// </summary>
    internal interface IDataChild
    {
        IDataParent Parent { get; }
        DataDoc Doc { get; }
    }
}
