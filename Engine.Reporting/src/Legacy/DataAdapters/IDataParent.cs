namespace Engine.Reporting.Legacy.DataAdapters
{
    /// <summary>
    /// A data adapter that owns child data objects; every parent leads to its data document.
    /// </summary>
    internal interface IDataParent
    {
        DataDoc Doc { get; }
    }
}
