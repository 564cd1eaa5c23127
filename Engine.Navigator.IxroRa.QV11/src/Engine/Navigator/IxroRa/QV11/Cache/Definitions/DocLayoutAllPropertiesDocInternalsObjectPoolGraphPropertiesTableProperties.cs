namespace Engine.Navigator.IxroRa.QV11.Cache.Definitions
{
    using System.Xml.Serialization;
    using Garvovex.IxroRa11;
    using System;

    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true)]
    public class DocLayoutAllPropertiesDocInternalsObjectPoolGraphPropertiesTableProperties : BaseElement, Garvovex.IxroRa11.ITableProperties
    {
        private bool suppressHeaderField;

        bool Garvovex.IxroRa11.ITableProperties.AllowMenuSort
        {
            get { throw new System.NotSupportedException(); }
            set { throw new System.NotSupportedException(); }
        }

        bool Garvovex.IxroRa11.ITableProperties.AllowPivoting
        {
            get { throw new System.NotSupportedException(); }
            set { throw new System.NotSupportedException(); }
        }

        bool Garvovex.IxroRa11.ITableProperties.BorderAboveSpacing
        {
            get { throw new System.NotSupportedException(); }
            set { throw new System.NotSupportedException(); }
        }

        short Garvovex.IxroRa11.ITableProperties.CellBackgroundAlpha
        {
            get { throw new System.NotSupportedException(); }
            set { throw new System.NotSupportedException(); }
        }

        short Garvovex.IxroRa11.ITableProperties.CellBorderAlpha
        {
            get { throw new System.NotSupportedException(); }
            set { throw new System.NotSupportedException(); }
        }

        object Garvovex.IxroRa11.ITableProperties.ColWidths
        {
            get { throw new System.NotSupportedException(); }
            set { throw new System.NotSupportedException(); }
        }

        void Garvovex.IxroRa11.ITableProperties.CopyFrom(Garvovex.IxroRa11.ITableProperties _From)
        {
            throw new System.NotSupportedException();
        }

        object Garvovex.IxroRa11.ITableProperties.Default
        {
            get { throw new System.NotSupportedException(); }
        }

        Garvovex.IxroRa11.ICellVariationDef Garvovex.IxroRa11.ITableProperties.DefaultDimCellVariation
        {
            get { throw new System.NotSupportedException(); }
        }

        Garvovex.IxroRa11.IArrayOfCellVariationDef Garvovex.IxroRa11.ITableProperties.DefaultExprCellVariations
        {
            get { throw new System.NotSupportedException(); }
        }

        short Garvovex.IxroRa11.ITableProperties.DimensionVtBorderMode
        {
            get { throw new System.NotSupportedException(); }
            set { throw new System.NotSupportedException(); }
        }

        object Garvovex.IxroRa11.ITableProperties.DisplayOrder
        {
            get { return null; }
            set { throw new System.NotSupportedException(); }
        }

        short Garvovex.IxroRa11.ITableProperties.ExpressionVtBorderMode
        {
            get { throw new System.NotSupportedException(); }
            set { throw new System.NotSupportedException(); }
        }

        short Garvovex.IxroRa11.ITableProperties.HeaderMultiLine
        {
            get { throw new System.NotSupportedException(); }
            set { throw new System.NotSupportedException(); }
        }

        bool Garvovex.IxroRa11.ITableProperties.Horizontal
        {
            get { throw new System.NotSupportedException(); }
            set { throw new System.NotSupportedException(); }
        }

        int Garvovex.IxroRa11.ITableProperties.HorizontalDimWidth
        {
            get { throw new System.NotSupportedException(); }
            set { throw new System.NotSupportedException(); }
        }

        int Garvovex.IxroRa11.ITableProperties.HorizontalExpWidth
        {
            get { throw new System.NotSupportedException(); }
            set { throw new System.NotSupportedException(); }
        }

        bool Garvovex.IxroRa11.ITableProperties.IndentMode
        {
            get { throw new System.NotSupportedException(); }
            set { throw new System.NotSupportedException(); }
        }

        object Garvovex.IxroRa11.ITableProperties.InterFieldSortOrder
        {
            get { throw new System.NotSupportedException(); }
            set { throw new System.NotSupportedException(); }
        }

        Garvovex.IxroRa11.ICellVariationDef Garvovex.IxroRa11.ITableProperties.LabelCellVariation
        {
            get { throw new System.NotSupportedException(); }
        }

        Garvovex.IxroRa11.IValueExpr Garvovex.IxroRa11.ITableProperties.MaxNumShown
        {
            get { throw new System.NotSupportedException(); }
        }

        int Garvovex.IxroRa11.ITableProperties.MaxNumberShown_LEGACY
        {
            get { throw new System.NotSupportedException(); }
            set { throw new System.NotSupportedException(); }
        }

        string Garvovex.IxroRa11.ITableProperties.MissingSymbol
        {
            get { throw new System.NotSupportedException(); }
            set { throw new System.NotSupportedException(); }
        }

        short Garvovex.IxroRa11.ITableProperties.MultiLine
        {
            get { throw new System.NotSupportedException(); }
            set { throw new System.NotSupportedException(); }
        }

        string Garvovex.IxroRa11.ITableProperties.NullSymbol
        {
            get { throw new System.NotSupportedException(); }
            set { throw new System.NotSupportedException(); }
        }

        short Garvovex.IxroRa11.ITableProperties.NumberOfLeftDimensions
        {
            get { throw new System.NotSupportedException(); }
            set { throw new System.NotSupportedException(); }
        }

        bool Garvovex.IxroRa11.ITableProperties.PivotAlwaysFullyExpanded
        {
            get { throw new System.NotSupportedException(); }
            set { throw new System.NotSupportedException(); }
        }

        short Garvovex.IxroRa11.ITableProperties.PivotTableTotalPosition
        {
            get { throw new System.NotSupportedException(); }
            set { throw new System.NotSupportedException(); }
        }

        bool Garvovex.IxroRa11.ITableProperties.PopulateMissingPivotCells
        {
            get { throw new System.NotSupportedException(); }
            set { throw new System.NotSupportedException(); }
        }

        Garvovex.IxroRa11.ICellVariationDef Garvovex.IxroRa11.ITableProperties.PseudoDimCellVariation
        {
            get { throw new System.NotSupportedException(); }
        }

        bool Garvovex.IxroRa11.ITableProperties.ShowSelectIndicators
        {
            get { throw new System.NotSupportedException(); }
            set { throw new System.NotSupportedException(); }
        }

        bool Garvovex.IxroRa11.ITableProperties.ShowSortIndicators
        {
            get { throw new System.NotSupportedException(); }
            set { throw new System.NotSupportedException(); }
        }

        bool Garvovex.IxroRa11.ITableProperties.StraightShowOthers
        {
            get { throw new System.NotSupportedException(); }
            set { throw new System.NotSupportedException(); }
        }

        object Garvovex.IxroRa11.ITableProperties.Striping
        {
            get { throw new System.NotSupportedException(); }
            set { throw new System.NotSupportedException(); }
        }

        short Garvovex.IxroRa11.ITableProperties.StyleNumber
        {
            get { throw new System.NotSupportedException(); }
            set { throw new System.NotSupportedException(); }
        }

        bool Garvovex.IxroRa11.ITableProperties.SuppressPivotExpandIconsOnPrint
        {
            get { throw new System.NotSupportedException(); }
            set { throw new System.NotSupportedException(); }
        }

        int Garvovex.IxroRa11.ITableProperties.TableTotalPosition
        {
            get { throw new System.NotSupportedException(); }
            set { throw new System.NotSupportedException(); }
        }

        bool Garvovex.IxroRa11.ITableProperties.UseOnlyFirstDimLabel
        {
            get { throw new System.NotSupportedException(); }
            set { throw new System.NotSupportedException(); }
        }

        bool Garvovex.IxroRa11.ITableProperties.UseTotalLabelForStraight
        {
            get { throw new System.NotSupportedException(); }
            set { throw new System.NotSupportedException(); }
        }

        bool Garvovex.IxroRa11.ITableProperties.VerticalLabels
        {
            get { throw new System.NotSupportedException(); }
            set { throw new System.NotSupportedException(); }
        }

        bool Garvovex.IxroRa11.ITableProperties.ImageSkipEmptyRows
        {
            get { throw new System.NotSupportedException(); }
            set { throw new System.NotSupportedException(); }
        }

        bool Garvovex.IxroRa11.ITableProperties.WebSkipEmptyRows
        {
            get { throw new System.NotSupportedException(); }
            set { throw new System.NotSupportedException(); }
        }

        bool Garvovex.IxroRa11.ITableProperties.XlsSkipEmptyRows
        {
            get { throw new System.NotSupportedException(); }
            set { throw new System.NotSupportedException(); }
        }

        public bool SuppressHeader {
            get {
                return this.suppressHeaderField;
            }
            set {
                this.suppressHeaderField = value;
            }
        }
    }
}
