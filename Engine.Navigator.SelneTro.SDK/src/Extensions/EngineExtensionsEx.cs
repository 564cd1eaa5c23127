/*
 * Exports a sheet object's data synchronously by blocking on the async export and returning the
 * qUrl value from its response.
 */
using System.Threading;
using Garvovex.Engine;
using Garvovex.Engine.Communication;
using Garvovex.Engine.Communication.IO;

namespace Engine.Navigator.SelneTro.SDK.Extensions
{   
    internal static class EngineExtensionsEx
    {
        public static string ExportDataEx(this IGenericObject sheetObject, NxExportFileType fileType, string path, string fileName, NxExportState exportState)
        {
            // Uses the object's session token when it is a QixClassBase; otherwise it uses a
            // default token that is never cancelled.
            return GarvovexConnection.AwaitResponse(sheetObject.ExportDataAsync(null, (Response qv) => qv.Result<string>("qUrl"), fileType, path, fileName, exportState), "ExportData", (sheetObject as QixClassBase)?.Session.CancellationToken ?? new CancellationToken());
        }
    }
}
