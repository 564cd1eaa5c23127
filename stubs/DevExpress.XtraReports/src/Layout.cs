// Stands in for DevExpress' layout serialization (DevExpress.XtraReports.Serialization.XRSerializer
// and the XML layout writer in DevExpress.Utils.Serializing). The layout format is this stand-in's
// own plain XML: the root element names the report type; each band or control is an element named
// after its type (or carrying ControlType="Namespace.Type, Assembly"), with its properties as
// attributes, its data bindings as <Binding PropertyName DataMember FormatString/> and its child
// controls as child elements; report values of derived reports are <Value Name="...">.
//
//   <XtraReportsLayout ControlType="My.Report, MyAssembly" Name="r" ReportUnit="HundredthsOfAnInch">
//     <Value Name="Levels"><Item>Orders</Item></Value>
//     <DetailBand Name="Detail"><XRLabel Name="title"><Binding PropertyName="Text" DataMember="Title"/></XRLabel></DetailBand>
//     <DetailReportBand Name="OrdersBand" DataMember="Orders"><DetailBand Name="OrdersDetail">...</DetailBand></DetailReportBand>
//   </XtraReportsLayout>
using System;
using System.Collections;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml;
using System.Xml.Linq;
using DevExpress.XtraCharts;
using DevExpress.XtraReports.Serialization;
using DevExpress.XtraReports.UI;

namespace DevExpress.XtraReports.Serialization
{
    /// <summary>Named values a derived report keeps in its layout.</summary>
    public class XRSerializer
    {
        private readonly XElement element;

        internal XRSerializer(XElement element)
        {
            this.element = element;
        }

        private XElement Find(string name)
        {
            return element.Elements("Value").FirstOrDefault(e => (string)e.Attribute("Name") == name);
        }

        /// <summary>A list is stored item by item; any other value as its invariant text.</summary>
        public void SerializeValue(string name, object value)
        {
            Find(name)?.Remove();
            var valueElement = new XElement("Value", new XAttribute("Name", name));
            if (value == null)
                valueElement.Add(new XAttribute("Null", true));
            else if (value is IEnumerable && !(value is string))
                foreach (var item in (IEnumerable)value)
                    valueElement.Add(new XElement("Item", Utils.Serializing.LayoutSerializer.ToText(item)));
            else
                valueElement.Value = Utils.Serializing.LayoutSerializer.ToText(value);
            element.AddFirst(valueElement);
        }

        /// <summary>The stored value converted to type, or defaultValue when the layout has none.</summary>
        public object DeserializeValue(string name, Type type, object defaultValue)
        {
            var valueElement = Find(name);
            if (valueElement == null || valueElement.Attribute("Null") != null)
                return defaultValue;

            if (type.IsArray)
            {
                var itemType = type.GetElementType();
                var items = valueElement.Elements("Item").ToArray();
                var array = Array.CreateInstance(itemType, items.Length);
                for (int i = 0; i < items.Length; i++)
                    array.SetValue(Utils.Serializing.LayoutSerializer.FromText(items[i].Value, itemType), i);
                return array;
            }
            return Utils.Serializing.LayoutSerializer.FromText(valueElement.Value, type);
        }
    }
}

namespace DevExpress.Utils.Serializing
{
    /// <summary>Reads and writes the XML layout of a report.</summary>
    public static class LayoutSerializer
    {
        private const string RootName = "XtraReportsLayout";
        private static readonly string UiNamespace = typeof(XRControl).Namespace;

        internal static string ToText(object value)
        {
            if (value == null)
                return "";
            // Points and sizes are written as "x,y" / "width,height".
            if (value is System.Drawing.PointF)
                return string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0},{1}", ((System.Drawing.PointF)value).X, ((System.Drawing.PointF)value).Y);
            if (value is System.Drawing.SizeF)
                return string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0},{1}", ((System.Drawing.SizeF)value).Width, ((System.Drawing.SizeF)value).Height);
            return TypeDescriptor.GetConverter(value.GetType()).ConvertToInvariantString(value);
        }

        internal static object FromText(string text, Type type)
        {
            if (type == typeof(string))
                return text;
            if (type == typeof(System.Drawing.PointF) || type == typeof(System.Drawing.SizeF))
            {
                var parts = text.Split(',').Select(p => float.Parse(p.Trim(), System.Globalization.CultureInfo.InvariantCulture)).ToArray();
                if (parts.Length != 2)
                    throw new FormatException(string.Format("'{0}' is not a pair of numbers.", text));
                return type == typeof(System.Drawing.PointF) ? (object)new System.Drawing.PointF(parts[0], parts[1]) : new System.Drawing.SizeF(parts[0], parts[1]);
            }
            return TypeDescriptor.GetConverter(type).ConvertFromInvariantString(text);
        }

        private static string TypeName(Type type)
        {
            return type.FullName + ", " + type.Assembly.GetName().Name;
        }

        private static Type ResolveType(string name)
        {
            var type = Type.GetType(name, false);
            if (type != null)
                return type;
            var fullName = name.Split(',')[0].Trim();
            return AppDomain.CurrentDomain.GetAssemblies()
                .Select(a => a.GetType(fullName, false))
                .FirstOrDefault(t => t != null);
        }

        public static void Save(XtraReport report, Stream stream)
        {
            var root = WriteControl(report);
            root.Name = RootName;
            report.WriteValues(new XRSerializer(root));
            var settings = new XmlWriterSettings { Indent = true, CloseOutput = false };
            using (var writer = XmlWriter.Create(stream, settings))
                new XDocument(root).Save(writer);
        }

        private static XElement WriteControl(XRControl control)
        {
            var type = control.GetType();
            var element = new XElement(type.Namespace == UiNamespace && type.Assembly == typeof(XRControl).Assembly ? type.Name : "Control");
            if (element.Name == "Control" || control is XtraReport)
                element.Add(new XAttribute("ControlType", TypeName(type)));

            foreach (var name in control.LayoutProperties)
            {
                var property = type.GetProperty(name);
                var value = property?.GetValue(control);
                if (value != null && !(value is string && (string)value == ""))
                    element.Add(new XAttribute(name, ToText(value)));
            }

            foreach (XRBinding binding in control.DataBindings)
                element.Add(new XElement("Binding",
                    new XAttribute("PropertyName", binding.PropertyName),
                    new XAttribute("DataMember", binding.DataMember),
                    new XAttribute("FormatString", binding.FormatString ?? "")));

            var chart = control as XRChart;
            if (chart != null)
                foreach (Series series in chart.Series)
                    element.Add(new XElement("Series",
                        new XAttribute("Name", series.Name ?? ""),
                        new XAttribute("ArgumentDataMember", series.ArgumentDataMember ?? ""),
                        new XAttribute("ValueDataMembers", string.Join(";", series.ValueDataMembers.ToArray()))));

            foreach (XRControl child in control.Controls)
                element.Add(WriteControl(child));

            return element;
        }

        /// <summary>Null when the stream is not an XML layout of a report.</summary>
        public static XtraReport Load(Stream stream)
        {
            XElement root;
            try
            {
                root = XDocument.Load(stream).Root;
            }
            catch (XmlException)
            {
                return null;
            }
            if (root == null || root.Name != RootName)
                return null;

            var typeName = (string)root.Attribute("ControlType");
            var type = typeName != null ? ResolveType(typeName) : typeof(XtraReport);
            if (type == null || !typeof(XtraReport).IsAssignableFrom(type))
                throw new InvalidOperationException(string.Format("The report type '{0}' is not found.", typeName));

            var report = (XtraReport)Activator.CreateInstance(type);
            // The layout replaces the bands a report creates for itself.
            report.Bands.Clear();
            ReadControl(report, root);
            report.ReadValues(new XRSerializer(root));
            return report;
        }

        private static void ReadControl(XRControl control, XElement element)
        {
            var type = control.GetType();
            foreach (var attribute in element.Attributes())
            {
                if (attribute.Name == "ControlType")
                    continue;
                var property = type.GetProperty(attribute.Name.LocalName, BindingFlags.Public | BindingFlags.Instance);
                if (property == null || !property.CanWrite)
                    continue;
                property.SetValue(control, FromText(attribute.Value, property.PropertyType));
            }

            foreach (var child in element.Elements())
            {
                switch (child.Name.LocalName)
                {
                    case "Value":
                        break;
                    case "Binding":
                        control.DataBindings.Add(new XRBinding((string)child.Attribute("PropertyName") ?? "Text", null,
                            (string)child.Attribute("DataMember"), (string)child.Attribute("FormatString")));
                        break;
                    case "Series":
                        var chart = control as XRChart;
                        if (chart != null)
                        {
                            var series = new Series((string)child.Attribute("Name") ?? "");
                            series.ArgumentDataMember = (string)child.Attribute("ArgumentDataMember") ?? "";
                            foreach (var member in ((string)child.Attribute("ValueDataMembers") ?? "").Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
                                series.ValueDataMembers.Add(member);
                            chart.Series.Add(series);
                        }
                        break;
                    default:
                        var childTypeName = (string)child.Attribute("ControlType");
                        var childType = childTypeName != null
                            ? ResolveType(childTypeName)
                            : typeof(XRControl).Assembly.GetType(UiNamespace + "." + child.Name.LocalName, false);
                        if (childType == null || !typeof(XRControl).IsAssignableFrom(childType))
                            throw new InvalidOperationException(string.Format("The control type '{0}' is not found.", childTypeName ?? child.Name.LocalName));
                        var childControl = (XRControl)Activator.CreateInstance(childType);
                        control.Controls.Add(childControl);
                        ReadControl(childControl, child);
                        break;
                }
            }
        }
    }
}
