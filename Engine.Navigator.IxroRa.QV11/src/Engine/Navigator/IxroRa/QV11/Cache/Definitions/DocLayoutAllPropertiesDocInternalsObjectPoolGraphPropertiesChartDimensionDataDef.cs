namespace Engine.Navigator.IxroRa.QV11.Cache.Definitions
{
    using System.Xml.Serialization;
    using System;

    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true)]
    public class DocLayoutAllPropertiesDocInternalsObjectPoolGraphPropertiesChartDimensionDataDef : BaseElement, Garvovex.IxroRa11.IChartDimensionDataDef
    {
        private DocLayoutAllPropertiesDocInternalsObjectPoolGraphPropertiesChartDimensionDataDefPseudoDef pseudoDefField;
        private DocLayoutAllPropertiesDocInternalsObjectPoolGraphPropertiesChartDimensionDataDefTitle titleField;
        private bool showLabelField;
        private short labelAdjustField;
        private short textAdjustField;
        private short numAdjustField;
        private DocLayoutAllPropertiesDocInternalsObjectPoolGraphPropertiesChartDimensionDataDefShow showField;
        private DocLayoutAllPropertiesDocInternalsObjectPoolGraphPropertiesChartDimensionDataDefEnableCondition enableConditionField;
        private DocLayoutAllPropertiesDocInternalsObjectPoolGraphPropertiesChartDimensionDataDefComment commentField;

        Garvovex.IxroRa11.IAttributeExpressions Garvovex.IxroRa11.IChartDimensionDataDef.AttributeExpressions
        {
            get { throw new System.NotSupportedException(); }
        }

        int Garvovex.IxroRa11.IChartDimensionDataDef.ColWidth
        {
            get { throw new System.NotSupportedException(); }
            set { throw new System.NotSupportedException(); }
        }

        Garvovex.IxroRa11.IStringExpr Garvovex.IxroRa11.IChartDimensionDataDef.Comment
        {
            get
            {
                return Comment;
            }
        }

        void Garvovex.IxroRa11.IChartDimensionDataDef.CopyFrom(Garvovex.IxroRa11.IChartDimensionDataDef _From)
        {
            throw new System.NotSupportedException();
        }

        object Garvovex.IxroRa11.IChartDimensionDataDef.Default
        {
            get { throw new System.NotSupportedException(); }
        }

        short Garvovex.IxroRa11.IChartDimensionDataDef.DefaultSearchMode
        {
            get { throw new System.NotSupportedException(); }
            set { throw new System.NotSupportedException(); }
        }

        Garvovex.IxroRa11.IArrayOfCellVariationDef Garvovex.IxroRa11.IChartDimensionDataDef.DimCellVariations
        {
            get { throw new System.NotSupportedException(); }
        }

        bool Garvovex.IxroRa11.IChartDimensionDataDef.DropdownSelect
        {
            get { throw new System.NotSupportedException(); }
            set { throw new System.NotSupportedException(); }
        }

        Garvovex.IxroRa11.ICondExDef Garvovex.IxroRa11.IChartDimensionDataDef.EnableCondition
        {
            get
            {
                return EnableCondition;
            }
        }

        short Garvovex.IxroRa11.IChartDimensionDataDef.ExcludedValuesMode
        {
            get { throw new System.NotSupportedException(); }
            set { throw new System.NotSupportedException(); }
        }

        bool Garvovex.IxroRa11.IChartDimensionDataDef.Hidden_OBSOLETE
        {
            get { throw new System.NotSupportedException(); }
            set { throw new System.NotSupportedException(); }
        }

        Garvovex.IxroRa11.ICellImageRepresentation Garvovex.IxroRa11.IChartDimensionDataDef.ImageRepresentation
        {
            get { throw new System.NotSupportedException(); }
        }

        short Garvovex.IxroRa11.IChartDimensionDataDef.LabelVerticalAdjust
        {
            get { throw new System.NotSupportedException(); }
            set { throw new System.NotSupportedException(); }
        }

        Garvovex.IxroRa11.IValueExpr Garvovex.IxroRa11.IChartDimensionDataDef.MaxNumShown
        {
            get { throw new System.NotSupportedException(); }
        }

        int Garvovex.IxroRa11.IChartDimensionDataDef.MaxNumberShown_OBSOLETE
        {
            get { throw new System.NotSupportedException(); }
            set { throw new System.NotSupportedException(); }
        }

        int Garvovex.IxroRa11.IChartDimensionDataDef.MaxStringLength
        {
            get { throw new System.NotSupportedException(); }
            set { throw new System.NotSupportedException(); }
        }

        bool Garvovex.IxroRa11.IChartDimensionDataDef.NullSuppression
        {
            get { throw new System.NotSupportedException(); }
            set { throw new System.NotSupportedException(); }
        }

        Garvovex.IxroRa11.IStringExpr Garvovex.IxroRa11.IChartDimensionDataDef.OtherString
        {
            get { throw new System.NotSupportedException(); }
        }

        Garvovex.IxroRa11.IOtherTotalSpecProp Garvovex.IxroRa11.IChartDimensionDataDef.OtherTotalSpec
        {
            get { throw new System.NotSupportedException(); }
        }

        bool Garvovex.IxroRa11.IChartDimensionDataDef.OverrideGroupSort
        {
            get { throw new System.NotSupportedException(); }
            set { throw new System.NotSupportedException(); }
        }

        short Garvovex.IxroRa11.IChartDimensionDataDef.PageBreaks
        {
            get { throw new System.NotSupportedException(); }
            set { throw new System.NotSupportedException(); }
        }

        Garvovex.IxroRa11.IFieldDefEx Garvovex.IxroRa11.IChartDimensionDataDef.PseudoDef
        {
            get
            {
                return PseudoDef;
            }
        }

        int Garvovex.IxroRa11.IChartDimensionDataDef.SelectionStyle
        {
            get { throw new System.NotSupportedException(); }
            set { throw new System.NotSupportedException(); }
        }

        Garvovex.IxroRa11.ICondExDef Garvovex.IxroRa11.IChartDimensionDataDef.Show
        {
            get
            {
                return Show;
            }
        }

        bool Garvovex.IxroRa11.IChartDimensionDataDef.ShowAll
        {
            get { throw new System.NotSupportedException(); }
            set { throw new System.NotSupportedException(); }
        }

        bool Garvovex.IxroRa11.IChartDimensionDataDef.ShowLegend
        {
            get { throw new System.NotSupportedException(); }
            set { throw new System.NotSupportedException(); }
        }

        int Garvovex.IxroRa11.IChartDimensionDataDef.ShowPartialSums
        {
            get { throw new System.NotSupportedException(); }
            set { throw new System.NotSupportedException(); }
        }

        Garvovex.IxroRa11.ISortCriteria Garvovex.IxroRa11.IChartDimensionDataDef.SortCriteria
        {
            get { throw new System.NotSupportedException(); }
        }

        Garvovex.IxroRa11.IDimensionSpacing Garvovex.IxroRa11.IChartDimensionDataDef.Spacing
        {
            get { throw new System.NotSupportedException(); }
        }

        Garvovex.IxroRa11.IStringExpr Garvovex.IxroRa11.IChartDimensionDataDef.Title
        {
            get
            {
                return Title;
            }
        }

        Garvovex.IxroRa11.IStringExpr Garvovex.IxroRa11.IChartDimensionDataDef.TotalString
        {
            get { throw new System.NotSupportedException(); }
        }

        short Garvovex.IxroRa11.IChartDimensionDataDef.VerticalAdjust
        {
            get { throw new System.NotSupportedException(); }
            set { throw new System.NotSupportedException(); }
        }

        public DocLayoutAllPropertiesDocInternalsObjectPoolGraphPropertiesChartDimensionDataDefPseudoDef PseudoDef {
            get {
                return this.pseudoDefField;
            }
            set {
                this.pseudoDefField = value;
            }
        }
        
        public DocLayoutAllPropertiesDocInternalsObjectPoolGraphPropertiesChartDimensionDataDefTitle Title {
            get {
                return this.titleField;
            }
            set {
                this.titleField = value;
            }
        }
        
        public bool ShowLabel {
            get {
                return this.showLabelField;
            }
            set {
                this.showLabelField = value;
            }
        }
        
        public short LabelAdjust {
            get {
                return this.labelAdjustField;
            }
            set {
                this.labelAdjustField = value;
            }
        }
        
        public short TextAdjust {
            get {
                return this.textAdjustField;
            }
            set {
                this.textAdjustField = value;
            }
        }
        
        public short NumAdjust {
            get {
                return this.numAdjustField;
            }
            set {
                this.numAdjustField = value;
            }
        }
        
        public DocLayoutAllPropertiesDocInternalsObjectPoolGraphPropertiesChartDimensionDataDefShow Show {
            get {
                return this.showField;
            }
            set {
                this.showField = value;
            }
        }
        
        public DocLayoutAllPropertiesDocInternalsObjectPoolGraphPropertiesChartDimensionDataDefEnableCondition EnableCondition {
            get {
                return this.enableConditionField;
            }
            set {
                this.enableConditionField = value;
            }
        }
        
        public DocLayoutAllPropertiesDocInternalsObjectPoolGraphPropertiesChartDimensionDataDefComment Comment {
            get {
                return this.commentField;
            }
            set {
                this.commentField = value;
            }
        }
    }
}
