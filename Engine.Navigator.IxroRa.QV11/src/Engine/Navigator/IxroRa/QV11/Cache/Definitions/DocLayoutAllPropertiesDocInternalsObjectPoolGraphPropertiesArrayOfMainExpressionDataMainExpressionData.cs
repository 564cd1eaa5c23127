namespace Engine.Navigator.IxroRa.QV11.Cache.Definitions
{
    using System;
    using System.Xml.Serialization;
    using Garvovex.IxroRa11;

    /// <summary>
    /// Representation of the XML element MainExpressionData
    /// The member variables of the type are the XML members of the element.
    /// </summary>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public class DocLayoutAllPropertiesDocInternalsObjectPoolGraphPropertiesArrayOfMainExpressionDataMainExpressionData : BaseElement, Garvovex.IxroRa11.IMainExpressionData {
        /// <summary>
        ///It contains the value of the 'Data' XML member.
        ///</summary>
        private DocLayoutAllPropertiesDocInternalsObjectPoolGraphPropertiesArrayOfMainExpressionDataMainExpressionDataData dataField;



        void Garvovex.IxroRa11.IMainExpressionData.CopyFrom(Garvovex.IxroRa11.IMainExpressionData _From) {
            throw new System.NotImplementedException();
        }

        Garvovex.IxroRa11.IExpressionDataEx Garvovex.IxroRa11.IMainExpressionData.Data {
            get {
                return this.Data;
            }
        }

        object Garvovex.IxroRa11.IMainExpressionData.Default {
            get {
                throw new System.NotImplementedException();
            }
        }

        Garvovex.IxroRa11.IArrayOfSubExpressionDataLevel1 Garvovex.IxroRa11.IMainExpressionData.SubExpressions {
            get {
                throw new System.NotImplementedException();
            }
        }

        /// <summary>
        ///It is the getter/setter of the class member. The member contains the value of the 'Data' XML member.
        ///</summary>
        public DocLayoutAllPropertiesDocInternalsObjectPoolGraphPropertiesArrayOfMainExpressionDataMainExpressionDataData Data
        {
            get
            {
                return this.dataField;
            }
            set
            {
                this.dataField = value;
            }
        }
    }
}
