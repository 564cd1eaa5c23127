// Stands in for DevExpress XtraReports' control tree (DevExpress.XtraReports.UI): XRControl with its
// child controls and data bindings, the bands, labels, tables, picture boxes and the print tool. A
// control keeps the properties that the layout file and the PixelPerfect app read and write.
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using DevExpress.XtraPrinting;
using DevExpress.XtraReports.Native;

namespace DevExpress.XtraReports.UI
{
    public enum ReportUnit
    {
        HundredthsOfAnInch,
        TenthsOfAMillimeter,
        Pixels
    }

    public class ChangeEventArgs : EventArgs
    {
        public ChangeEventArgs(object oldValue, object newValue)
        {
            OldValue = oldValue;
            NewValue = newValue;
        }

        public object OldValue { get; }
        public object NewValue { get; }
    }

    public class BindingEventArgs : EventArgs
    {
        public BindingEventArgs(object value) { Value = value; }
        public object Value { get; set; }
    }

    public class XRControl : Component
    {
        private XRControlCollection controls;
        private XRControl parent;

        public XRControl()
        {
            DataBindings = new XRBindingCollection(this);
        }

        public string Name { get; set; } = "";

        public virtual string Text { get; set; } = "";

        /// <summary>Location and size in report units.</summary>
        public PointF LocationF { get; set; }

        public SizeF SizeF { get; set; } = new SizeF(100, 23);

        public Size Size
        {
            get { return Size.Round(SizeF); }
            set { SizeF = value; }
        }

        public float HeightF
        {
            get { return SizeF.Height; }
            set { SizeF = new SizeF(SizeF.Width, value); }
        }

        public int Height
        {
            get { return (int)Math.Round(HeightF); }
            set { HeightF = value; }
        }

        /// <summary>Dots per inch of the report unit: 100 for hundredths of an inch, 254 for tenths of a millimetre, 96 for pixels.</summary>
        public float Dpi
        {
            get
            {
                switch (RootReport != null ? RootReport.ReportUnit : ReportUnit.HundredthsOfAnInch)
                {
                    case ReportUnit.TenthsOfAMillimeter: return 254f;
                    case ReportUnit.Pixels: return 96f;
                    default: return 100f;
                }
            }
        }

        public XRControlCollection Controls
        {
            get { return controls ?? (controls = CreateChildControls()); }
        }

        internal virtual XRControlCollection CreateChildControls()
        {
            return new XRControlCollection(this);
        }

        public XRBindingCollection DataBindings { get; }

        public XRControl Parent
        {
            get { return parent; }
            internal set
            {
                var old = parent;
                parent = value;
                if (old != value)
                    OnParentChanged(new ChangeEventArgs(old, value));
            }
        }

        /// <summary>Position of this control among its parent's controls; -1 without a parent.</summary>
        public int Index
        {
            get { return parent == null ? -1 : parent.Controls.IndexOf(this); }
        }

        /// <summary>The nearest report (or detail report band) above this control, or this one.</summary>
        public XtraReportBase Report
        {
            get
            {
                for (var c = this; c != null; c = c.parent)
                    if (c is XtraReportBase)
                        return (XtraReportBase)c;
                return null;
            }
        }

        public XtraReport RootReport
        {
            get
            {
                XtraReport root = null;
                for (var c = this; c != null; c = c.parent)
                    if (c is XtraReport)
                        root = (XtraReport)c;
                return root;
            }
        }

        protected virtual void OnParentChanged(ChangeEventArgs e)
        {
        }

        protected virtual VisualBrick CreateBrick(VisualBrick[] childrenBricks)
        {
            return new VisualBrick(this);
        }

        internal VisualBrick GetBrick()
        {
            return CreateBrick(new VisualBrick[0]);
        }

        /// <summary>Names of the properties a layout file stores for this kind of control.</summary>
        internal virtual IEnumerable<string> LayoutProperties
        {
            get { return new[] { "Name", "Text", "LocationF", "SizeF" }; }
        }

        /// <summary>The first control of that name among all descendants, or null.</summary>
        public XRControl FindControl(string name, bool ignoreCase)
        {
            var comparison = ignoreCase ? StringComparison.OrdinalIgnoreCase : StringComparison.Ordinal;
            foreach (XRControl child in Controls)
            {
                if (string.Equals(child.Name, name, comparison))
                    return child;
                var found = child.FindControl(name, ignoreCase);
                if (found != null)
                    return found;
            }
            return null;
        }
    }

    public class XRControlCollection : CollectionBase
    {
        private readonly XRControl owner;

        public XRControlCollection(XRControl owner)
        {
            this.owner = owner;
        }

        public XRControl this[int index]
        {
            get { return (XRControl)List[index]; }
        }

        public XRControl this[string name]
        {
            get { return List.Cast<XRControl>().FirstOrDefault(c => c.Name == name); }
        }

        public int Add(XRControl control)
        {
            return List.Add(control);
        }

        public void AddRange(XRControl[] controls)
        {
            foreach (var c in controls)
                Add(c);
        }

        public void Remove(XRControl control)
        {
            List.Remove(control);
        }

        public int IndexOf(XRControl control)
        {
            return List.IndexOf(control);
        }

        public bool Contains(XRControl control)
        {
            return List.Contains(control);
        }

        protected override void OnInsertComplete(int index, object value)
        {
            var control = (XRControl)value;
            if (control.Parent != null && control.Parent != owner)
                control.Parent.Controls.Remove(control);
            control.Parent = owner;
        }

        protected override void OnRemoveComplete(int index, object value)
        {
            ((XRControl)value).Parent = null;
        }

        protected override void OnClearComplete()
        {
        }

        protected override void OnClear()
        {
            foreach (XRControl c in List)
                c.Parent = null;
        }
    }

    public class XRBinding
    {
        public XRBinding(string propertyName, object dataSource, string dataMember)
            : this(propertyName, dataSource, dataMember, null)
        {
        }

        public XRBinding(string propertyName, object dataSource, string dataMember, string formatString)
        {
            PropertyName = propertyName;
            DataSource = dataSource;
            DataMember = dataMember ?? "";
            FormatString = formatString ?? "";
        }

        public string PropertyName { get; }
        public object DataSource { get; private set; }
        public string DataMember { get; private set; }

        /// <summary>A .NET composite format such as "{0:N2}"; empty for the value's own text.</summary>
        public string FormatString { get; set; }

        public XRControl Control { get; internal set; }

        /// <summary>Binds to another source and member, keeping the property and format.</summary>
        public void Assign(object dataSource, string dataMember)
        {
            DataSource = dataSource;
            DataMember = dataMember ?? "";
        }
    }

    public class XRBindingCollection : CollectionBase
    {
        private readonly XRControl owner;

        public XRBindingCollection(XRControl owner)
        {
            this.owner = owner;
        }

        public XRBinding this[int index]
        {
            get { return (XRBinding)List[index]; }
        }

        public XRBinding this[string propertyName]
        {
            get { return List.Cast<XRBinding>().FirstOrDefault(b => b.PropertyName == propertyName); }
        }

        public int Add(XRBinding binding)
        {
            binding.Control = owner;
            return List.Add(binding);
        }
    }

    public class Band : XRControl
    {
        internal override IEnumerable<string> LayoutProperties
        {
            get { return new[] { "Name", "HeightF" }; }
        }
    }

    public class DetailBand : Band { }

    public class TopMarginBand : Band { }

    public class BottomMarginBand : Band { }

    public class BandCollection : XRControlCollection
    {
        public BandCollection(XRControl owner) : base(owner) { }

        public new Band this[int index]
        {
            get { return (Band)base[index]; }
        }

        public void AddRange(Band[] bands)
        {
            foreach (var band in bands)
                Add(band);
        }
    }

    /// <summary>
    /// A control whose text may embed data fields as "[member]" or "[member!format]", filled from
    /// the data row when the report is built.
    /// </summary>
    public class XRFieldEmbeddableControl : XRControl
    {
        /// <summary>The text as stored in the layout, fields unresolved.</summary>
        internal string GetSavedText()
        {
            return Text ?? "";
        }

        internal MailMergeFieldInfosCalculator GetMailMergeFieldInfosCalculator()
        {
            return new MailMergeFieldInfosCalculator();
        }

        /// <summary>True when the displayed text comes from a data binding rather than from embedded fields.</summary>
        internal bool HasDisplayDataBinding
        {
            get { return DataBindings[DisplayPropertyName] != null; }
        }

        internal string DisplayPropertyName
        {
            get { return "Text"; }
        }

        internal string DisplayProperty
        {
            get { return Text; }
            set { Text = value; }
        }
    }

    public class XRLabel : XRFieldEmbeddableControl
    {
        /// <summary>A .NET composite format applied to the text's value, such as "{0:N2}".</summary>
        public string TextFormatString { get; set; } = "";

        internal override IEnumerable<string> LayoutProperties
        {
            get { return base.LayoutProperties.Concat(new[] { "TextFormatString" }); }
        }
    }

    public class XRTable : XRControl { }

    public class XRTableRow : XRControl { }

    public class XRTableCell : XRLabel { }

    public class XRPictureBox : XRControl
    {
        public ImageSizeMode Sizing { get; set; } = ImageSizeMode.Normal;

        /// <summary>The picture shown; a binding to "Image" supplies it per row.</summary>
        public Image Image { get; set; }

        internal override IEnumerable<string> LayoutProperties
        {
            get { return base.LayoutProperties.Concat(new[] { "Sizing" }); }
        }
    }

    /// <summary>Sends a report to a printer.</summary>
    public class ReportPrintTool : IDisposable
    {
        private readonly XtraReport report;

        public ReportPrintTool(XtraReport report)
        {
            this.report = report;
        }

        /// <summary>Prints the report as a PDF through the print system (CUPS lp) on the named printer.</summary>
        public void Print(string printerName)
        {
            // In this stub, printing exports the report to a temporary PDF and passes that file to
            // the lp command, adding -d only when a printer name is given. It throws
            // InvalidOperationException with lp's error text on a non-zero exit code, and it
            // deletes the PDF whether or not printing succeeds. DevExpress itself prints the
            // document through the .NET printing system rather than an external command.
            var pdf = System.IO.Path.Combine(System.IO.Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".pdf");
            report.ExportToPdf(pdf, new PdfExportOptions());
            try
            {
                var args = (string.IsNullOrEmpty(printerName) ? "" : "-d \"" + printerName + "\" ") + "\"" + pdf + "\"";
                using (var lp = System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo("lp", args) { UseShellExecute = false, RedirectStandardError = true }))
                {
                    var error = lp.StandardError.ReadToEnd();
                    lp.WaitForExit();
                    if (lp.ExitCode != 0)
                        throw new InvalidOperationException("Printing failed: " + error.Trim());
                }
            }
            finally
            {
                System.IO.File.Delete(pdf);
            }
        }

        public void Dispose()
        {
        }
    }
}
