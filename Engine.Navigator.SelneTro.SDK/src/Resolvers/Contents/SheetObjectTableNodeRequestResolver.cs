/*
 * Resolves a table node by exporting the sheet object through ExportToBiffAndCleanTempFile,
 * passing the request's keep-source-formats flag and property values, and returns the stream's
 * bytes in the response.
 */
namespace Engine.Navigator.SelneTro.SDK.Resolvers.Contents
{
    using Extensions;
    using global::Engine.Navigator.SelneTro.Common;
    using global::Garvovex.Engine;
    using global::Garvovex.Printing;
    using global::Garvovex.Reporting.Engine.Messages.Requests;
    using global::Garvovex.Reporting.Engine.Messages.Responses;

    internal class SheetObjectTableNodeRequestResolver : SheetObjectRequestResolver<TableNodeRequest>
    {
        public override IContentResponse Resolve(SenseApp doc, TableNodeRequest tableRequest, GenericObject genericObject)
        {
            shouldRetry = true;
            var outputStream = ExportToBiffAndCleanTempFile(doc.GetConnectionString(), doc.EngineUri.Host,
                genericObject, tableRequest.KeepSourceFormats, tableRequest.PropertyValues);
            try
            {
                outputStream.Position = 0;
                return new TableNodeResponse(tableRequest)
                {
                    RawBytes = outputStream.ToArray()
                };
            }
            finally
            {
                // The stream is disposed whether or not building the response succeeds; the
                // null-conditional call skips disposal when the export returned null.
                outputStream?.Dispose();
            }
        }
    }
}
