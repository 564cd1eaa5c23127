/*
 * Returns the values of a field that contain the request's filter text anywhere, by wrapping that
 * text in wildcards.
 */
using Engine.Navigator.SolriRex.Resolvers;
using Engine.Navigator.SolriRex.Resolvers.Contents;
using Engine.Navigator.IxroRa.QV11.Resolvers.Filters;
using Garvovex.Cells.Wrapper;
using Garvovex.Printing;
using Garvovex.Printing.Filters;
using Garvovex.Reporting.Common;
using Garvovex.Reporting.Engine.Messages;
using Garvovex.Reporting.Engine.Messages.Requests;
using Garvovex.Reporting.Engine.Messages.Responses;
using Garvovex.Reporting.Engine.Messages.Exceptions;
using Constants = Engine.Navigator.IxroRa.QV11.Constants;

namespace Engine.Navigator.IxroRa.QV11.Resolvers.Contents
{
    internal class FieldFiltredValuesRequestResolver : BaseContentRequestResolver<FieldFiltredValuesRequest, IxroRaField>
    {
        protected override IContentResponse Resolve(IxroRaDocument doc, FieldFiltredValuesRequest request, IxroRaField ixroRaField)
        {
            // For example, filter text abc becomes the pattern *abc*; a null or empty text gives
            // **, since string concatenation treats null as empty.
            var result = ixroRaField.GetFiltredValues("*" + request.FilterText + "*");
            return new FieldFiltredValuesResponse(request)
            {
                Values = result,
            };
        }
    }
}
