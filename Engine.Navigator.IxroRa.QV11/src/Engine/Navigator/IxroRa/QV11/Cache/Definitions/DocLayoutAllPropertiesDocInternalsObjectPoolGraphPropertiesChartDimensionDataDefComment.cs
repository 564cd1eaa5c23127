namespace Engine.Navigator.IxroRa.QV11.Cache.Definitions
{
    using System.Xml.Serialization;
    using System;

    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true)]
    public class DocLayoutAllPropertiesDocInternalsObjectPoolGraphPropertiesChartDimensionDataDefComment : BaseElement, Garvovex.IxroRa11.IStringExpr
    {
        private string vField;

        void Garvovex.IxroRa11.IStringExpr.CopyFrom(Garvovex.IxroRa11.IStringExpr _From)
        {
            throw new System.NotSupportedException();
        }

        object Garvovex.IxroRa11.IStringExpr.Default
        {
            get { throw new System.NotSupportedException(); }
        }

        string Garvovex.IxroRa11.IStringExpr.v {
            get {
                return this.v;
            }
            set {
                throw new System.NotSupportedException();
            }
        }

        public string v {
            get {
                return this.vField;
            }
            set {
                this.vField = value;
            }
        }
    }
}
