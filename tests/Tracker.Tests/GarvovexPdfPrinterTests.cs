/*
 * Checks that building the PDF printer without its driver throws a plain Exception with a "not
 * installed" message, and that the elapsed time shows the retry pauses ran.
 */
using System;
using System.Diagnostics;
using Garvovex.Reporting.Printers;
using Xunit;

namespace Tracker.Tests
{
    public class GarvovexPdfPrinterTests
    {
        [Fact]
        public void Constructor_WithoutTheDriver_RetriesThenReportsItNotInstalled()
        {
            var watch = Stopwatch.StartNew();
            var e = Assert.Throws<Exception>(() => new GarvovexPdfPrinter());
            Assert.Equal("Garvovex JaldaRex PDF Printer not installed or not properly registered", e.Message);
            // Three attempts with a one-second pause after each of the first two.
            Assert.InRange(watch.ElapsedMilliseconds, 1900, 10000);
        }
    }
}
