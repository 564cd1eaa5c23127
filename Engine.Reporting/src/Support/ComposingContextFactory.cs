/*
 * Creates a composing context for a report node; the caller must dispose the Owned wrapper.
 */
using Autofac.Features.OwnedInstances;
using Garvovex.Reporting.Reports.Tree.Content;

namespace Engine.Reporting.Support
{
    internal delegate Owned<ComposingContext> ComposingContextFactory(OfficeReportNode officeReportNode);
}
