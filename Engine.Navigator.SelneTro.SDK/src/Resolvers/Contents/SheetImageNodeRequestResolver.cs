/*
 * Resolver for image requests on a whole sheet. It always throws NotImplementedException.
 */
using System;
using Garvovex.Engine;
using SelneTro.Client;
using Garvovex.Reporting.Engine.Messages.Requests;

namespace Engine.Navigator.SelneTro.SDK.Resolvers.Contents
{
    internal class SheetImageNodeRequestResolver : BaseContentRequestResolver<ImageNodeRequest, ISheet>
    {
        public override Garvovex.Printing.IContentResponse Resolve(SenseApp doc, ImageNodeRequest request, ISheet sheet)
        {
            throw new NotImplementedException("Export of whole sheet is currently unimplemented");
        }
    }
}
