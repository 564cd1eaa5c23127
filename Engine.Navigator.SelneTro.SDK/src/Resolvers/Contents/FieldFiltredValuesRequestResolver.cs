/*
 * Looks up the values of a field that contain the request's filter text and returns them in a
 * response.
 */
using Garvovex.Printing;
using Garvovex.Reporting.Engine.Messages.Requests;
using Engine.Navigator.SelneTro.SDK.Extensions;

using Garvovex.Reporting.Engine.Messages.Responses;
using System.Linq;
using SelneTro.Client;

namespace Engine.Navigator.SelneTro.SDK.Resolvers.Contents
{
    internal class FieldFiltredValuesRequestResolver : BaseContentRequestResolver<FieldFiltredValuesRequest, AppField>
    {
        public override IContentResponse Resolve(SenseApp doc, FieldFiltredValuesRequest request, AppField appField)
        {
            // Only the first group field definition is searched, and First() throws if that list
            // is empty.
            var fieldID = appField.DimensionInfo.GroupFieldDefs.First();
            // Stars on both sides turn the filter text into a contains-style pattern.
            var values = doc.App.GetFiltredValues(fieldID, "*" + request.FilterText + "*");
            return new FieldFiltredValuesResponse(request) { Values = values };
        }
    }
}
