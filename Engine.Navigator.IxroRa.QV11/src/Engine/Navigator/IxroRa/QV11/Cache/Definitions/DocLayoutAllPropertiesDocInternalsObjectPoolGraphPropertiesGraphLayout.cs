namespace Engine.Navigator.IxroRa.QV11.Cache.Definitions
{
    using System.Xml.Serialization;
    using System;

    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true)]
    public class DocLayoutAllPropertiesDocInternalsObjectPoolGraphPropertiesGraphLayout : DocLayoutSheetObjectLayout, Garvovex.IxroRa11.IGraphLayout
    {
        private DocLayoutAllPropertiesDocInternalsObjectPoolGraphPropertiesGraphLayoutWindowTitle windowTitleField;

        private string graphModeField;

        void Garvovex.IxroRa11.IGraphLayout.CopyFrom(Garvovex.IxroRa11.IGraphLayout _From)
        {
            throw new System.NotSupportedException();
        }

        object Garvovex.IxroRa11.IGraphLayout.Default
        {
            get { throw new System.NotSupportedException(); }
        }

        Garvovex.IxroRa11.IArrayOfStringExpr Garvovex.IxroRa11.IGraphLayout.ErrorMessageOverrides
        {
            get { throw new System.NotSupportedException(); }
        }

        Garvovex.IxroRa11.IFastChange Garvovex.IxroRa11.IGraphLayout.FastChange
        {
            get { throw new System.NotSupportedException(); }
        }

        Garvovex.IxroRa11.IFrame Garvovex.IxroRa11.IGraphLayout.Frame
        {
            get { throw new System.NotSupportedException(); }
        }

        short Garvovex.IxroRa11.IGraphLayout.GraphMode
        {
            get
            {
                throw new System.NotSupportedException();
            }
            set
            {
                throw new System.NotSupportedException();
            }
        }

        bool Garvovex.IxroRa11.IGraphLayout.MiniChartLook
        {
            get
            {
                throw new System.NotSupportedException();
            }
            set
            {
                throw new System.NotSupportedException();
            }
        }

        Garvovex.IxroRa11.IStringExpr Garvovex.IxroRa11.IGraphLayout.OtherString_OBSOLETE
        {
            get { throw new System.NotSupportedException(); }
        }

        Garvovex.IxroRa11.IStringExpr Garvovex.IxroRa11.IGraphLayout.TotalString_OBSOLETE
        {
            get { throw new System.NotSupportedException(); }
        }

        Garvovex.IxroRa11.IStringExpr Garvovex.IxroRa11.IGraphLayout.WindowTitle
        {
            get
            {
                return WindowTitle;
            }
        }

        public DocLayoutAllPropertiesDocInternalsObjectPoolGraphPropertiesGraphLayoutWindowTitle WindowTitle {
            get {
                return this.windowTitleField;
            }
            set {
                this.windowTitleField = value;
            }
        }
        
        public string GraphMode {
            get {
                return this.graphModeField;
            }
            set {
                this.graphModeField = value;
            }
        }
    }
}
