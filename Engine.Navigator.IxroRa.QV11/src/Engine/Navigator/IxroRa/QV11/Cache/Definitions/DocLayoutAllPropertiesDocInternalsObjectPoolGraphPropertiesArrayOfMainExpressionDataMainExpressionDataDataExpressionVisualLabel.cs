namespace Engine.Navigator.IxroRa.QV11.Cache.Definitions
{
    using System;
    using System.Xml.Serialization;
    using Garvovex.IxroRa11;

    /// <summary>
    /// Representation of the XML element Label
    /// The member variables of the type are the XML members of the element.
    /// </summary>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public class DocLayoutAllPropertiesDocInternalsObjectPoolGraphPropertiesArrayOfMainExpressionDataMainExpressionDataDataExpressionVisualLabel : BaseElement, Garvovex.IxroRa11.IStringExpr {
        /// <summary>
        ///It contains the value of the 'v' XML member.
        ///</summary>
        private string vField;



        void Garvovex.IxroRa11.IStringExpr.CopyFrom(Garvovex.IxroRa11.IStringExpr _From) {
            throw new System.NotImplementedException();
        }

        object Garvovex.IxroRa11.IStringExpr.Default {
            get {
                throw new System.NotImplementedException();
            }
        }

        string Garvovex.IxroRa11.IStringExpr.v {
            get {
                return this.v;
            }
            set {
                throw new System.NotImplementedException();
            }
        }

        /// <summary>
        ///It is the getter/setter of the class member. The member contains the value of the 'v' XML member.
        ///</summary>
        public string v
        {
            get
            {
                return this.vField;
            }
            set
            {
                this.vField = value;
            }
        }
    }
}
