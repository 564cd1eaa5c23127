// Stands in for DevExpress XtraReports' data side (DevExpress.XtraReports.Native): the data container
// interface, the embedded-field ("mail merge") parser of label texts, and the walk that binds a
// report's bands to the rows of their data members and reads each control's bound value. Data sources
// are plain .NET data: lists, ITypedList / IListSource sources and objects with properties.
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using DevExpress.XtraPrinting;
using DevExpress.XtraReports.UI;

namespace DevExpress.XtraReports.Native
{
    public interface IDataContainer
    {
        object GetEffectiveDataSource();
    }

    /// <summary>One embedded field of a label text: "[member]" or "[member!format]", at StartPosition..EndPosition inclusive.</summary>
    public class MailMergeFieldInfo
    {
        public MailMergeFieldInfo(string fieldName, string formatString, int startPosition, int endPosition)
        {
            FieldName = fieldName;
            FormatString = formatString;
            StartPosition = startPosition;
            EndPosition = endPosition;
        }

        public string FieldName { get; }

        public string TrimedFieldName
        {
            get { return FieldName.Trim(); }
        }

        /// <summary>A composite format such as "{0:N2}"; empty when the field has none.</summary>
        public string FormatString { get; }

        public bool HasFormatStringInfo
        {
            get { return !string.IsNullOrEmpty(FormatString); }
        }

        public int StartPosition { get; set; }

        public int EndPosition { get; set; }

        /// <summary>"[member]", or "[member!format]" for a format such as "N2".</summary>
        public static string WrapColumnInfoInBrackets(string dataMember, string format)
        {
            return string.IsNullOrEmpty(format) ? "[" + dataMember + "]" : "[" + dataMember + "!" + format + "]";
        }
    }

    public class MailMergeFieldInfosCalculator
    {
        /// <summary>The embedded fields of a text, in order of position.</summary>
        public IEnumerable CalcMailMergeFieldInfos(string text)
        {
            var result = new List<MailMergeFieldInfo>();
            if (string.IsNullOrEmpty(text))
                return result;

            int start = text.IndexOf('[');
            while (start >= 0)
            {
                int end = text.IndexOf(']', start + 1);
                if (end < 0)
                    break;
                var content = text.Substring(start + 1, end - start - 1);
                var bang = content.IndexOf('!');
                var name = bang >= 0 ? content.Substring(0, bang) : content;
                var format = bang >= 0 ? "{0:" + content.Substring(bang + 1) + "}" : "";
                if (name.Trim().Length > 0)
                    result.Add(new MailMergeFieldInfo(name, format, start, end));
                start = text.IndexOf('[', end + 1);
            }
            return result;
        }
    }

    /// <summary>The rows a report band repeats over, with the row being built.</summary>
    internal sealed class DataContext
    {
        public DataContext(DataContext parent, object dataSource, string[] dataMember, IList rows, PropertyDescriptorCollection properties)
        {
            Parent = parent;
            DataSource = dataSource;
            DataMember = dataMember;
            Rows = rows;
            Properties = properties;
        }

        public DataContext Parent { get; }
        public object DataSource { get; }
        public string[] DataMember { get; }
        public IList Rows { get; }
        public PropertyDescriptorCollection Properties { get; }
        public object Current { get; set; }

        private static string[] Split(string member)
        {
            return string.IsNullOrEmpty(member) ? new string[0] : member.Split('.');
        }

        private static IList AsList(object value)
        {
            if (value is IListSource)
                value = ((IListSource)value).GetList();
            if (value is IList)
                return (IList)value;
            if (value is IEnumerable && !(value is string))
                return ((IEnumerable)value).Cast<object>().ToList();
            return value == null ? new object[0] : new[] { value };
        }

        private static PropertyDescriptorCollection ItemProperties(IList list)
        {
            if (list is ITypedList)
                return ((ITypedList)list).GetItemProperties(null);
            return list.Count > 0 && list[0] != null ? TypeDescriptor.GetProperties(list[0]) : PropertyDescriptorCollection.Empty;
        }

        /// <summary>The rows of a report over dataSource and dataMember, below the enclosing report's current row where it reads the same source.</summary>
        public static DataContext Create(DataContext parent, object dataSource, string dataMember)
        {
            var ids = Split(dataMember);
            if (dataSource == null)
                return new DataContext(parent, null, ids, new object[] { null }, PropertyDescriptorCollection.Empty);

            // Start from the deepest enclosing row of the same source whose member leads to this one.
            for (var ctx = parent; ctx != null; ctx = ctx.Parent)
            {
                if (ReferenceEquals(ctx.DataSource, dataSource) && ctx.DataMember.Length <= ids.Length
                    && ctx.DataMember.SequenceEqual(ids.Take(ctx.DataMember.Length)))
                {
                    var rows = Navigate(ctx.Current, ctx.Properties, ids.Skip(ctx.DataMember.Length), out var props);
                    return new DataContext(parent, dataSource, ids, rows ?? AsList(null), props ?? ctx.Properties);
                }
            }

            var rootRows = AsList(dataSource);
            var rootProps = ItemProperties(rootRows);
            if (ids.Length == 0)
                return new DataContext(parent, dataSource, ids, rootRows, rootProps);
            var list = Navigate(rootRows.Count > 0 ? rootRows[0] : null, rootProps, ids, out var listProps);
            return new DataContext(parent, dataSource, ids, list ?? AsList(null), listProps ?? PropertyDescriptorCollection.Empty);
        }

        /// <summary>Follows list members from row; below the first step the first row of each list is taken.</summary>
        private static IList Navigate(object row, PropertyDescriptorCollection props, IEnumerable<string> ids, out PropertyDescriptorCollection itemProps)
        {
            IList list = null;
            itemProps = props;
            foreach (var id in ids)
            {
                if (list != null)
                    row = list.Count > 0 ? list[0] : null;
                var pd = itemProps?.Find(id, true);
                if (pd == null || row == null)
                {
                    itemProps = PropertyDescriptorCollection.Empty;
                    return AsList(null);
                }
                list = AsList(pd.GetValue(row));
                itemProps = list is ITypedList ? ((ITypedList)list).GetItemProperties(null) : ItemProperties(list);
            }
            return list;
        }

        /// <summary>
        /// The value of a member for the current rows: taken from the deepest enclosing row whose
        /// member path is a prefix of it; a binding to another source reads that source's first row.
        /// </summary>
        public object GetValue(object dataSource, string dataMember)
        {
            var ids = Split(dataMember);
            if (ids.Length == 0)
                return null;

            for (var ctx = this; ctx != null; ctx = ctx.Parent)
            {
                if ((dataSource == null || ReferenceEquals(ctx.DataSource, dataSource)) && ctx.DataMember.Length < ids.Length
                    && ctx.DataMember.SequenceEqual(ids.Take(ctx.DataMember.Length)))
                    return ReadValue(ctx.Current, ctx.Properties, ids.Skip(ctx.DataMember.Length).ToArray());
            }

            if (dataSource == null)
                return null;
            var rows = AsList(dataSource);
            return ReadValue(rows.Count > 0 ? rows[0] : null, ItemProperties(rows), ids);
        }

        private static object ReadValue(object row, PropertyDescriptorCollection props, string[] ids)
        {
            var list = ids.Length > 1 ? Navigate(row, props, ids.Take(ids.Length - 1), out props) : null;
            if (list != null)
                row = list.Count > 0 ? list[0] : null;
            var pd = props?.Find(ids.Last(), true);
            return pd == null || row == null ? null : pd.GetValue(row);
        }
    }

    /// <summary>Builds the printed rows of a report from its bands and the rows of their data.</summary>
    internal static class DocumentBuilder
    {
        public static ReportDocument Build(XtraReport report)
        {
            var document = new ReportDocument();
            AddReport(document, report, null);
            return document;
        }

        private static bool IsRepeated(Band band)
        {
            return band is DetailBand || band is DetailReportBand;
        }

        private static void AddReport(ReportDocument document, XtraReportBase report, DataContext parent)
        {
            var source = report.DataSource ?? parent?.DataSource;
            var context = DataContext.Create(parent, source, report.DataMember);
            var bands = report.Bands.Cast<Band>().ToList();

            context.Current = context.Rows.Count > 0 ? context.Rows[0] : null;
            // Every band that is not a detail, detail report or bottom margin prints here once,
            // ahead of all detail rows. So report and group footers come out before the data, and
            // page headers appear only once, whereas DevExpress prints footers after the rows they
            // close and page bands on each page.
            foreach (var band in bands.Where(b => !IsRepeated(b) && !(b is BottomMarginBand)))
                AddBand(document, band, context);

            foreach (var row in context.Rows)
            {
                context.Current = row;
                foreach (var band in bands.Where(IsRepeated))
                {
                    if (band is XtraReportBase)
                        AddReport(document, (XtraReportBase)band, context);
                    else
                        AddBand(document, band, context);
                }
            }

            // The bottom margin band prints once at the very end, against the last row, rather
            // than on every page as in DevExpress.
            context.Current = context.Rows.Count > 0 ? context.Rows[context.Rows.Count - 1] : null;
            foreach (var band in bands.Where(b => b is BottomMarginBand))
                AddBand(document, band, context);
        }

        /// <summary>Each table row prints as one line; the other text controls of a band print together as one line.</summary>
        private static void AddBand(ReportDocument document, Band band, DataContext context)
        {
            var loose = new List<ReportCell>();
            // Only tables, labels and picture boxes produce output; any other control in a band is
            // passed over, while DevExpress prints all of a band's controls.
            foreach (XRControl control in band.Controls.Cast<XRControl>().OrderBy(c => c.LocationF.Y).ThenBy(c => c.LocationF.X))
            {
                if (control is XRTable)
                {
                    foreach (XRControl row in control.Controls)
                    {
                        var cells = row.Controls.Cast<XRControl>().Select(c => GetCell(c, context)).ToArray();
                        if (cells.Length > 0)
                            document.Rows.Add(cells);
                    }
                }
                else if (control is XRLabel)
                    loose.Add(GetCell(control, context));
                else if (control is XRPictureBox)
                {
                    var picture = (XRPictureBox)control;
                    var binding = picture.DataBindings["Image"];
                    var image = binding != null ? context.GetValue(binding.DataSource, binding.DataMember) as System.Drawing.Image : picture.Image;
                    // Pictures are gathered apart from the text and come out after all rows, not
                    // at their place in the band as DevExpress draws them.
                    if (image != null)
                        document.Images.Add(image);
                }
            }
            // Loose labels lose their positions: sorted by top and then by left, they join one
            // printed line, so labels stacked one above another still share a row.
            if (loose.Count > 0)
                document.Rows.Insert(document.Rows.Count, loose.ToArray());
        }

        private static ReportCell GetCell(XRControl control, DataContext context)
        {
            var label = control as XRLabel;
            var binding = control.DataBindings["Text"];
            if (binding != null)
            {
                var value = context.GetValue(binding.DataSource, binding.DataMember);
                var format = !string.IsNullOrEmpty(binding.FormatString) ? binding.FormatString : label?.TextFormatString;
                return new ReportCell(value, Format(value, format));
            }

            var text = control.Text ?? "";
            if (label == null)
                return new ReportCell(text, text);

            // Embedded fields are replaced by their values, from the last to the first.
            var fields = new MailMergeFieldInfosCalculator().CalcMailMergeFieldInfos(text).Cast<MailMergeFieldInfo>().ToList();
            if (fields.Count == 1 && fields[0].StartPosition == 0 && fields[0].EndPosition == text.Length - 1)
            {
                var value = context.GetValue(null, fields[0].TrimedFieldName);
                return new ReportCell(value, Format(value, fields[0].FormatString));
            }
            foreach (var field in Enumerable.Reverse(fields))
            {
                var value = context.GetValue(null, field.TrimedFieldName);
                text = text.Remove(field.StartPosition, field.EndPosition - field.StartPosition + 1)
                    .Insert(field.StartPosition, Format(value, field.FormatString));
            }
            return new ReportCell(text, Format(text, label.TextFormatString));
        }

        private static string Format(object value, string format)
        {
            // Null and DBNull print as empty text; a label's NullValueText, which DevExpress shows
            // in that case, is not read here.
            if (value == null || value is DBNull)
                return "";
            if (!string.IsNullOrEmpty(format))
                return string.Format(CultureInfo.CurrentCulture, format, value);
            return Convert.ToString(value, CultureInfo.CurrentCulture);
        }
    }
}
