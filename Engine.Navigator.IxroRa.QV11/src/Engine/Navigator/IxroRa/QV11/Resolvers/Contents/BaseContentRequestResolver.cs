/*
 * Two resolver bases narrow the typed Resolve for subclasses. One serves requests that take no
 * document object; the other casts the object to a given IxroRaObject subtype. Both seal the
 * inherited overloads, so the parent's timing, logging and failure handling still wrap every call.
 * The second base also offers a PDF print helper that builds printer settings from a dictionary
 * and runs a print callback between BeginPrint and EndPrint.
 */
using System;
using Garvovex.Printing;
using Garvovex.Reporting.Printers;

namespace Engine.Navigator.IxroRa.QV11.Resolvers.Contents
{
    internal abstract class BaseContentRequestResolver<TRequest> : BaseBaseContentRequestResolver<TRequest> where TRequest : BaseContentRequest
    {
        /// <summary>
        /// A non-null object throws before the parent's try, so it reaches the entry point's
        /// generic catch and is logged and rethrown rather than turned into a failure response.
        /// </summary>
        protected sealed override IContentResponse Resolve(IxroRaDocument doc, IContentRequest request, IxroRaObject ixroRaObject)
        {
            if (ixroRaObject != null)
                throw new NotSupportedException("ixroRaObject not supported");

            return base.Resolve(doc, request, null);
        }

        protected sealed override IContentResponse Resolve(IxroRaDocument doc, TRequest request, IxroRaObject ixroRaObject)
        {
            return Resolve(doc, request);
        }

        protected abstract IContentResponse Resolve(IxroRaDocument doc, TRequest request);
    }

    internal abstract class BaseContentRequestResolver<TRequest, TIxroRaObjectType> : BaseBaseContentRequestResolver<TRequest> where TRequest : BaseContentRequest where TIxroRaObjectType : IxroRaObject
    {
        protected sealed override IContentResponse Resolve(IxroRaDocument doc, IContentRequest request, IxroRaObject ixroRaObject)
        {
            return base.Resolve(doc, request, ixroRaObject);
        }

        protected sealed override IContentResponse Resolve(IxroRaDocument doc, TRequest request, IxroRaObject ixroRaObject)
        {
            // Null passes this cast; an object of another type throws InvalidCastException inside
            // the parent's try and so becomes a failure response.
            return Resolve(doc, request, (TIxroRaObjectType) ixroRaObject);
        }

        protected abstract IContentResponse Resolve(IxroRaDocument doc, TRequest request, TIxroRaObjectType ixroRaObject);

        protected static void PerformPrintWork(IxroRaDocument doc, System.Collections.Generic.Dictionary<string, object> settings, int dpi, Action<string> doPrint, string fileName)
        {
            // A missing quality key leaves quality null, so QualityLevel falls back to "Normal".
            settings.TryGetValue("quality", out var quality);

            var printerSettings = new GarvovexPrinterSettings
            {
                FileName      = fileName,
                QualityLevel  = (string) quality ?? "Normal",
                Dpi           = dpi,
                UserPassword  = "",
                OwnerPassword = "",
                ColorMode     = ColorMode.Auto
            };

            // The paper size is applied only when both keys exist and both values are boxed ints;
            // e.g. PaperWidth 210 with PaperHeight 297.0, a double, gives a null height, so both
            // values are cleared.
            if (settings.TryGetValue("PaperWidth", out var paperWidth) && 
                settings.TryGetValue("PaperHeight", out var paperHeight))
            {
                printerSettings.PaperWidth = paperWidth as int?;
                printerSettings.PaperHeight = paperHeight as int?;

                if(printerSettings.PaperWidth == null || printerSettings.PaperHeight == null)
                {
                    printerSettings.PaperWidth = null;
                    printerSettings.PaperHeight = null;
                }
            }

            using (var pdfPrinter = new GarvovexPdfPrinter())
            {
                pdfPrinter.PrinterSettings(printerSettings);

                // EndPrint runs even if doPrint throws, and the printer is disposed after the
                // dialog-enabled block ends.
                doc.ExecuteCodeWithDialogs(() =>
                {
                    pdfPrinter.BeginPrint();
                    try
                    {
                        doPrint(pdfPrinter.PrinterName);
                    }
                    finally
                    {
                        pdfPrinter.EndPrint();
                    }
                });
            }
        }
    }
}
