using Garvovex.Reporting.Reports.Tree.Content;

namespace Engine.Reporting.Legacy.DataAdapters
{
    /// <summary>
    /// A cursor over dataset steps, under which other cursors bind.
    /// </summary>
    internal interface ISpecializedDataDatasetCursor : ISpecializedDataCursor
    {
        IContentNode[] GetCursorNodes();
    }
}
