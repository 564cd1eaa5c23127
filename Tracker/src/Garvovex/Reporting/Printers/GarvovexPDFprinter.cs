/*
 * Drives a PDF printer component through COM so that reports printed to it can be awaited as saved
 * PDF files. The constructor picks a 32- or 64-bit factory by process bitness and retries creating
 * it. It then asks the factory for the named printer with the registration codes and disposes the
 * factory, keeping only the printer object. EndPrint blocks until the printer reports
 * event_DocumentSaved and the output file exists, and throws if either wait times out.
 * SetPcxPrinterAsDefault and RestoreDefaultPrinter share a flag, so the system default is restored
 * only when this instance changed it, and disposal restores it.
 */
using Tracker.PDFXChange;
using System.Runtime.InteropServices;
using System;

namespace Garvovex.Reporting.Printers
{
    /// <summary>
    /// Printer name, registration values, timeouts in milliseconds and error message formats used
    /// by the printer wrapper.
    /// </summary>
    internal static class Constants
    {
        public const string _XChangePDF = "Garvovex JaldaRex PDF Printer";
        public const string _XChangePDFREGCODE = "<PDFXCHANGE-REG-KEY>";
        public const string _XChangePDFDEVCODE = "<PDFXCHANGE-DEV-CODE>";
        /// <summary>
        /// Upper bound for EndPrint's wait on event_DocumentSaved: 300000 ms is five minutes,
        /// checked after every 100 ms sleep.
        /// </summary>
        public const int _XChangePDFEndTimeout = 300000;
        /// <summary>
        /// Upper bound for the later wait for the output file to appear: 5000 ms, about 50 polls of
        /// 100 ms.
        /// </summary>
        public const int _XChangePDFFileExistTimeout = 5000;

        public const string rsSynPdfPrinterCreateError = "Garvovex JaldaRex PDF Printer not installed or not properly registered";
        /// <summary>
        /// {0} is filled with the output file name when EndPrint gives up.
        /// </summary>
        public const string rsSynPdfPrinterTimeout = "Garvovex JaldaRex PDF Printer timeout: a print job for {0} started but never ended";
        public const string rsSynPdfPrinterError = "Garvovex JaldaRex PDF Printer error: file {0} has not been created";
    }

    public partial class GarvovexPdfPrinter : IDisposable
    {


        private sealed partial class Win64PrinterFactory : PrinterFactory
        {
            private Tracker.PDFXChange.CPXCControlEx _printer;

            /// <summary>
            /// Creates the control from its CLSID; the 32-bit factory uses the same CLSID but casts
            /// to the Win32 interop type.
            /// </summary>
            public Win64PrinterFactory()
            {
                _printer = (Tracker.PDFXChange.CPXCControlEx)Activator.CreateInstance(Marshal.GetTypeFromCLSID(new Guid("24DFB749-780D-41B4-9BE3-8894D202B944")));
            }

            public override void RemoveOrphanPrinters(string pServerName, string pPrinterName)
            {
                _printer.RemoveOrphanPrinters(pServerName, pPrinterName);
            }

            public override void Dispose()
            {
                // Swapping in null atomically means repeated or concurrent Dispose calls release
                // the COM object only once.
                var printer = System.Threading.Interlocked.Exchange(ref _printer, null);
                if (printer != null)
                {
                    // FinalReleaseComObject drops the runtime wrapper's reference count to zero,
                    // so the old reference is unusable afterwards.
                    Marshal.FinalReleaseComObject(printer);
                }
            }
        }

        private sealed partial class Win32PrinterFactory : PrinterFactory
        {
            private Tracker.Win32.PDFXChange.CPXCControlEx _printer;

            public Win32PrinterFactory()
            {
                _printer = (Tracker.Win32.PDFXChange.CPXCControlEx)Activator.CreateInstance(Marshal.GetTypeFromCLSID(new Guid("24DFB749-780D-41B4-9BE3-8894D202B944")));
            }

            public override void RemoveOrphanPrinters(string pServerName, string pPrinterName)
            {
                _printer.RemoveOrphanPrinters(pServerName, pPrinterName);
            }

            public override void Dispose()
            {

                // Same once-only release as the 64-bit factory.
                var printer = System.Threading.Interlocked.Exchange(ref _printer, null);
                if (printer != null)
                {
                    Marshal.FinalReleaseComObject(printer);
                }
            }

            partial class PrinterImpl : CPXCPrinter, IPXCPrinter, _IPXCPrinterEvents_Event
            {
                /// <summary>
                /// Wrapped Win32 printer that every member below forwards to.
                /// </summary>
                private readonly Tracker.Win32.PDFXChange.CPXCPrinter _printer;

                public PrinterImpl(Tracker.Win32.PDFXChange.CPXCPrinter printer)
                {
                    _printer = printer;
                }

                /// <summary>
                /// Releases the wrapped COM object when the wrapper is collected.
                /// </summary>
                ~PrinterImpl()
                {
                    System.Runtime.InteropServices.Marshal.FinalReleaseComObject(_printer); //-V3105
                }

                public void SetRegInfo(string pRegKey, string pDevCode)
                {
                    _printer.SetRegInfo(pRegKey, pDevCode);
                }

                public void ResetDefaults()
                {
                    _printer.ResetDefaults();
                }

                public void ApplyOptions(int dwFlags)
                {
                    _printer.ApplyOptions(dwFlags);
                }

                public void PrintDocument(string documentFileName, int waitForFinish)
                {
                    _printer.PrintDocument(documentFileName, waitForFinish);
                }

                public void WaitForPrintEvent(PrintEvent @event, int timeOut)
                {
                    // The cast maps the two PrintEvent enums by number, so it keeps its meaning
                    // only while both enums list the same values.
                    _printer.WaitForPrintEvent((Tracker.Win32.PDFXChange.PrintEvent)@event, timeOut);
                }

                public int AddBookmarkItem(int nParent, int dwDetectFlags, string sDet_FontName, int nDet_FontStyle, int nDet_Size, int nDet_SizeDelta, int nDet_TextColor, int dwDisplayFlags, int dwDisplayColor)
                {
                    return _printer.AddBookmarkItem(nParent, dwDetectFlags, sDet_FontName, nDet_FontStyle, nDet_Size, nDet_SizeDelta, nDet_TextColor, dwDisplayFlags, dwDisplayColor);
                }

                public void AddTextWatermark(string sName, string sText, string sFontName, int dwFontWeight, int bItalic, int bOutline, int nFontSize, int nLineWidth, int nTextColor, int dwAlign, int xOffset, int yOffset, int nAngle, int dwOpacity, int dwFlags, int dwPlaceType, string sRange)
                {
                    _printer.AddTextWatermark(sName, sText, sFontName, dwFontWeight, bItalic, bOutline, nFontSize, nLineWidth, nTextColor, dwAlign, xOffset, yOffset, nAngle, dwOpacity, dwFlags, dwPlaceType, sRange);
                }

                public void AddImageWatermark(string sName, string sImageFileName, int dwTransColor, int dwWidth, int dwHeight, int dwAlign, int xOffset, int yOffset, int nAngle, int dwOpacity, int dwFlags, int dwPlaceType, string sRange)
                {
                    _printer.AddImageWatermark(sName, sImageFileName, dwTransColor, dwWidth, dwHeight, dwAlign, xOffset, yOffset, nAngle, dwOpacity, dwFlags, dwPlaceType, sRange);
                }

                public void StorePrinterOptions(IStream pStream)
                {
                    // The cast goes through object because the two IStream types are unrelated at
                    // compile time; it is checked at run time.
                    _printer.StorePrinterOptions((Tracker.Win32.PDFXChange.IStream)(object)pStream);
                }

                public void ReStorePrinterOptions(IStream pStream)
                {
                    _printer.ReStorePrinterOptions((Tracker.Win32.PDFXChange.IStream)(object)pStream);
                }

                public void SetAsDefaultPrinter()
                {
                    _printer.SetAsDefaultPrinter();
                }

                public void RestoreDefaultPrinter()
                {
                    _printer.RestoreDefaultPrinter();
                }

                public void AddSMTPServer(string sName, int nPort, int bNeedAuth, string sUser, string sPassword, int bSecureConnection)
                {
                    _printer.AddSMTPServer(sName, nPort, bNeedAuth, sUser, sPassword, bSecureConnection);
                }

                public void ShowSettings(ulong hParent, out bool bOK)
                {
                    // The parent window handle is narrowed from ulong to uint for the 32-bit
                    // interface.
                    _printer.ShowSettings((uint)hParent, out bOK);
                }

                public int AddBookmakrkItem(int nParent, int dwDetectFlags, string sDet_FontName, int nDet_FontStyle, int nDet_Size, int nDet_SizeDelta, int nDet_TextColor, int dwDisplayFlags, int dwDisplayColor)
                {
                    return _printer.AddBookmakrkItem(nParent, dwDetectFlags, sDet_FontName, nDet_FontStyle, nDet_Size, nDet_SizeDelta, nDet_TextColor, dwDisplayFlags, dwDisplayColor);
                }

                public string Name
                {
                    get { return _printer.Name; }
                }

                public PrintEvent LastPrintEvent
                {
                    // Converted by numeric value into this assembly's PrintEvent, which EndPrint
                    // polls.
                    get { return (PrintEvent)_printer.LastPrintEvent; }
                }

                /// <summary>
                /// Explicit interface member that hands the call to the class's own get_Option.
                /// </summary>
                object IPXCPrinter.get_Option(string c)
                {
                    return get_Option(c);
                }

            }
        }

        /// <summary>
        /// Printer obtained from the factory in the constructor; it outlives the disposed factory
        /// and backs every later call.
        /// </summary>
        private readonly CPXCPrinter _pdfPrinter;
        /// <summary>
        /// True only between a successful SetPcxPrinterAsDefault and the next
        /// RestoreDefaultPrinter.
        /// </summary>
        private bool IsPXCPrinterDefault = false;

        public GarvovexPdfPrinter()
        {

            _printerName = "";
            // Counts failed factory creations; the third failure ends the loop with
            // rsSynPdfPrinterCreateError.
            int retryCnt = 0;
            // We use here a loop in case a previous printer instance hasn't yet been fully released
            PrinterFactory pxcPrinterFactory = null;
            while (pxcPrinterFactory == null)
            {

                try
                {
                    // Create the new printer instance
                    pxcPrinterFactory = PrinterFactory.GetFactory();
                }
                catch
                {
                    // retry
                    retryCnt++;

                    // Trace: failure 1 sets 1 and sleeps 1 s, failure 2 sets 2 and sleeps again,
                    // failure 3 sets 3, which exceeds 2 and throws, so there are at most three
                    // attempts and two seconds of waiting; the caught exception's details are not
                    // kept.
                    if (retryCnt > 2)
                        throw new Exception(Constants.rsSynPdfPrinterCreateError);

                    System.Threading.Thread.Sleep(1000);
                }
            }
            // The factory is disposed on leaving this block, releasing the COM control while
            // keeping the printer object it returned.
            using (PrinterFactory printer = pxcPrinterFactory)
            {
                // apply new printer name and registration information
                _pdfPrinter = printer.Printer[
                    "",
                    "Garvovex JaldaRex PDF Printer",
                    Constants._XChangePDFREGCODE,
                    Constants._XChangePDFDEVCODE];


                // PrinterName returns the name the printer object reports, not the literal
                // requested above.
                _printerName = _pdfPrinter.Name;

                IsPXCPrinterDefault = false;
            }
        }

        public string PrinterName
        {
            get { return _printerName; }
        }

        public void BeginPrint()
        {
        }

        public void EndPrint()
        {
            // It's possible closing the document in SynView Designer because the export is taking too long (or a 
            // check for printer availability is taking too long). In this case, the OnFileSaved event is triggered 
            // before the print job has finished saving the document. As a consequence, the system is told that the
            // printing is done while the document has not been created yet (or is being created).
            // Here we wait for the document to be effectively saved:

            bool lTimeout = false;
            int lStart = Environment.TickCount;
            // Polls every 100 ms; with the 300000 ms limit that is at most about 3000 checks
            // before giving up.
            while (_pdfPrinter.LastPrintEvent != PrintEvent.event_DocumentSaved)
            {
                System.Threading.Thread.Sleep(100);
                if ((Environment.TickCount - lStart) > Constants._XChangePDFEndTimeout)
                {
                    lTimeout = true;
                    break;
                }
            }

            // A timeout throws at once; the file check below runs only after event_DocumentSaved
            // was seen.
            if (lTimeout)
                throw new Exception(string.Format(Constants.rsSynPdfPrinterTimeout, FOutputFilename));
            else
            {
                // We also act if the file doesn't exist even if the event has been notified: this could not happen
                // but, in case, we want to be consistent
                lStart = Environment.TickCount;
                // This wait starts a fresh clock, so it can add up to 5 s on top of the event
                // wait.
                while (!System.IO.File.Exists(FOutputFilename))
                {
                    System.Threading.Thread.Sleep(100);
                    if ((Environment.TickCount - lStart) > Constants._XChangePDFFileExistTimeout)
                        throw new Exception(string.Format(Constants.rsSynPdfPrinterError, FOutputFilename));
                }
            }
        }

        public void RestoreDefaultPrinter()
        {
            // Returns unless this instance made the printer the default, so a second call or a
            // call without SetPcxPrinterAsDefault has no effect.
            if ((!IsPXCPrinterDefault) || (_pdfPrinter == null)) return;
            // Clearing the flag before the call means that if RestoreDefaultPrinter throws,
            // Dispose will not try it again.
            IsPXCPrinterDefault = false;
            _pdfPrinter.RestoreDefaultPrinter();
        }


        /// <summary>
        /// Makes this printer the system default once; returns true if it is the default after the
        /// call, and false when there is no printer object.
        /// </summary>
        public bool SetPcxPrinterAsDefault()
        {
            if ((IsPXCPrinterDefault) || (_pdfPrinter == null))
                return IsPXCPrinterDefault;

            _pdfPrinter.SetAsDefaultPrinter();
            IsPXCPrinterDefault = true;
            return true;
        }

        /// <summary>
        /// Disposal restores the previous default printer, and only when this instance changed it.
        /// </summary>
        void IDisposable.Dispose()
        {
            RestoreDefaultPrinter();
            GC.SuppressFinalize(this);
        }

        private object FEventSink;
        private int FConnectionToken;
        private bool FDocumentSavedEvent;
        private string FOutputFilename;

        /// <summary>
        /// Set in the constructor from the printer object and exposed by PrinterName.
        /// </summary>
        private readonly string _printerName;

        /// <summary>
        /// Base for the bitness-specific factories, which must supply RemoveOrphanPrinters, the
        /// four-key printer indexer and Dispose.
        /// </summary>
        private abstract class PrinterFactory : CPXCControlEx, IPXCControlEx, IDisposable
        {
            public abstract void RemoveOrphanPrinters(string pServerName, string pPrinterName);

            /// <summary>
            /// Returns a printer for a server name, printer name and registration pair; the
            /// constructor passes an empty server name.
            /// </summary>
            public abstract CPXCPrinter this[string pServerName, string pPrinterName, string pRegKey, string pDevCode] { get; }

            public abstract void Dispose();

            public static PrinterFactory GetFactory()
            {
                // Environment.Is64BitProcess decides which interop types are used, since the COM
                // types differ between 32- and 64-bit processes.
                return Environment.Is64BitProcess ? (PrinterFactory)new Win64PrinterFactory() : new Win32PrinterFactory();
            }

            /// <summary>
            /// Returns the factory itself so that printer.Printer[...] reaches the indexer above.
            /// </summary>
            public PrinterFactory Printer { get { return this; } }

            /// <summary>
            /// Explicit IPXCControlEx indexer that returns the typed printer as object.
            /// </summary>
            object IPXCControlEx.this[string pServerName, string pPrinterName, string pRegKey, string pDevCode]
            {
                get { return this[pServerName, pPrinterName, pRegKey, pDevCode]; }
            }
        }
    }
}
