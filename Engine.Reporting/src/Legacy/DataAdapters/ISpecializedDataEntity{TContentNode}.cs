using System;

namespace Engine.Reporting.Legacy.DataAdapters
{
    /// <summary>
    /// A specialized data adapter whose content nodes can be narrowed by the template settings.
    /// </summary>
    internal interface ISpecializedDataEntity<TContentNode> : ISpecializedDataEntity
    {
        void FilterNodesByContent(Predicate<TContentNode> predicate);
    }
}
