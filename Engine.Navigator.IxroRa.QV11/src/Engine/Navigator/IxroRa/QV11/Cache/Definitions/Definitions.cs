using Garvovex.IxroRa11;
using Garvovex.Reporting.Engine.Messages;
using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Xml.Serialization;

namespace Engine.Navigator.IxroRa.QV11.Cache.Definitions
{
    /// <remarks/>
    [GeneratedCodeAttribute("xsd", "4.6.1055.0")]
    [SerializableAttribute()]
    [DebuggerStepThroughAttribute()]
    [DesignerCategoryAttribute("code")]
    [XmlTypeAttribute(AnonymousType = true)]
    [XmlRootAttribute(Namespace = "", IsNullable = false)]
    public class DocLayout : BaseElement
    {

        private DocLayoutAllProperties allPropertiesField;

        private DocLayoutJaldaRexReserved jaldaRexReservedField;

        /// <remarks/>
        public DocLayoutAllProperties AllProperties
        {
            get
            {
                return this.allPropertiesField;
            }
            set
            {
                this.allPropertiesField = value;
            }
        }

        /// <remarks/>
        public DocLayoutJaldaRexReserved JaldaRexReserved
        {
            get
            {
                return this.jaldaRexReservedField;
            }
            set
            {
                this.jaldaRexReservedField = value;
            }
        }
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true)]
    public class DocLayoutAllPropertiesDocInternalsObjectPool
    {

        private DocLayoutAllPropertiesDocInternalsObjectPoolGraphProperties[] graphPropertiesField;

        private DocLayoutAllPropertiesDocInternalsObjectPoolTableBoxProperties[] tableBoxPropertiesField;

        private DocLayoutAllPropertiesDocInternalsObjectPoolListBoxProperties[] listBoxPropertiesField;

        private DocLayoutAllPropertiesDocInternalsObjectPoolStatisticsBoxProperties[] statisticsBoxPropertiesField;

        private DocLayoutAllPropertiesDocInternalsObjectPoolMultiBoxProperties[] multiBoxPropertiesField;

        private DocLayoutAllPropertiesDocInternalsObjectPoolButtonProperties[] buttonPropertiesField;

        private DocLayoutAllPropertiesDocInternalsObjectPoolTextObjectProperties[] textObjectPropertiesField;

        private DocLayoutAllPropertiesDocInternalsObjectPoolCurrentSelectionProperties[] currentSelectionPropertiesField;

        private DocLayoutAllPropertiesDocInternalsObjectPoolInputBoxProperties[] inputBoxPropertiesField;

        private DocLayoutAllPropertiesDocInternalsObjectPoolLineArrowProperties[] lineArrowPropertiesField;

        private DocLayoutAllPropertiesDocInternalsObjectPoolSliderProperties[] sliderPropertiesField;

        private DocLayoutAllPropertiesDocInternalsObjectPoolContainerProperties[] containerPropertiesField;

        /// <remarks/>
        [System.Xml.Serialization.XmlArrayItemAttribute("GraphProperties", IsNullable = false)]
        public DocLayoutAllPropertiesDocInternalsObjectPoolGraphProperties[] GraphProperties
        {
            get
            {
                return this.graphPropertiesField;
            }
            set
            {
                this.graphPropertiesField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlArrayItemAttribute("TableBoxProperties", IsNullable = false)]
        public DocLayoutAllPropertiesDocInternalsObjectPoolTableBoxProperties[] TableBoxProperties
        {
            get
            {
                return this.tableBoxPropertiesField;
            }
            set
            {
                this.tableBoxPropertiesField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlArrayItemAttribute("ListBoxProperties", IsNullable = false)]
        public DocLayoutAllPropertiesDocInternalsObjectPoolListBoxProperties[] ListBoxProperties
        {
            get
            {
                return this.listBoxPropertiesField;
            }
            set
            {
                this.listBoxPropertiesField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlArrayItemAttribute("StatisticsBoxProperties", IsNullable = false)]
        public DocLayoutAllPropertiesDocInternalsObjectPoolStatisticsBoxProperties[] StatisticsBoxProperties
        {
            get
            {
                return this.statisticsBoxPropertiesField;
            }
            set
            {
                this.statisticsBoxPropertiesField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlArrayItemAttribute("MultiBoxProperties", IsNullable = false)]
        public DocLayoutAllPropertiesDocInternalsObjectPoolMultiBoxProperties[] MultiBoxProperties
        {
            get
            {
                return this.multiBoxPropertiesField;
            }
            set
            {
                this.multiBoxPropertiesField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlArrayItemAttribute("ButtonProperties", IsNullable = false)]
        public DocLayoutAllPropertiesDocInternalsObjectPoolButtonProperties[] ButtonProperties
        {
            get
            {
                return this.buttonPropertiesField;
            }
            set
            {
                this.buttonPropertiesField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlArrayItemAttribute("TextObjectProperties", IsNullable = false)]
        public DocLayoutAllPropertiesDocInternalsObjectPoolTextObjectProperties[] TextObjectProperties
        {
            get
            {
                return this.textObjectPropertiesField;
            }
            set
            {
                this.textObjectPropertiesField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlArrayItemAttribute("CurrentSelectionProperties", IsNullable = false)]
        public DocLayoutAllPropertiesDocInternalsObjectPoolCurrentSelectionProperties[] CurrentSelectionProperties
        {
            get
            {
                return this.currentSelectionPropertiesField;
            }
            set
            {
                this.currentSelectionPropertiesField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlArrayItemAttribute("InputBoxProperties", IsNullable = false)]
        public DocLayoutAllPropertiesDocInternalsObjectPoolInputBoxProperties[] InputBoxProperties
        {
            get
            {
                return this.inputBoxPropertiesField;
            }
            set
            {
                this.inputBoxPropertiesField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlArrayItemAttribute("LineArrowProperties", IsNullable = false)]
        public DocLayoutAllPropertiesDocInternalsObjectPoolLineArrowProperties[] LineArrowProperties
        {
            get
            {
                return this.lineArrowPropertiesField;
            }
            set
            {
                this.lineArrowPropertiesField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlArrayItemAttribute("SliderProperties", IsNullable = false)]
        public DocLayoutAllPropertiesDocInternalsObjectPoolSliderProperties[] SliderProperties
        {
            get
            {
                return this.sliderPropertiesField;
            }
            set
            {
                this.sliderPropertiesField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlArrayItemAttribute("ContainerProperties", IsNullable = false)]
        public DocLayoutAllPropertiesDocInternalsObjectPoolContainerProperties[] ContainerProperties
        {
            get
            {
                return this.containerPropertiesField;
            }
            set
            {
                this.containerPropertiesField = value;
            }
        }

        internal IEnumerable<DocLayoutSheetObjectProperties> AllSheetObjectProperties
        {
            get
            {
                return
                    typeof(DocLayoutAllPropertiesDocInternalsObjectPool).GetProperties()
                    .Where(p => p.PropertyType.IsArray && typeof(DocLayoutSheetObjectProperties).IsAssignableFrom(p.PropertyType.GetElementType()))
                    .Select(p => (object[])p.GetValue(this, null))
                    .Where(a => a != null)
                    .SelectMany(a => a)
                    .Where(p => p != null)
                    .OfType<DocLayoutSheetObjectProperties>();
            }
        }
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true)]
    public class DocLayoutAllPropertiesDocInternalsObjectPoolButtonProperties : DocLayoutSheetObjectPropertiesExWithoutLayout, IButtonProperties
    {

        IArrayOfActionItemDef IButtonProperties.ActionItems
        {
            get
            {
                throw new NotImplementedException();
            }
        }

        bool IButtonProperties.Append_OBSOLETE
        {
            get
            {
                throw new NotImplementedException();
            }

            set
            {
                throw new NotImplementedException();
            }
        }

        IStringExpr IButtonProperties.Application_OBSOLETE
        {
            get
            {
                throw new NotImplementedException();
            }
        }

        short IButtonProperties.BkgAlpha
        {
            get
            {
                throw new NotImplementedException();
            }

            set
            {
                throw new NotImplementedException();
            }
        }

        IColorAreaDef IButtonProperties.BkgColor
        {
            get
            {
                throw new NotImplementedException();
            }
        }

        IImagePresentation IButtonProperties.BkgImageSettings
        {
            get
            {
                throw new NotImplementedException();
            }
        }

        short IButtonProperties.BtnStyle
        {
            get
            {
                throw new NotImplementedException();
            }

            set
            {
                throw new NotImplementedException();
            }
        }

        void IButtonProperties.CopyFrom(IButtonProperties _From)
        {
            throw new NotImplementedException();
        }

        object IButtonProperties.Default
        {
            get
            {
                throw new NotImplementedException();
            }
        }

        IValueExpr IButtonProperties.EnableCondition
        {
            get
            {
                throw new NotImplementedException();
            }
        }

        IArrayOfStringExpr IButtonProperties.ErrorMessageOverrides
        {
            get
            {
                throw new NotImplementedException();
            }
        }

        short IButtonProperties.ExportNumberFormat_OBSOLETE
        {
            get
            {
                throw new NotImplementedException();
            }

            set
            {
                throw new NotImplementedException();
            }
        }

        bool IButtonProperties.ExportType_OBSOLETE
        {
            get
            {
                throw new NotImplementedException();
            }

            set
            {
                throw new NotImplementedException();
            }
        }

        IArrayOfButtolanvaLixField IButtonProperties.FieldList_OBSOLETE
        {
            get
            {
                throw new NotImplementedException();
            }
        }

        IStringExpr IButtonProperties.FileName_OBSOLETE
        {
            get
            {
                throw new NotImplementedException();
            }
        }

        IFrame IButtonProperties.Frame
        {
            get
            {
                throw new NotImplementedException();
            }
        }

        bool IButtonProperties.KillOnExit_OBSOLETE
        {
            get
            {
                throw new NotImplementedException();
            }

            set
            {
                throw new NotImplementedException();
            }
        }

        bool IButtonProperties.Labels_OBSOLETE
        {
            get
            {
                throw new NotImplementedException();
            }

            set
            {
                throw new NotImplementedException();
            }
        }

        string IButtonProperties.Macro_OBSOLETE
        {
            get
            {
                throw new NotImplementedException();
            }

            set
            {
                throw new NotImplementedException();
            }
        }

        ICalculationLimits IButtonProperties.Memory_OBSOLETE
        {
            get
            {
                throw new NotImplementedException();
            }
        }

        IStringExpr IButtonProperties.Parameters_OBSOLETE
        {
            get
            {
                throw new NotImplementedException();
            }
        }

        IPrinterOptions IButtonProperties.PrintSettings
        {
            get
            {
                throw new NotImplementedException();
            }
        }

        string IButtonProperties.Separator_OBSOLETE
        {
            get
            {
                throw new NotImplementedException();
            }

            set
            {
                throw new NotImplementedException();
            }
        }

        IFieldDefEx IButtonProperties.ShortcutField_OBSOLETE
        {
            get
            {
                throw new NotImplementedException();
            }
        }

        short IButtonProperties.ShortcutFunction
        {
            get
            {
                throw new NotImplementedException();
            }

            set
            {
                throw new NotImplementedException();
            }
        }

        bool IButtonProperties.SuppressMissing_OBSOLETE
        {
            get
            {
                throw new NotImplementedException();
            }

            set
            {
                throw new NotImplementedException();
            }
        }

        IStringExpr IButtonProperties.Text
        {
            get
            {
                throw new NotImplementedException();
            }
        }

        short IButtonProperties.TextAdjustHorizontal
        {
            get
            {
                throw new NotImplementedException();
            }

            set
            {
                throw new NotImplementedException();
            }
        }

        short IButtonProperties.TextAdjustVertical
        {
            get
            {
                throw new NotImplementedException();
            }

            set
            {
                throw new NotImplementedException();
            }
        }

        IColorAreaDef IButtonProperties.TextColor
        {
            get
            {
                throw new NotImplementedException();
            }
        }

        short IButtonProperties.Type_OBSOLETE
        {
            get
            {
                throw new NotImplementedException();
            }

            set
            {
                throw new NotImplementedException();
            }
        }

        bool IButtonProperties.UserSized
        {
            get
            {
                throw new NotImplementedException();
            }

            set
            {
                throw new NotImplementedException();
            }
        }

        bool IButtonProperties.UsesText
        {
            get
            {
                throw new NotImplementedException();
            }

            set
            {
                throw new NotImplementedException();
            }
        }

        IStringExpr IButtonProperties.WorkDir_OBSOLETE
        {
            get
            {
                throw new NotImplementedException();
            }
        }
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public class FrameParentDef : BaseElement, IFrameParentDef
    {

        private string objectIdField;

        private FrameParentDefRect rectField;

        void IFrameParentDef.CopyFrom(IFrameParentDef _From)
        {
            throw new NotImplementedException();
        }

        object IFrameParentDef.Default
        {
            get
            {
                throw new NotImplementedException();
            }
        }

        IRect IFrameParentDef.MinimizedRect
        {
            get
            {
                throw new NotImplementedException();
            }
        }

        short IFrameParentDef.ShowMode
        {
            get
            {
                throw new NotImplementedException();
            }

            set
            {
                throw new NotImplementedException();
            }
        }

        short IFrameParentDef.ZedLevel
        {
            get
            {
                throw new NotImplementedException();
            }

            set
            {
                throw new NotImplementedException();
            }
        }

        string IFrameParentDef.ObjectId { get => ObjectId; set => throw new NotImplementedException(); }

        IRect IFrameParentDef.Rect
        {
            get
            {
                throw new NotImplementedException();
            }
        }

        /// <remarks/>
        public string ObjectId
        {
            get
            {
                return this.objectIdField;
            }
            set
            {
                this.objectIdField = value;
            }
        }

        /// <remarks/>
        public FrameParentDefRect Rect
        {
            get
            {
                return this.rectField;
            }
            set
            {
                this.rectField = value;
            }
        }
    }
}
