namespace Engine.Navigator.IxroRa.QV11.Cache.Definitions
{
    using System;
    using System.Xml.Serialization;
    using Garvovex.IxroRa11;

    /// <summary>
    /// Representation of the XML element Show
    /// The member variables of the type are the XML members of the element.
    /// </summary>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public class DocLayoutAllPropertiesDocInternalsObjectPoolGraphPropertiesArrayOfMainExpressionDataMainExpressionDataDataExpressionDataShow : BaseElement, Garvovex.IxroRa11.ICondExDef {
        /// <summary>
        ///It contains the value of the 'Type' XML member.
        ///</summary>
        private string typeField;

        /// <summary>
        ///It contains the value of the 'Expression' XML member.
        ///</summary>
        private string expressionField;



        void Garvovex.IxroRa11.ICondExDef.CopyFrom(Garvovex.IxroRa11.ICondExDef _From) {
            throw new System.NotImplementedException();
        }

        object Garvovex.IxroRa11.ICondExDef.Default {
            get {
                throw new System.NotImplementedException();
            }
        }

        short Garvovex.IxroRa11.ICondExDef.Type {
            get {
                return ((short) (Enum.Parse(typeof(Garvovex.IxroRa11.CondExDefTypeEnum), this.Type, false)));
            }
            set {
                throw new System.NotImplementedException();
            }
        }

        /// <summary>
        ///It is the getter/setter of the class member. The member contains the value of the 'Type' XML member.
        ///</summary>
        public string Type
        {
            get
            {
                return this.typeField;
            }
            set
            {
                this.typeField = value;
            }
        }

        /// <summary>
        ///It is the getter/setter of the class member. The member contains the value of the 'Expression' XML member.
        ///</summary>
        public string Expression
        {
            get
            {
                return this.expressionField;
            }
            set
            {
                this.expressionField = value;
            }
        }
    }
}
