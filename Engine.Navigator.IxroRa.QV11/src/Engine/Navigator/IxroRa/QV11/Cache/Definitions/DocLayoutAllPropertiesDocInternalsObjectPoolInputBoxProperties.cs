namespace Engine.Navigator.IxroRa.QV11.Cache.Definitions
{
    using System.Xml.Serialization;
    using Garvovex.IxroRa11;
    using System;

    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true)]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public class DocLayoutAllPropertiesDocInternalsObjectPoolInputBoxProperties : DocLayoutSheetObjectPropertiesEx, Garvovex.IxroRa11.IInputBoxProperties
    {
        private DocLayoutAllPropertiesDocInternalsObjectPoolInputBoxPropertiesLayout layoutField;

        internal override DocLayoutSheetObjectLayout GetLayout()
        {
            return this.Layout;
        }

        void Garvovex.IxroRa11.IInputBoxProperties.CopyFrom(Garvovex.IxroRa11.IInputBoxProperties _From)
        {
            throw new System.NotSupportedException();
        }

        object Garvovex.IxroRa11.IInputBoxProperties.Default
        {
            get { throw new System.NotSupportedException(); }
        }

        Garvovex.IxroRa11.IInputBoxLayout Garvovex.IxroRa11.IInputBoxProperties.Layout
        {
            get { throw new System.NotSupportedException(); }
        }

        Garvovex.IxroRa11.IArrayOfActionItemDef Garvovex.IxroRa11.IInputBoxProperties.OnSelectActionItems
        {
            get { throw new System.NotSupportedException(); }
        }

        Garvovex.IxroRa11.IPrinterOptions Garvovex.IxroRa11.IInputBoxProperties.PrintSettings
        {
            get { throw new System.NotSupportedException(); }
        }

        public DocLayoutAllPropertiesDocInternalsObjectPoolInputBoxPropertiesLayout Layout {
            get {
                return this.layoutField;
            }
            set {
                this.layoutField = value;
            }
        }
    }
}
