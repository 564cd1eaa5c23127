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
    public class DocLayoutAllPropertiesDocInternalsObjectPoolGraphPropertiesChartDimensionDataDefPseudoDef : BaseElement, Garvovex.IxroRa11.IFieldDefEx
    {
        private string nameField;
        private string typeField;

        public string Name {
            get {
                return this.nameField;
            }
            set {
                this.nameField = value;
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

        void Garvovex.IxroRa11.IFieldDefEx.CopyFrom(Garvovex.IxroRa11.IFieldDefEx _From)
        {
            throw new System.NotSupportedException();
        }

        object Garvovex.IxroRa11.IFieldDefEx.Default
        {
            get { throw new System.NotSupportedException(); }
        }

        short Garvovex.IxroRa11.IFieldDefEx.Type
        {
            get
            {
                return (short)System.Enum.Parse(typeof(FieldDefExTypeEnum), this.Type);
            }

            set
            {
                throw new System.NotSupportedException();
            }
        }
    }
}
