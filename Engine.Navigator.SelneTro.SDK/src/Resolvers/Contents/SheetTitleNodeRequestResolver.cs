/*
 * Answers a title request for a sheet with the sheet's metadata title, used unchanged as both the
 * display value and the value; no expression is evaluated.
 */
namespace Engine.Navigator.SelneTro.SDK.Resolvers.Contents
{
    using global::Garvovex.Printing;
    using global::Garvovex.Reporting.Engine.Messages.Requests;
    using global::Garvovex.Reporting.Engine.Messages.Responses;
    using global::SelneTro.Client;

    internal class SheetTitleNodeRequestResolver :
        BaseContentRequestResolver<TitleNodeRequest, ISheet>
    {
        public override IContentResponse Resolve(SenseApp doc, TitleNodeRequest request, ISheet sheet)
        {
            var title = sheet.MetaAttributes.Title;
            
            return new TitleNodeResponse(request)
            {
                DisplayValue = title,
                Value = title,
            };
        }
    }
}
