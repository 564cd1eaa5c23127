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
    public class DocLayoutAllPropertiesDocInternalsObjectPoolGraphPropertiesChartDimensionDataDefShow : BaseElement, Garvovex.IxroRa11.ICondExDef
    {
        private string typeField;

        private string expressionField;

        void Garvovex.IxroRa11.ICondExDef.CopyFrom(Garvovex.IxroRa11.ICondExDef _From)
        {
            throw new System.NotSupportedException();
        }

        object Garvovex.IxroRa11.ICondExDef.Default
        {
            get { throw new System.NotSupportedException(); }
        }

        short Garvovex.IxroRa11.ICondExDef.Type
        {
            get
            {
                return (short)System.Enum.Parse(typeof(CondExDefTypeEnum), this.Type);
            }
            set
            {
                throw new System.NotSupportedException();
            }
        }

        public string Type {
            get {
                return this.typeField;
            }
            set {
                this.typeField = value;
            }
        }

        public string Expression {
            get {
                return this.expressionField;
            }
            set {
                this.expressionField = value;
            }
        }
    }
}
