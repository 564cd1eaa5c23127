using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.Xml.Serialization;
using Garvovex.IxroRa11;
using IxroRa11 = Garvovex.IxroRa11;

// ReSharper disable InconsistentNaming

namespace Engine.Navigator.IxroRa.QV11.Cache.Definitions
{
    [Serializable]
    [GeneratedCode("xsd", "4.6.1055.0")]
    [XmlType(AnonymousType = true)]
    [DebuggerStepThrough]
    [DesignerCategory("code")]
    public class DocLayoutAllPropertiesDocInternalsReport : BaseElement, IxroRa11.IReport
    {
        string IxroRa11.IReport.Comment {
            get => throw new NotImplementedException();
            set => throw new NotImplementedException();
        }

        void IxroRa11.IReport.CopyFrom(IxroRa11.IReport _From) {
            throw new NotImplementedException();
        }

        object IxroRa11.IReport.Default => throw new NotImplementedException();

        IxroRa11.IStringExpr IxroRa11.IReport.DynamicName => throw new NotImplementedException();

        IxroRa11.IReportInitialSelection IxroRa11.IReport.InitialSelection => throw new NotImplementedException();

        int IxroRa11.IReport.LastPaperHeightMM {
            get => throw new NotImplementedException();
            set => throw new NotImplementedException();
        }

        int IxroRa11.IReport.LastPaperWidthMM {
            get => throw new NotImplementedException();
            set => throw new NotImplementedException();
        }

        IxroRa11.IArrayOfReportPage IxroRa11.IReport.Pages => throw new NotImplementedException();

        IxroRa11.IPrinterOptions IxroRa11.IReport.PrintOptions => throw new NotImplementedException();

        IxroRa11.ICondDef IxroRa11.IReport.Show => throw new NotImplementedException();

        short IxroRa11.IReport.Type {
            get => throw new NotImplementedException();
            set => throw new NotImplementedException();
        }

        string IxroRa11.IReport.User {
            get => throw new NotImplementedException();
            set => throw new NotImplementedException();
        }

        double IxroRa11.IReport.UtcModifyTime {
            get => throw new NotImplementedException();
            set => throw new NotImplementedException();
        }

        IxroRa11.IReportBanding IxroRa11.IReport.Banding => throw new NotImplementedException();

        public string Id { get; set; }

        public string Name { get; set; }
    }

    internal class DocLayoutAllPropertiesDocInternalsReportIArrayOfReport : CacheArrayOf<DocLayoutAllPropertiesDocInternalsReport, IxroRa11.IReport>, IxroRa11.IArrayOfReport
    {
    }

    [Serializable]
    [GeneratedCode("xsd", "4.6.1055.0")]
    [XmlType(AnonymousType = true)]
    [DebuggerStepThrough]
    [DesignerCategory("code")]
    public class DocLayoutAllPropertiesDocInternalsObjectPoolTextObjectProperties : DocLayoutSheetObjectPropertiesEx, IxroRa11.ITextObjectProperties
    {
        internal override DocLayoutSheetObjectLayout GetLayout()
        {
            return this.Layout;
        }

        void IxroRa11.ITextObjectProperties.CopyFrom(IxroRa11.ITextObjectProperties _From)
        {
            throw new NotImplementedException();
        }

        object IxroRa11.ITextObjectProperties.Default => throw new NotImplementedException();

        IxroRa11.ITextObjectLayout IxroRa11.ITextObjectProperties.Layout => throw new NotImplementedException();

        IxroRa11.IPrinterOptions IxroRa11.ITextObjectProperties.PrintSettings => throw new NotImplementedException();

        bool IxroRa11.ITextObjectProperties.UserSized {
            get => throw new NotImplementedException();
            set => throw new NotImplementedException();
        }

        public DocLayoutAllPropertiesDocInternalsObjectPoolTextObjectPropertiesLayout Layout { get; set; }
    }

    [Serializable]
    [GeneratedCode("xsd", "4.6.1055.0")]
    [XmlType(AnonymousType = true)]
    [DebuggerStepThrough]
    [DesignerCategory("code")]
    public class DocLayoutAllPropertiesDocInternalsObjectPoolTableBoxPropertiesLayout : DocLayoutSheetObjectLayout, IxroRa11.ITableBoxLayout
    {
        bool IxroRa11.ITableBoxLayout.AllowDragNDrop
        {
            get => throw new NotImplementedException();
            set => throw new NotImplementedException();
        }

        [XmlArrayItem("LTableColLayout", IsNullable = false)]
        public DocLayoutAllPropertiesDocInternalsObjectPoolTableBoxPropertiesLayoutLTableColLayout[] ColLayouts { get; set; }
        void IxroRa11.ITableBoxLayout.CopyFrom(IxroRa11.ITableBoxLayout _From)
        {
            throw new NotImplementedException();
        }

        object IxroRa11.ITableBoxLayout.Default => throw new NotImplementedException();

        IxroRa11.IFrame IxroRa11.ITableBoxLayout.Frame => throw new NotImplementedException();

        short IxroRa11.ITableBoxLayout.HeaderMultiLine
        {
            get => throw new NotImplementedException();
            set => throw new NotImplementedException();
        }

        short IxroRa11.ITableBoxLayout.MultiLine
        {
            get => throw new NotImplementedException();
            set => throw new NotImplementedException();
        }

        bool IxroRa11.ITableBoxLayout.ReadOnly
        {
            get => throw new NotImplementedException();
            set => throw new NotImplementedException();
        }

        bool IxroRa11.ITableBoxLayout.ShowSelectIndicators
        {
            get => throw new NotImplementedException();
            set => throw new NotImplementedException();
        }

        bool IxroRa11.ITableBoxLayout.ShowSortIndicators
        {
            get => throw new NotImplementedException();
            set => throw new NotImplementedException();
        }

        object IxroRa11.ITableBoxLayout.Striping
        {
            get => throw new NotImplementedException();
            set => throw new NotImplementedException();
        }

        bool IxroRa11.ITableBoxLayout.VerticalLabels
        {
            get => throw new NotImplementedException();
            set => throw new NotImplementedException();
        }

        
        IxroRa11.IArrayOfLTableColLayout IxroRa11.ITableBoxLayout.ColLayouts {
            get => new DocLayoutAllPropertiesDocInternalsObjectPoolTableBoxPropertiesLayoutLTableColLayoutIArrayOfLTableColLayout
                   {
                       Elements = ColLayouts
                   };
        }

        public bool SuppressHeader { get; set; }
    }

    [Serializable]
    [GeneratedCode("xsd", "4.6.1055.0")]
    [XmlType(AnonymousType = true)]
    [DebuggerStepThrough]
    [DesignerCategory("code")]
    public class DocLayoutAllPropertiesDocInternalsObjectPoolTableBoxPropertiesLayoutLTableColLayout : BaseElement, IxroRa11.ILTableColLayout
    {
        int IxroRa11.ILTableColLayout.ColWidth
        {
            get => throw new NotImplementedException();
            set => throw new NotImplementedException();
        }
        void IxroRa11.ILTableColLayout.CopyFrom(IxroRa11.ILTableColLayout _From)
        {
            throw new NotImplementedException();
        }

        object IxroRa11.ILTableColLayout.Default => throw new NotImplementedException();

        short IxroRa11.ILTableColLayout.DefaultSearchMode
        {
            get => throw new NotImplementedException();
            set => throw new NotImplementedException();
        }

        IxroRa11.IArrayOfCellVariationDef IxroRa11.ILTableColLayout.DimCellVariations => throw new NotImplementedException();

        bool IxroRa11.ILTableColLayout.DropdownSelect
        {
            get => throw new NotImplementedException();
            set => throw new NotImplementedException();
        }

        short IxroRa11.ILTableColLayout.ExcludedValuesMode
        {
            get => throw new NotImplementedException();
            set => throw new NotImplementedException();
        }

        IxroRa11.IFieldDefEx ILTableColLayout.Field => Field;

        IxroRa11.ICellImageRepresentation IxroRa11.ILTableColLayout.ImageRepresentation => throw new NotImplementedException();

        IxroRa11.IStringExpr ILTableColLayout.Label => Label;

        short IxroRa11.ILTableColLayout.LabelVerticalAdjust
        {
            get => throw new NotImplementedException();
            set => throw new NotImplementedException();
        }

        bool IxroRa11.ILTableColLayout.NullSuppression
        {
            get => throw new NotImplementedException();
            set => throw new NotImplementedException();
        }

        IxroRa11.IFieldAttributes IxroRa11.ILTableColLayout.NumberPresentation => throw new NotImplementedException();

        short IxroRa11.ILTableColLayout.Presentation
        {
            get => throw new NotImplementedException();
            set => throw new NotImplementedException();
        }

        int IxroRa11.ILTableColLayout.SelectionStyle
        {
            get => throw new NotImplementedException();
            set => throw new NotImplementedException();
        }

        IxroRa11.ISortCriteria IxroRa11.ILTableColLayout.SortCriteria => throw new NotImplementedException();

        public DocLayoutIStringExpr Label { get; set; }

        public DocLayoutAllPropertiesDocInternalsObjectPoolTableBoxPropertiesLayoutLTableColLayoutField Field { get; set; }

        public short TextAdjust { get; set; }

        public short NumAdjust { get; set; }

        public short LabelAdjust { get; set; }
    }

    internal class DocLayoutAllPropertiesDocInternalsObjectPoolTableBoxPropertiesLayoutLTableColLayoutIArrayOfLTableColLayout : CacheArrayOf<DocLayoutAllPropertiesDocInternalsObjectPoolTableBoxPropertiesLayoutLTableColLayout, IxroRa11.ILTableColLayout>, IxroRa11.IArrayOfLTableColLayout
    {
        public void CopyFrom(IxroRa11.IArrayOfLTableColLayout _From)
        {
            throw new NotImplementedException();
        }
    }

    [Serializable]
    [GeneratedCode("xsd", "4.6.1055.0")]
    [XmlType(AnonymousType = true)]
    [DebuggerStepThrough]
    [DesignerCategory("code")]
    public class DocLayoutAllPropertiesDocInternalsObjectPoolTableBoxPropertiesLayoutLTableColLayoutField : BaseElement, IxroRa11.IFieldDefEx
    {
        public string Name { get; set; }
        public string Type { get; set; }

        void IxroRa11.IFieldDefEx.CopyFrom(IxroRa11.IFieldDefEx _From)
        {
            throw new NotImplementedException();
        }

        object IxroRa11.IFieldDefEx.Default => throw new NotImplementedException();

        short IFieldDefEx.Type {
            get => (short)Enum.Parse(typeof(FieldDefExTypeEnum), Type);
            set => throw new NotImplementedException();
        }
    }

    [Serializable]
    [GeneratedCode("xsd", "4.6.1055.0")]
    [XmlType(AnonymousType = true)]
    [DebuggerStepThrough]
    [DesignerCategory("code")]
    public class DocLayoutAllPropertiesDocInternalsObjectPoolTableBoxProperties : DocLayoutSheetObjectPropertiesEx, IxroRa11.ITableBoxProperties
    {
        internal override DocLayoutSheetObjectLayout GetLayout()
        {
            return this.Layout;
        }

        short IxroRa11.ITableBoxProperties.CellBackgroundAlpha
        {
            get => throw new NotImplementedException();
            set => throw new NotImplementedException();
        }

        short IxroRa11.ITableBoxProperties.CellBorderAlpha
        {
            get => throw new NotImplementedException();
            set => throw new NotImplementedException();
        }

        void IxroRa11.ITableBoxProperties.CopyFrom(IxroRa11.ITableBoxProperties _From)
        {
            throw new NotImplementedException();
        }

        object IxroRa11.ITableBoxProperties.Default => throw new NotImplementedException();

        IxroRa11.IArrayOfStringExpr IxroRa11.ITableBoxProperties.ErrorMessageOverrides => throw new NotImplementedException();

        IxroRa11.IValueExpr IxroRa11.ITableBoxProperties.EvaluationCondition => throw new NotImplementedException();

        object IxroRa11.ITableBoxProperties.InterFieldSortOrder
        {
            get => throw new NotImplementedException();
            set => throw new NotImplementedException();
        }

        IxroRa11.ICellVariationDef IxroRa11.ITableBoxProperties.LabelCellVariation => throw new NotImplementedException();

        IxroRa11.ITableBoxLayout ITableBoxProperties.Layout => Layout;

        IxroRa11.ICalculationLimits IxroRa11.ITableBoxProperties.Memory => throw new NotImplementedException();

        IxroRa11.IArrayOfActionItemDef IxroRa11.ITableBoxProperties.OnSelectActionItems => throw new NotImplementedException();

        IxroRa11.IPrinterOptions IxroRa11.ITableBoxProperties.PrintSettings => throw new NotImplementedException();

        int IxroRa11.ITableBoxProperties.StyleNumber
        {
            get => throw new NotImplementedException();
            set => throw new NotImplementedException();
        }

        public DocLayoutAllPropertiesDocInternalsObjectPoolTableBoxPropertiesLayout Layout { get; set; }
    }

    [Serializable]
    [GeneratedCode("xsd", "4.6.1055.0")]
    [XmlType(AnonymousType = true)]
    [DebuggerStepThrough]
    [DesignerCategory("code")]
    public class DocLayoutAllPropertiesDocInternalsObjectPoolListBoxProperties : DocLayoutSheetObjectPropertiesEx, IxroRa11.IListBoxProperties
    {
        internal override DocLayoutSheetObjectLayout GetLayout()
        {
            return this.Layout;
        }

        IxroRa11.IFieldDefEx IxroRa11.IListBoxProperties.Def => throw new NotImplementedException();

        object IxroRa11.IListBoxProperties.Default => throw new NotImplementedException();

        IxroRa11.IArrayOfMainExpressionData IxroRa11.IListBoxProperties.Expressions => throw new NotImplementedException();

        IxroRa11.IListBoxLayout IxroRa11.IListBoxProperties.Layout => throw new NotImplementedException();

        string IxroRa11.IListBoxProperties.MissingSymbol
        {
            get => throw new NotImplementedException();
            set => throw new NotImplementedException();
        }


        IxroRa11.IMoreSearchSettings IxroRa11.IListBoxProperties.MoreSearchSettings => throw new NotImplementedException();

        string IxroRa11.IListBoxProperties.NullSymbol
        {
            get => throw new NotImplementedException();
            set => throw new NotImplementedException();
        }

        IxroRa11.IFieldAttributes IxroRa11.IListBoxProperties.NumberPresentation => throw new NotImplementedException();

        IxroRa11.IArrayOfActionItemDef IxroRa11.IListBoxProperties.OnSelectActionItems => throw new NotImplementedException();

        IxroRa11.IPrinterOptions IxroRa11.IListBoxProperties.PrintSettings => throw new NotImplementedException();

        IxroRa11.ISortCriteria IxroRa11.IListBoxProperties.SortCriteria => throw new NotImplementedException();

        bool IxroRa11.IListBoxProperties.SuppressAutoSortByState
        {
            get => throw new NotImplementedException();
            set => throw new NotImplementedException();
        }

        IxroRa11.IStringExpr IxroRa11.IListBoxProperties.Title => throw new NotImplementedException();

        void IxroRa11.IListBoxProperties.CopyFrom(IxroRa11.IListBoxProperties _From)
        {
            throw new NotImplementedException();
        }

        public DocLayoutAllPropertiesDocInternalsObjectPoolListBoxPropertiesLayout Layout { get; set; }
    }

    [Serializable]
    [GeneratedCode("xsd", "4.6.1055.0")]
    [XmlType(AnonymousType = true)]
    [DebuggerStepThrough]
    [DesignerCategory("code")]
    public class DocLayoutAllPropertiesDocInternalsObjectPoolMultiBoxProperties : DocLayoutSheetObjectPropertiesEx, IxroRa11.IMultiBoxProperties
    {
        void IxroRa11.IMultiBoxProperties.CopyFrom(IxroRa11.IMultiBoxProperties _From)
        {
            throw new NotImplementedException();
        }

        object IxroRa11.IMultiBoxProperties.Default => throw new NotImplementedException();

        IxroRa11.IMultiBoxLayout IxroRa11.IMultiBoxProperties.Layout => throw new NotImplementedException();

        IxroRa11.IArrayOfMultiBoxMemberAttributes IxroRa11.IMultiBoxProperties.MemberAttributes => throw new NotImplementedException();

        internal override DocLayoutSheetObjectLayout GetLayout()
        {
            return this.Layout;
        }

        bool IxroRa11.IMultiBoxProperties.MultiColumn_OBSOLETE
        {
            get => throw new NotImplementedException();
            set => throw new NotImplementedException();
        }

        short IxroRa11.IMultiBoxProperties.NumAdjust
        {
            get => throw new NotImplementedException();
            set => throw new NotImplementedException();
        }

        IxroRa11.IArrayOfActionItemDef IxroRa11.IMultiBoxProperties.OnSelectActionItems => throw new NotImplementedException();

        short IxroRa11.IMultiBoxProperties.PreferredTextSearchMode
        {
            get => throw new NotImplementedException();
            set => throw new NotImplementedException();
        }

        IxroRa11.IPrinterOptions IxroRa11.IMultiBoxProperties.PrintSettings => throw new NotImplementedException();

        bool IxroRa11.IMultiBoxProperties.SortByApplicability
        {
            get => throw new NotImplementedException();
            set => throw new NotImplementedException();
        }

        short IxroRa11.IMultiBoxProperties.TextAdjust
        {
            get => throw new NotImplementedException();
            set => throw new NotImplementedException();
        }

        public DocLayoutAllPropertiesDocInternalsObjectPoolMultiBoxPropertiesLayout Layout { get; set; }
    }

    [Serializable]
    [GeneratedCode("xsd", "4.6.1055.0")]
    [XmlType(AnonymousType = true)]
    [DebuggerStepThrough]
    [DesignerCategory("code")]
    public class DocLayoutAllPropertiesDocInternalsObjectPoolStatisticsBoxProperties : DocLayoutSheetObjectPropertiesEx, IxroRa11.IStatisticsBoxProperties
    {
        void IxroRa11.IStatisticsBoxProperties.CopyFrom(IxroRa11.IStatisticsBoxProperties _From)
        {
            throw new NotImplementedException();
        }

        object IxroRa11.IStatisticsBoxProperties.Default => throw new NotImplementedException();

        IxroRa11.IFieldDefEx IxroRa11.IStatisticsBoxProperties.FieldDef => throw new NotImplementedException();

        internal override DocLayoutSheetObjectLayout GetLayout()
        {
            return this.Layout;
        }

        object IxroRa11.IStatisticsBoxProperties.Labels
        {
            get => throw new NotImplementedException();
            set => throw new NotImplementedException();
        }

        IxroRa11.IStatisticsBoxLayout IxroRa11.IStatisticsBoxProperties.Layout => throw new NotImplementedException();

        IxroRa11.IArrayOfActionItemDef IxroRa11.IStatisticsBoxProperties.OnSelectActionItems => throw new NotImplementedException();

        IxroRa11.IPrinterOptions IxroRa11.IStatisticsBoxProperties.PrintSettings => throw new NotImplementedException();

        IxroRa11.IArrayOfStatisticsBoxRow IxroRa11.IStatisticsBoxProperties.Rows => throw new NotImplementedException();

        bool IxroRa11.IStatisticsBoxProperties.ShowBorders
        {
            get => throw new NotImplementedException();
            set => throw new NotImplementedException();
        }

        IxroRa11.IStringExpr IxroRa11.IStatisticsBoxProperties.Title => throw new NotImplementedException();

        public DocLayoutAllPropertiesDocInternalsObjectPoolStatisticsBoxPropertiesLayout Layout { get; set; }
    }

    [Serializable]
    [GeneratedCode("xsd", "4.6.1055.0")]
    [XmlType(AnonymousType = true)]
    [DebuggerStepThrough]
    [DesignerCategory("code")]
    public class DocLayoutAllPropertiesDocInternalsObjectPoolSliderProperties : DocLayoutSheetObjectPropertiesEx, IxroRa11.ISliderProperties
    {
        void IxroRa11.ISliderProperties.CopyFrom(IxroRa11.ISliderProperties _From)
        {
            throw new NotImplementedException();
        }

        object IxroRa11.ISliderProperties.Default => throw new NotImplementedException();

        IxroRa11.ISliderLayout IxroRa11.ISliderProperties.Layout => throw new NotImplementedException();

        internal override DocLayoutSheetObjectLayout GetLayout()
        {
            return this.Layout;
        }

        IxroRa11.IFieldDefEx IxroRa11.ISliderProperties.Name1 => throw new NotImplementedException();

        IxroRa11.IFieldDefEx IxroRa11.ISliderProperties.Name2 => throw new NotImplementedException();

        IxroRa11.IPrinterOptions IxroRa11.ISliderProperties.PrintSettings => throw new NotImplementedException();

        IxroRa11.ISortCriteria IxroRa11.ISliderProperties.SortCriteria => throw new NotImplementedException();

        public DocLayoutAllPropertiesDocInternalsObjectPoolSliderPropertiesLayout Layout { get; set; }
    }

    [Serializable]
    [GeneratedCode("xsd", "4.6.1055.0")]
    [XmlType(AnonymousType = true)]
    [DebuggerStepThrough]
    [DesignerCategory("code")]
    public class DocLayoutAllPropertiesDocInternalsObjectPoolLineArrowProperties : DocLayoutSheetObjectProperties, IxroRa11.ILineArrowProperties
    {
        void IxroRa11.ILineArrowProperties.CopyFrom(IxroRa11.ILineArrowProperties _From)
        {
            throw new NotImplementedException();
        }

        object IxroRa11.ILineArrowProperties.Default => throw new NotImplementedException();

        IxroRa11.ILineArrowLayout IxroRa11.ILineArrowProperties.Layout => throw new NotImplementedException();
        internal override DocLayoutSheetObjectLayout GetLayout()
        {
            return this.Layout;
        }

        public DocLayoutAllPropertiesDocInternalsObjectPoolLineArrowPropertiesLayout Layout { get; set; }
    }
}
