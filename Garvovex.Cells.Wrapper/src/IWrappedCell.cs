/*
 * Declares a COM-visible cell that knows its wrapped worksheet, row and column. It exposes Aspose
 * styles, typed value reads, formula and HTML text, and PutValue overloads for writing.
 */
using System;
using System.Runtime.InteropServices;

namespace Garvovex.Cells.Wrapper
{
    [ComVisible(true), InterfaceType(ComInterfaceType.InterfaceIsIUnknown), Guid("E6E1BE34-92AA-4D75-9F5A-4CCF17A0EAEC")]
    public interface IWrappedCell
    {
        IWrappedWorksheet Worksheet { get; }
        int Column { get; }
        int Row { get; }

        Aspose.Cells.Style GetStyle();
        Aspose.Cells.Style GetStyle(bool checkBorders);
        void SetStyle(Aspose.Cells.Style style);
        void SetStyle(Aspose.Cells.Style style, bool explicitFlag);
        void SetStyle(Aspose.Cells.Style style, StyleFlag flag);
        Aspose.Cells.Style GetDisplayStyle();
        DateTime DateTimeValue { get; }
        string DisplayStringValue { get; }
        double DoubleValue { get; }
        float FloatValue { get; }
        string Formula { get; set; }
        string HtmlString { get; set; }
        bool BoolValue { get; }
        string StringValue { get; }
        object Value { get; set; }
        Aspose.Cells.CellValueType Type_ { get; }
        bool IsFormula { get; }
        string Name { get; }

        /// <summary>
        /// PutValue is overloaded per value type. The string forms add the isConverted and setStyle
        /// flags, and the object overload takes any other value.
        /// </summary>
        void PutValue(string stringValue);
        void PutValue(bool boolValue);
        void PutValue(string stringValue, bool isConverted);
        void PutValue(int intValue);
        void PutValue(string stringValue, bool isConverted, bool setStyle);
        void PutValue(double doubleValue);
        void PutValue(DateTime dateTime);
        void PutValue(object objectValue);

        Aspose.Cells.FormatConditionCollection[] GetFormatConditions();
    }
}
