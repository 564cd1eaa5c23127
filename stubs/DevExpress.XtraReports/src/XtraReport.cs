// Stands in for DevExpress XtraReports' report classes (DevExpress.XtraReports.UI.XtraReportBase,
// XtraReport, DetailReportBand): a report is a tree of bands and controls loaded from and saved to an
// XML layout file (.npx/.repx), bound to a data source, and exported from its bound values in plain
// form: csv, text, html, mht, rtf, xls/xlsx (NPOI), pdf (PDFsharp) and images (System.Drawing).
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using DevExpress.XtraPrinting;
using DevExpress.XtraReports.Native;
using DevExpress.XtraReports.Serialization;
using DevExpress.Utils.Serializing;

namespace DevExpress.XtraReports.UI
{
    /// <summary>A report or a nested detail report: bands repeated over the rows of its data member.</summary>
    public class XtraReportBase : Band, IDataContainer
    {
        public object DataSource { get; set; }

        /// <summary>Dotted path from the data source to the list whose rows this report repeats over.</summary>
        public string DataMember { get; set; } = "";

        public BandCollection Bands
        {
            get { return (BandCollection)Controls; }
        }

        internal override XRControlCollection CreateChildControls()
        {
            return new BandCollection(this);
        }

        internal override IEnumerable<string> LayoutProperties
        {
            get { return new[] { "Name", "DataMember" }; }
        }

        object IDataContainer.GetEffectiveDataSource()
        {
            for (XRControl c = this; c != null; c = c.Parent)
            {
                var report = c as XtraReportBase;
                if (report != null && report.DataSource != null)
                    return report.DataSource;
            }
            return null;
        }
    }

    public class DetailReportBand : XtraReportBase { }

    public class XtraReport : XtraReportBase, ISupportInitialize
    {
        private int updateLevel;

        public XtraReport()
        {
            ExportOptions = new ExportOptions();
            Watermark = new Watermark();
        }

        public string DisplayName { get; set; } = "";

        public ReportUnit ReportUnit { get; set; } = ReportUnit.HundredthsOfAnInch;

        public ExportOptions ExportOptions { get; }

        public Watermark Watermark { get; }

        public bool ShowPrintStatusDialog { get; set; } = true;

        internal override IEnumerable<string> LayoutProperties
        {
            get { return base.LayoutProperties.Concat(new[] { "DisplayName", "ReportUnit" }); }
        }

        /// <summary>True between BeginUpdate and the matching EndUpdate.</summary>
        public bool IsUpdating
        {
            get { return updateLevel > 0; }
        }

        public void BeginUpdate()
        {
            updateLevel++;
        }

        public void EndUpdate()
        {
            if (updateLevel > 0)
                updateLevel--;
        }

        void ISupportInitialize.BeginInit()
        {
            BeginUpdate();
        }

        void ISupportInitialize.EndInit()
        {
            EndUpdate();
        }

        #region Layout

        /// <summary>Writes report-level values of a derived report into its layout.</summary>
        protected virtual void SerializeProperties(XRSerializer serializer)
        {
        }

        /// <summary>Reads back what SerializeProperties wrote.</summary>
        protected virtual void DeserializeProperties(XRSerializer serializer)
        {
        }

        internal void WriteValues(XRSerializer serializer)
        {
            SerializeProperties(serializer);
        }

        internal void ReadValues(XRSerializer serializer)
        {
            DeserializeProperties(serializer);
        }

        /// <summary>Saves the bands, controls and bindings as an XML layout.</summary>
        public void SaveLayout(Stream stream, bool throwOnError)
        {
            try
            {
                LayoutSerializer.Save(this, stream);
            }
            catch
            {
                if (throwOnError)
                    throw;
            }
        }

        public void SaveLayout(string fileName)
        {
            using (var file = File.Create(fileName))
                SaveLayout(file, true);
        }

        /// <summary>
        /// Loads a report from an XML layout; the report is of the type the layout names. Returns null
        /// when the stream holds no layout.
        /// </summary>
        public static XtraReport FromStream(Stream stream, bool loadState)
        {
            return LayoutSerializer.Load(stream);
        }

        public static XtraReport FromFile(string path, bool loadState)
        {
            using (var file = new FileStream(path, FileMode.Open, FileAccess.Read))
                return FromStream(file, loadState);
        }

        #endregion

        #region Export

        private ReportDocument Build()
        {
            return DocumentBuilder.Build(this);
        }

        public void ExportToCsv(string path, CsvExportOptions options)
        {
            DocumentWriters.WriteCsv(Build(), path, options ?? new CsvExportOptions());
        }

        public void ExportToCsv(string path)
        {
            ExportToCsv(path, ExportOptions.Csv);
        }

        public void ExportToText(string path)
        {
            DocumentWriters.WriteText(Build(), path);
        }

        public void ExportToHtml(string path)
        {
            DocumentWriters.WriteHtml(Build(), path, ExportOptions.Html, Watermark);
        }

        public void ExportToMht(string path)
        {
            DocumentWriters.WriteMht(Build(), path, ExportOptions.Html, Watermark);
        }

        public void ExportToRtf(string path)
        {
            DocumentWriters.WriteRtf(Build(), path);
        }

        public void ExportToXls(string path)
        {
            DocumentWriters.WriteSpreadsheet(Build(), path, false);
        }

        public void ExportToXlsx(string path)
        {
            DocumentWriters.WriteSpreadsheet(Build(), path, true);
        }

        public void ExportToPdf(string path, PdfExportOptions options)
        {
            DocumentWriters.WritePdf(Build(), path, options ?? new PdfExportOptions(), Watermark);
        }

        public void ExportToPdf(string path)
        {
            ExportToPdf(path, ExportOptions.Pdf);
        }

        public void ExportToImage(string path, ImageExportOptions options)
        {
            DevExpress.XtraPrinting.Emf.ImageRenderer.Write(Build(), path, options ?? ExportOptions.Image, Watermark);
        }

        #endregion
    }
}
