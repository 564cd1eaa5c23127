namespace Engine.Navigator.IxroRa.QV11.Cache.Definitions
{
    using System;
    using System.Xml.Serialization;
    using Garvovex.IxroRa11;

    /// <summary>
    /// Representation of the XML element ExpressionVisual
    /// The member variables of the type are the XML members of the element.
    /// </summary>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public class DocLayoutAllPropertiesDocInternalsObjectPoolGraphPropertiesArrayOfMainExpressionDataMainExpressionDataDataExpressionVisual : BaseElement, Garvovex.IxroRa11.IExpressionVisualDef {
        /// <summary>
        ///It contains the value of the 'Label' XML member.
        ///</summary>
        private DocLayoutAllPropertiesDocInternalsObjectPoolGraphPropertiesArrayOfMainExpressionDataMainExpressionDataDataExpressionVisualLabel labelField;

        /// <summary>
        ///It contains the value of the 'LabelAdjust' XML member.
        ///</summary>
        private short labelAdjustField;

        /// <summary>
        ///It contains the value of the 'TextAdjust' XML member.
        ///</summary>
        private short textAdjustField;

        /// <summary>
        ///It contains the value of the 'NumAdjust' XML member.
        ///</summary>
        private short numAdjustField;



        bool Garvovex.IxroRa11.IExpressionVisualDef.BckAsBar {
            get {
                throw new System.NotImplementedException();
            }
            set {
                throw new System.NotImplementedException();
            }
        }

        bool Garvovex.IxroRa11.IExpressionVisualDef.BckAsLine {
            get {
                throw new System.NotImplementedException();
            }
            set {
                throw new System.NotImplementedException();
            }
        }

        bool Garvovex.IxroRa11.IExpressionVisualDef.BckAsSymbol {
            get {
                throw new System.NotImplementedException();
            }
            set {
                throw new System.NotImplementedException();
            }
        }

        int Garvovex.IxroRa11.IExpressionVisualDef.BorderWidth {
            get {
                throw new System.NotImplementedException();
            }
            set {
                throw new System.NotImplementedException();
            }
        }

        Garvovex.IxroRa11.IArrayOfCellVariationDef Garvovex.IxroRa11.IExpressionVisualDef.CellVariations {
            get {
                throw new System.NotImplementedException();
            }
        }

        int Garvovex.IxroRa11.IExpressionVisualDef.ColWidth {
            get {
                throw new System.NotImplementedException();
            }
            set {
                throw new System.NotImplementedException();
            }
        }

        Garvovex.IxroRa11.IArrayOfColorAreaDef Garvovex.IxroRa11.IExpressionVisualDef.ColorMap_OBSOLETE {
            get {
                throw new System.NotImplementedException();
            }
        }

        void Garvovex.IxroRa11.IExpressionVisualDef.CopyFrom(Garvovex.IxroRa11.IExpressionVisualDef _From) {
            throw new System.NotImplementedException();
        }

        object Garvovex.IxroRa11.IExpressionVisualDef.Default {
            get {
                throw new System.NotImplementedException();
            }
        }

        Garvovex.IxroRa11.IColorAreaDef Garvovex.IxroRa11.IExpressionVisualDef.EndColor_OBSOLETE {
            get {
                throw new System.NotImplementedException();
            }
        }

        short Garvovex.IxroRa11.IExpressionVisualDef.ExpType {
            get {
                throw new System.NotImplementedException();
            }
            set {
                throw new System.NotImplementedException();
            }
        }

        Garvovex.IxroRa11.IArrayOfExpressionType Garvovex.IxroRa11.IExpressionVisualDef.ExpressionTypes {
            get {
                throw new System.NotImplementedException();
            }
        }

        Garvovex.IxroRa11.IGaugeSettingsDef Garvovex.IxroRa11.IExpressionVisualDef.GaugeSettings {
            get {
                throw new System.NotImplementedException();
            }
        }

        bool Garvovex.IxroRa11.IExpressionVisualDef.HighlightEndPoint_OBSOLETE {
            get {
                throw new System.NotImplementedException();
            }
            set {
                throw new System.NotImplementedException();
            }
        }

        bool Garvovex.IxroRa11.IExpressionVisualDef.HighlightMaxPoint_OBSOLETE {
            get {
                throw new System.NotImplementedException();
            }
            set {
                throw new System.NotImplementedException();
            }
        }

        bool Garvovex.IxroRa11.IExpressionVisualDef.HighlightMinPoint_OBSOLETE {
            get {
                throw new System.NotImplementedException();
            }
            set {
                throw new System.NotImplementedException();
            }
        }

        bool Garvovex.IxroRa11.IExpressionVisualDef.HighlightStartPoint_OBSOLETE {
            get {
                throw new System.NotImplementedException();
            }
            set {
                throw new System.NotImplementedException();
            }
        }

        Garvovex.IxroRa11.ICellImageRepresentation Garvovex.IxroRa11.IExpressionVisualDef.ImageRepresentation {
            get {
                throw new System.NotImplementedException();
            }
        }

        bool Garvovex.IxroRa11.IExpressionVisualDef.Invisible {
            get {
                throw new System.NotImplementedException();
            }
            set {
                throw new System.NotImplementedException();
            }
        }

        Garvovex.IxroRa11.IStringExpr Garvovex.IxroRa11.IExpressionVisualDef.Label {
            get {
                return this.Label;
            }
        }

        short Garvovex.IxroRa11.IExpressionVisualDef.LabelVerticalAdjust {
            get {
                throw new System.NotImplementedException();
            }
            set {
                throw new System.NotImplementedException();
            }
        }

        short Garvovex.IxroRa11.IExpressionVisualDef.LineMode {
            get {
                throw new System.NotImplementedException();
            }
            set {
                throw new System.NotImplementedException();
            }
        }

        Garvovex.IxroRa11.IColorAreaDef Garvovex.IxroRa11.IExpressionVisualDef.MaxColor_OBSOLETE {
            get {
                throw new System.NotImplementedException();
            }
        }

        Garvovex.IxroRa11.IColorAreaDef Garvovex.IxroRa11.IExpressionVisualDef.MinColor_OBSOLETE {
            get {
                throw new System.NotImplementedException();
            }
        }

        Garvovex.IxroRa11.IMiniChartCellSettingsDef Garvovex.IxroRa11.IExpressionVisualDef.MiniChartCellSettings {
            get {
                throw new System.NotImplementedException();
            }
        }

        Garvovex.IxroRa11.IMiniChartSettingsDef_OBSOLETE Garvovex.IxroRa11.IExpressionVisualDef.MiniChartSettings_OBSOLETE {
            get {
                throw new System.NotImplementedException();
            }
        }

        Garvovex.IxroRa11.IFieldAttributes Garvovex.IxroRa11.IExpressionVisualDef.NumberPresentation {
            get {
                throw new System.NotImplementedException();
            }
        }

        bool Garvovex.IxroRa11.IExpressionVisualDef.NumbersOnBars {
            get {
                throw new System.NotImplementedException();
            }
            set {
                throw new System.NotImplementedException();
            }
        }

        bool Garvovex.IxroRa11.IExpressionVisualDef.PrimaryAxis {
            get {
                throw new System.NotImplementedException();
            }
            set {
                throw new System.NotImplementedException();
            }
        }

        bool Garvovex.IxroRa11.IExpressionVisualDef.Searchable {
            get {
                throw new System.NotImplementedException();
            }
            set {
                throw new System.NotImplementedException();
            }
        }

        bool Garvovex.IxroRa11.IExpressionVisualDef.ShowAsBar {
            get {
                throw new System.NotImplementedException();
            }
            set {
                throw new System.NotImplementedException();
            }
        }

        bool Garvovex.IxroRa11.IExpressionVisualDef.ShowAsLine {
            get {
                throw new System.NotImplementedException();
            }
            set {
                throw new System.NotImplementedException();
            }
        }

        bool Garvovex.IxroRa11.IExpressionVisualDef.ShowAsPopup {
            get {
                throw new System.NotImplementedException();
            }
            set {
                throw new System.NotImplementedException();
            }
        }

        bool Garvovex.IxroRa11.IExpressionVisualDef.ShowAsSymbol {
            get {
                throw new System.NotImplementedException();
            }
            set {
                throw new System.NotImplementedException();
            }
        }

        bool Garvovex.IxroRa11.IExpressionVisualDef.ShowAsTextInChart {
            get {
                throw new System.NotImplementedException();
            }
            set {
                throw new System.NotImplementedException();
            }
        }

        bool Garvovex.IxroRa11.IExpressionVisualDef.ShowAsTextOnAxis {
            get {
                throw new System.NotImplementedException();
            }
            set {
                throw new System.NotImplementedException();
            }
        }

        bool Garvovex.IxroRa11.IExpressionVisualDef.ShowAsWhisker_OBSOLETE {
            get {
                throw new System.NotImplementedException();
            }
            set {
                throw new System.NotImplementedException();
            }
        }

        bool Garvovex.IxroRa11.IExpressionVisualDef.ShowExpressionLabel {
            get {
                throw new System.NotImplementedException();
            }
            set {
                throw new System.NotImplementedException();
            }
        }

        bool Garvovex.IxroRa11.IExpressionVisualDef.Smooth_OBSOLETE {
            get {
                throw new System.NotImplementedException();
            }
            set {
                throw new System.NotImplementedException();
            }
        }

        Garvovex.IxroRa11.IColorAreaDef Garvovex.IxroRa11.IExpressionVisualDef.StartColor_OBSOLETE {
            get {
                throw new System.NotImplementedException();
            }
        }

        short Garvovex.IxroRa11.IExpressionVisualDef.SymbolMode {
            get {
                throw new System.NotImplementedException();
            }
            set {
                throw new System.NotImplementedException();
            }
        }

        short Garvovex.IxroRa11.IExpressionVisualDef.VerticalAdjust {
            get {
                throw new System.NotImplementedException();
            }
            set {
                throw new System.NotImplementedException();
            }
        }

        Garvovex.IxroRa11.IVisualCuesDef Garvovex.IxroRa11.IExpressionVisualDef.VisualCues {
            get {
                throw new System.NotImplementedException();
            }
        }

        /// <summary>
        ///It is the getter/setter of the class member. The member contains the value of the 'Label' XML member.
        ///</summary>
        public DocLayoutAllPropertiesDocInternalsObjectPoolGraphPropertiesArrayOfMainExpressionDataMainExpressionDataDataExpressionVisualLabel Label
        {
            get
            {
                return this.labelField;
            }
            set
            {
                this.labelField = value;
            }
        }

        /// <summary>
        ///It is the getter/setter of the class member. The member contains the value of the 'LabelAdjust' XML member.
        ///</summary>
        public short LabelAdjust
        {
            get
            {
                return this.labelAdjustField;
            }
            set
            {
                this.labelAdjustField = value;
            }
        }

        /// <summary>
        ///It is the getter/setter of the class member. The member contains the value of the 'TextAdjust' XML member.
        ///</summary>
        public short TextAdjust
        {
            get
            {
                return this.textAdjustField;
            }
            set
            {
                this.textAdjustField = value;
            }
        }

        /// <summary>
        ///It is the getter/setter of the class member. The member contains the value of the 'NumAdjust' XML member.
        ///</summary>
        public short NumAdjust
        {
            get
            {
                return this.numAdjustField;
            }
            set
            {
                this.numAdjustField = value;
            }
        }
    }
}
