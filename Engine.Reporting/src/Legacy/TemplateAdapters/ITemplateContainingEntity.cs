/*
 * Extends the extended template entity interface with a way to enumerate its child template
 * entities.
 */
using System.Collections.Generic;
using JaldaRex.Reporting.Interfaces;

namespace Engine.Reporting.Legacy.TemplateAdapters
{
    internal interface ITemplateContainingEntity : ITemplateEntityEx
    {
        IEnumerable<ITemplateEntity> GetChildren();
    }
}
