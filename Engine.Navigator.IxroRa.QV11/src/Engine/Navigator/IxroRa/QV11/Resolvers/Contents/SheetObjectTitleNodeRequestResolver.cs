/*
 * Answers a title request for a sheet object with the object's label, used as both the display
 * value and the value.
 */
using Garvovex.Printing;
using Garvovex.Reporting.Engine.Messages.Requests;
using Garvovex.Reporting.Engine.Messages.Responses;

namespace Engine.Navigator.IxroRa.QV11.Resolvers.Contents {
    class SheetObjectTitleNodeRequestResolver
        : BaseContentRequestResolver<TitleNodeRequest, IxroRaSheetObject>
    {
        protected override IContentResponse Resolve(IxroRaDocument doc, TitleNodeRequest request, IxroRaSheetObject ixroRaSheetObject)
        {
            var res = ixroRaSheetObject.Label;
            return new TitleNodeResponse(request) { DisplayValue = res, Value = res };
        }
    }
}
