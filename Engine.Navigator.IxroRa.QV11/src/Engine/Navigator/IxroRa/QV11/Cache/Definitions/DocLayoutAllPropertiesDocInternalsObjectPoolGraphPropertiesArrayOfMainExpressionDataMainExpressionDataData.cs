namespace Engine.Navigator.IxroRa.QV11.Cache.Definitions
{
    using System;
    using System.Xml.Serialization;
    using Garvovex.IxroRa11;

    /// <summary>
    /// Representation of the XML element Data
    /// The member variables of the type are the XML members of the element.
    /// </summary>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public class DocLayoutAllPropertiesDocInternalsObjectPoolGraphPropertiesArrayOfMainExpressionDataMainExpressionDataData : BaseElement, Garvovex.IxroRa11.IExpressionDataEx {
        /// <summary>
        ///It contains the value of the 'ExpressionData' XML member.
        ///</summary>
        private DocLayoutAllPropertiesDocInternalsObjectPoolGraphPropertiesArrayOfMainExpressionDataMainExpressionDataDataExpressionData expressionDataField;

        /// <summary>
        ///It contains the value of the 'ExpressionVisual' XML member.
        ///</summary>
        private DocLayoutAllPropertiesDocInternalsObjectPoolGraphPropertiesArrayOfMainExpressionDataMainExpressionDataDataExpressionVisual expressionVisualField;

        /// <summary>
        ///It contains the value of the 'EnableCondition' XML member.
        ///</summary>
        private DocLayoutAllPropertiesDocInternalsObjectPoolGraphPropertiesArrayOfMainExpressionDataMainExpressionDataDataEnableCondition enableConditionField;



        Garvovex.IxroRa11.IAttributeExpressions Garvovex.IxroRa11.IExpressionDataEx.AttributeExpressions {
            get {
                throw new System.NotImplementedException();
            }
        }

        Garvovex.IxroRa11.IAxisDef Garvovex.IxroRa11.IExpressionDataEx.AxisData {
            get {
                throw new System.NotImplementedException();
            }
        }

        void Garvovex.IxroRa11.IExpressionDataEx.CopyFrom(Garvovex.IxroRa11.IExpressionDataEx _From) {
            throw new System.NotImplementedException();
        }

        object Garvovex.IxroRa11.IExpressionDataEx.Default {
            get {
                throw new System.NotImplementedException();
            }
        }

        Garvovex.IxroRa11.ICondExDef Garvovex.IxroRa11.IExpressionDataEx.EnableCondition {
            get {
                return this.EnableCondition;
            }
        }

        Garvovex.IxroRa11.IExpressionData Garvovex.IxroRa11.IExpressionDataEx.ExpressionData {
            get {
                return this.ExpressionData;
            }
        }

        Garvovex.IxroRa11.IExpressionVisualDef Garvovex.IxroRa11.IExpressionDataEx.ExpressionVisual {
            get {
                return this.ExpressionVisual;
            }
        }

        /// <summary>
        ///It is the getter/setter of the class member. The member contains the value of the 'ExpressionData' XML member.
        ///</summary>
        public DocLayoutAllPropertiesDocInternalsObjectPoolGraphPropertiesArrayOfMainExpressionDataMainExpressionDataDataExpressionData ExpressionData
        {
            get
            {
                return this.expressionDataField;
            }
            set
            {
                this.expressionDataField = value;
            }
        }

        /// <summary>
        ///It is the getter/setter of the class member. The member contains the value of the 'ExpressionVisual' XML member.
        ///</summary>
        public DocLayoutAllPropertiesDocInternalsObjectPoolGraphPropertiesArrayOfMainExpressionDataMainExpressionDataDataExpressionVisual ExpressionVisual
        {
            get
            {
                return this.expressionVisualField;
            }
            set
            {
                this.expressionVisualField = value;
            }
        }

        /// <summary>
        ///It is the getter/setter of the class member. The member contains the value of the 'EnableCondition' XML member.
        ///</summary>
        public DocLayoutAllPropertiesDocInternalsObjectPoolGraphPropertiesArrayOfMainExpressionDataMainExpressionDataDataEnableCondition EnableCondition
        {
            get
            {
                return this.enableConditionField;
            }
            set
            {
                this.enableConditionField = value;
            }
        }
    }
}
