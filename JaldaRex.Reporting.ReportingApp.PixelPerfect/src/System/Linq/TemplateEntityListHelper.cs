using System.Collections.Generic;

namespace System.Linq
{
    /// <summary>
    /// Walks a template entity list through its indexer, which reads entities by position.
    /// </summary>
    static class TemplateEntityListHelper
    {
        public static IEnumerable<TResult> OfType<TResult>(this JaldaRex.Reporting.Interfaces.ITemplateEntityList source)
        {
            for (int i = 0; i < source.Count; i++)
            {
                var entity = source[i];
                if (entity is TResult)
                    yield return (TResult)entity;
            }
        }
    }
}
