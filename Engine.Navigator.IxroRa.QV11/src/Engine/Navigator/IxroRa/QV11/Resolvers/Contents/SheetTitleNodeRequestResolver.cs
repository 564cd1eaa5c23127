/*
 * Answers a title request for a whole sheet with the sheet's label, used as both the display value
 * and the value.
 */
using Garvovex.Printing;
using Garvovex.Reporting.Engine.Messages.Requests;
using Garvovex.Reporting.Engine.Messages.Responses;

namespace Engine.Navigator.IxroRa.QV11.Resolvers.Contents {
    class SheetTitleNodeRequestResolver
        : BaseContentRequestResolver<TitleNodeRequest, IxroRaSheet>
    {
        protected override IContentResponse Resolve(IxroRaDocument doc, TitleNodeRequest request, IxroRaSheet ixroRaSheet)
        {
            var res = ixroRaSheet.Label;
            return new TitleNodeResponse(request) { DisplayValue = res, Value = res };
        }
    }
}
