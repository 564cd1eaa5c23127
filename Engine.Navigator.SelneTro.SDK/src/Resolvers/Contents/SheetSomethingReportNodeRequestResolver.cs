/*
 * Resolves report requests for a whole sheet by throwing NotImplementedException on every call, so
 * no response is ever produced.
 */
namespace Engine.Navigator.SelneTro.SDK.Resolvers.Contents
{
    using System;
    using global::Garvovex.Printing;
    using global::Garvovex.Reporting.Engine.Messages.Requests;
    using global::SelneTro.Client;

    internal class SheetSomethingReportNodeRequestResolver :
        BaseContentRequestResolver<SomethingReportNodeRequest, ISheet>
    {
        public override IContentResponse Resolve(SenseApp doc, SomethingReportNodeRequest request, ISheet sheet)
        {
            throw new NotImplementedException("Export of sheet is currently unimplemented");
        }
    }
}
