/*
 * Supplies the printer objects of a PDF printer interop in one shared type, whichever bitness the
 * interop build has, and records the output file of a job. The 64-bit factory casts the object its
 * indexer returns. The 32-bit factory wraps that object in PrinterImpl, which forwards option
 * reads and relays each printer event by wrapping the subscriber in the matching 32-bit delegate
 * type. Callers then see the same members and events from either build.
 */
using Tracker.PDFXChange;

namespace Garvovex.Reporting.Printers
{
    public partial class GarvovexPdfPrinter
    {
        private sealed partial class Win64PrinterFactory
        {
            // The 64-bit interop build hands out the shared printer type itself.
            public override CPXCPrinter this[string pServerName, string pPrinterName, string pRegKey, string pDevCode]
            {
                // The cast throws InvalidCastException if the object returned is not of the shared
                // type.
                get { return (CPXCPrinter)_printer[pServerName, pPrinterName, pRegKey, pDevCode]; }
            }
        }

        private sealed partial class Win32PrinterFactory
        {
            // The 32-bit printer is wrapped so that it is seen through the shared printer type.
            public override CPXCPrinter this[string pServerName, string pPrinterName, string pRegKey, string pDevCode]
            {
                // Every read of the indexer builds a new PrinterImpl around the printer returned,
                // so two reads with the same arguments give two distinct wrappers.
                get { return new PrinterImpl((Tracker.Win32.PDFXChange.CPXCPrinter)_printer[pServerName, pPrinterName, pRegKey, pDevCode]); }
            }

            partial class PrinterImpl
            {
                public object get_Option(string c)
                {
                    // The option value is returned as the 32-bit printer gives it, with no
                    // conversion.
                    return _printer.get_Option(c);
                }

                // Each handler is wrapped in the 32-bit delegate type; wrappers of the same handler
                // are equal, so removing one detaches what adding it attached.

                public event _IPXCPrinterEvents_OnStartDocEventHandler OnStartDoc
                {
                    // The wrapper delegate calls value with the arguments the 32-bit event passes,
                    // so a subscriber sees the same calls it would get from the printer directly.
                    add { _printer.OnStartDoc += new Tracker.Win32.PDFXChange._IPXCPrinterEvents_OnStartDocEventHandler(value); }
                    remove { _printer.OnStartDoc -= new Tracker.Win32.PDFXChange._IPXCPrinterEvents_OnStartDocEventHandler(value); }
                }

                public event _IPXCPrinterEvents_OnStartPageEventHandler OnStartPage
                {
                    // A handler added several times is attached as that many wrappers, and each
                    // removal detaches one of them.
                    add { _printer.OnStartPage += new Tracker.Win32.PDFXChange._IPXCPrinterEvents_OnStartPageEventHandler(value); }
                    remove { _printer.OnStartPage -= new Tracker.Win32.PDFXChange._IPXCPrinterEvents_OnStartPageEventHandler(value); }
                }

                public event _IPXCPrinterEvents_OnEndPageEventHandler OnEndPage
                {
                    add { _printer.OnEndPage += new Tracker.Win32.PDFXChange._IPXCPrinterEvents_OnEndPageEventHandler(value); }
                    remove { _printer.OnEndPage -= new Tracker.Win32.PDFXChange._IPXCPrinterEvents_OnEndPageEventHandler(value); }
                }

                public event _IPXCPrinterEvents_OnEndDocEventHandler OnEndDoc
                {
                    add { _printer.OnEndDoc += new Tracker.Win32.PDFXChange._IPXCPrinterEvents_OnEndDocEventHandler(value); }
                    remove { _printer.OnEndDoc -= new Tracker.Win32.PDFXChange._IPXCPrinterEvents_OnEndDocEventHandler(value); }
                }

                public event _IPXCPrinterEvents_OnFileSavedEventHandler OnFileSaved
                {
                    add { _printer.OnFileSaved += new Tracker.Win32.PDFXChange._IPXCPrinterEvents_OnFileSavedEventHandler(value); }
                    remove { _printer.OnFileSaved -= new Tracker.Win32.PDFXChange._IPXCPrinterEvents_OnFileSavedEventHandler(value); }
                }

                public event _IPXCPrinterEvents_OnFileSentEventHandler OnFileSent
                {
                    add { _printer.OnFileSent += new Tracker.Win32.PDFXChange._IPXCPrinterEvents_OnFileSentEventHandler(value); }
                    remove { _printer.OnFileSent -= new Tracker.Win32.PDFXChange._IPXCPrinterEvents_OnFileSentEventHandler(value); }
                }

                public event _IPXCPrinterEvents_OnErrorEventHandler OnError
                {
                    add { _printer.OnError += new Tracker.Win32.PDFXChange._IPXCPrinterEvents_OnErrorEventHandler(value); }
                    remove { _printer.OnError -= new Tracker.Win32.PDFXChange._IPXCPrinterEvents_OnErrorEventHandler(value); }
                }

                public event _IPXCPrinterEvents_OnDocSpooledEventHandler OnDocSpooled
                {
                    add { _printer.OnDocSpooled += new Tracker.Win32.PDFXChange._IPXCPrinterEvents_OnDocSpooledEventHandler(value); }
                    remove { _printer.OnDocSpooled -= new Tracker.Win32.PDFXChange._IPXCPrinterEvents_OnDocSpooledEventHandler(value); }
                }
            }
        }

        /// <summary>
        /// Takes the job's settings; EndPrint waits for the file named here.
        /// </summary>
        public void PrinterSettings(GarvovexPrinterSettings settings)
        {
            // Only the file name is kept here; each call replaces the name from the previous job,
            // and a null name is stored as given.
            FOutputFilename = settings.FileName;
        }
    }
}
