/*
 * Builds a document's cache bytes and metadata in one response. Both are generated while drawing
 * is disabled on the document. MaxPerFieldPrefetchedValues from the request is passed through to
 * the metadata generation.
 */
using Garvovex.Reporting.Engine.Messages.Requests;
using Garvovex.Reporting.Engine.Messages.Responses;

namespace Engine.Navigator.IxroRa.QV11.Resolvers.Contents
{
    internal class IxroRaDocumentMetadataRequestResolver : BaseContentRequestResolver<IxroRaDocumentMetadataRequest>
    {
        protected override Garvovex.Printing.IContentResponse Resolve(IxroRaDocument doc, IxroRaDocumentMetadataRequest request)
        {
            // Drawing is disabled around both generation calls. The finally block re-enables it
            // even if GenerateCache or GenerateDocumentMetadata throws.
            doc.BeginDisableDraw();
            byte[] docCache;
            Garvovex.Reporting.Engine.Messages.IxroRaDocumentMetadata docMetadata;
            try
            {
                docCache = doc.GenerateCache();
                docMetadata = doc.GenerateDocumentMetadata(request.MaxPerFieldPrefetchedValues);
            }
            finally
            {
                doc.EndDisableDraw();
            }

            return new IxroRaDocumentMetadataResponse(request)
            {
                Cache = docCache,
                Metadata = docMetadata
            };
        }
    }
}
