/*
 * Holds per-report state for legacy composition: the report node, the data apps built for it, a
 * template factory and a GUID that names the context's own temporary directory.
 */
using Engine.Reporting.Legacy.DataAdapters;
using JaldaRex.Reporting.Interfaces;
using Garvovex.Reporting.Reports.Tree.Content;
using System;
using System.IO;

namespace Engine.Reporting.Support
{
    /// <summary>
    /// ENGINE
    /// Holds context for legacy engine template composing which is recreated per report generation
    /// Context is covering template producing and cleanup operations
    /// </summary>
    internal class ComposingContext
    {
        private readonly Guid _id = Guid.NewGuid();
        private readonly OfficeReportNode _officeReportNode;
        private readonly IDataApps _dataApps;
        private readonly Func<OfficeReportNode, ITemplate> _templateFactory;

        public ComposingContext(
            OfficeReportNode officeReportNode,
            IDataAppsFactory dataAppsFactory,
            Func<OfficeReportNode, ITemplate> templateFactory)
        {
            _officeReportNode = officeReportNode;
            // The data apps factory receives this context before _templateFactory is assigned, so
            // it must not call GetLegacyTemplate while the context is being constructed.
            _dataApps = dataAppsFactory(officeReportNode, this);
            _templateFactory = templateFactory;
        }

        public ITemplate GetLegacyTemplate()
        {
            return _templateFactory(_officeReportNode);
        }

        public string GetTemporaryPath()
        {
            // Yields <temp>\Reporting\Temp\<32 hex digits of _id>, created when missing; repeated
            // calls on one context return the same path.
            var tmpPath = Path.Combine(Path.Combine(Path.GetTempPath(), "Reporting"), "Temp", _id.ToString("N"));
            if (!Directory.Exists(tmpPath))
            {
                Directory.CreateDirectory(tmpPath);
            }
            return tmpPath;
        }
    }
}
