/*
 * Resolver for report node requests on visualizations. It always throws NotSupportedException and
 * never returns a response.
 */
using System;
using Engine.Navigator.SelneTro.SDK;
using Garvovex.Reporting.Engine.Messages.Requests;

namespace Engine.Navigator.SelneTro.SDK.Resolvers.Contents
{
    internal class ReportSomethingReportNodeRequestResolver : BaseContentRequestResolver<SomethingReportNodeRequest, global::SelneTro.Client.Visualizations.VisualizationBase>
    {
        public override Garvovex.Printing.IContentResponse Resolve(SenseApp doc, SomethingReportNodeRequest request, global::SelneTro.Client.Visualizations.VisualizationBase visualizationBase)
        {
            throw new NotSupportedException("Sense does currently not support Reports");
        }
    }
}
