namespace Engine.Navigator.IxroRa.QV11.Cache.Definitions
{
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true)]
    public class DocLayoutAllProperties : BaseElement
    {
        /// <remarks/>
        public string ActiveSheetId { get; set; }

        /// <remarks/>
        public DocLayoutAllPropertiesDocInternals DocInternals { get; set; }

        /// <remarks/>
        public DocLayoutAllPropertiesDocProperties DocProperties { get; set; }

        [System.Xml.Serialization.XmlArrayItemAttribute("FieldProperties", IsNullable = false)]
        /// <remarks/>
        public DocLayoutAllPropertiesFieldProperties[] FieldProperties { get; set; }

        [System.Xml.Serialization.XmlArrayItemAttribute("GroupProperties", IsNullable = false)]
        /// <remarks/>
        public DocLayoutAllPropertiesGroupProperties[] GroupProperties { get; set; }

        [System.Xml.Serialization.XmlArrayItemAttribute("LayoutProperties", IsNullable = false)]
        /// <remarks/>
        public DocLayoutAllPropertiesLayoutProperties[] LayoutProperties { get; set; }

        [System.Xml.Serialization.XmlArrayItemAttribute("VariableProperties", IsNullable = false)]
        /// <remarks/>
        public DocLayoutAllPropertiesVariableProperties[] VariableProperties { get; set; }
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true)]
    public class DocLayoutAllPropertiesDocInternals : BaseElement
    {
        /// <remarks/>
        public DocLayoutAllPropertiesDocInternalsObjectPool ObjectPool { get; set; }

        [System.Xml.Serialization.XmlArrayItemAttribute("Bookmark", IsNullable = false)]
        /// <remarks/>
        public DocLayoutAllPropertiesDocInternalsBookmark[] Bookmarks { get; set; }

        [System.Xml.Serialization.XmlArrayItemAttribute("Report", IsNullable = false)]
        /// <remarks/>
        public DocLayoutAllPropertiesDocInternalsReport[] Reports { get; set; }
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true)]
    public class DocLayoutAllPropertiesDocInternalsBookmark : BaseElement
    {
        /// <remarks/>
        public string Name { get; set; }
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true)]
    public class DocLayoutJaldaRexReserved 
    {
        [System.Xml.Serialization.XmlArrayItemAttribute("EvaluatedExpression", IsNullable = false)]
        /// <remarks/>
        public DocLayoutJaldaRexReservedEvaluatedExpression[] EvaluatedExpressions { get; set; }
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true)]
    public class DocLayoutJaldaRexReservedEvaluatedExpression 
    {
        /// <remarks/>
        public string Expression { get; set; }

        /// <remarks/>
        public string Result { get; set; }
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true)]
    public class DocLayoutSheetObjectPropertiesExPrintSettings : BaseElement
    {
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true)]
    public class FrameParentDefRect : BaseElement
    {
        /// <remarks/>
        public int Left { get; set; }

        /// <remarks/>
        public int Top { get; set; }

        /// <remarks/>
        public int Width { get; set; }

        /// <remarks/>
        public int Height { get; set; }
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true)]
    public class DocLayoutAllPropertiesDocInternalsObjectPoolCurrentSelectionPropertiesLayout : DocLayoutSheetObjectLayout
    {
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true)]
    public class DocLayoutAllPropertiesDocInternalsObjectPoolInputBoxPropertiesLayout : DocLayoutSheetObjectLayout
    {
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true)]
    public class DocLayoutAllPropertiesDocInternalsObjectPoolTextObjectPropertiesLayout : DocLayoutSheetObjectLayout
    {
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true)]
    public class DocLayoutAllPropertiesDocInternalsObjectPoolListBoxPropertiesLayout : DocLayoutSheetObjectLayout
    {
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true)]
    public class DocLayoutAllPropertiesDocInternalsObjectPoolMultiBoxPropertiesLayout : DocLayoutSheetObjectLayout
    {
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true)]
    public class DocLayoutAllPropertiesDocInternalsObjectPoolStatisticsBoxPropertiesLayout : DocLayoutSheetObjectLayout
    {
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true)]
    public class DocLayoutAllPropertiesDocInternalsObjectPoolSliderPropertiesLayout : DocLayoutSheetObjectLayout
    {
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true)]
    public class DocLayoutAllPropertiesDocInternalsObjectPoolLineArrowPropertiesLayout : DocLayoutSheetObjectLayout
    {
    }

}
