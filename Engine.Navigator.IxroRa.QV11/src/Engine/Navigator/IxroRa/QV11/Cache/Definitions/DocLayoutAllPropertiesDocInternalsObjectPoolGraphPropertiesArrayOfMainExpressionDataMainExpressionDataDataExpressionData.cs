namespace Engine.Navigator.IxroRa.QV11.Cache.Definitions
{
    using System;
    using System.Xml.Serialization;
    using Garvovex.IxroRa11;

    /// <summary>
    /// Representation of the XML element ExpressionData
    /// The member variables of the type are the XML members of the element.
    /// </summary>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public class DocLayoutAllPropertiesDocInternalsObjectPoolGraphPropertiesArrayOfMainExpressionDataMainExpressionDataDataExpressionData : BaseElement, Garvovex.IxroRa11.IExpressionData {
        /// <summary>
        ///It contains the value of the 'Definition' XML member.
        ///</summary>
        private DocLayoutIValueExpr definitionField;

        /// <summary>
        ///It contains the value of the 'Enable' XML member.
        ///</summary>
        private bool enableField;

        /// <summary>
        ///It contains the value of the 'Show' XML member.
        ///</summary>
        private DocLayoutAllPropertiesDocInternalsObjectPoolGraphPropertiesArrayOfMainExpressionDataMainExpressionDataDataExpressionDataShow showField;

        /// <summary>
        ///It contains the value of the 'Comment' XML member.
        ///</summary>
        private string commentField;



        int Garvovex.IxroRa11.IExpressionData.Accumulate {
            get {
                throw new System.NotImplementedException();
            }
            set {
                throw new System.NotImplementedException();
            }
        }

        int Garvovex.IxroRa11.IExpressionData.AggregationMode {
            get {
                throw new System.NotImplementedException();
            }
            set {
                throw new System.NotImplementedException();
            }
        }

        bool Garvovex.IxroRa11.IExpressionData.BrutalSum {
            get {
                throw new System.NotImplementedException();
            }
            set {
                throw new System.NotImplementedException();
            }
        }

        void Garvovex.IxroRa11.IExpressionData.CopyFrom(Garvovex.IxroRa11.IExpressionData _From) {
            throw new System.NotImplementedException();
        }

        int Garvovex.IxroRa11.IExpressionData.CycleGroup {
            get {
                throw new System.NotImplementedException();
            }
            set {
                throw new System.NotImplementedException();
            }
        }

        object Garvovex.IxroRa11.IExpressionData.Default {
            get {
                throw new System.NotImplementedException();
            }
        }

        Garvovex.IxroRa11.IValueExpr Garvovex.IxroRa11.IExpressionData.Definition {
            get {
                return this.Definition;
            }
        }

        bool Garvovex.IxroRa11.IExpressionData.Hidden_OBSOLETE {
            get {
                throw new System.NotImplementedException();
            }
            set {
                throw new System.NotImplementedException();
            }
        }

        bool Garvovex.IxroRa11.IExpressionData.Present {
            get {
                throw new System.NotImplementedException();
            }
            set {
                throw new System.NotImplementedException();
            }
        }

        bool Garvovex.IxroRa11.IExpressionData.Relative {
            get {
                throw new System.NotImplementedException();
            }
            set {
                throw new System.NotImplementedException();
            }
        }

        Garvovex.IxroRa11.ICondExDef Garvovex.IxroRa11.IExpressionData.Show {
            get {
                return this.Show;
            }
        }

        Garvovex.IxroRa11.ISortCriteria Garvovex.IxroRa11.IExpressionData.SortCriteria {
            get {
                throw new System.NotImplementedException();
            }
        }

        bool Garvovex.IxroRa11.IExpressionData.UsePartialSum {
            get {
                throw new System.NotImplementedException();
            }
            set {
                throw new System.NotImplementedException();
            }
        }

        /// <summary>
        ///It is the getter/setter of the class member. The member contains the value of the 'Definition' XML member.
        ///</summary>
        public DocLayoutIValueExpr Definition
        {
            get
            {
                return this.definitionField;
            }
            set
            {
                this.definitionField = value;
            }
        }

        /// <summary>
        ///It is the getter/setter of the class member. The member contains the value of the 'Enable' XML member.
        ///</summary>
        public bool Enable
        {
            get
            {
                return this.enableField;
            }
            set
            {
                this.enableField = value;
            }
        }

        /// <summary>
        ///It is the getter/setter of the class member. The member contains the value of the 'Show' XML member.
        ///</summary>
        public DocLayoutAllPropertiesDocInternalsObjectPoolGraphPropertiesArrayOfMainExpressionDataMainExpressionDataDataExpressionDataShow Show
        {
            get
            {
                return this.showField;
            }
            set
            {
                this.showField = value;
            }
        }

        /// <summary>
        ///It is the getter/setter of the class member. The member contains the value of the 'Comment' XML member.
        ///</summary>
        public string Comment
        {
            get
            {
                return this.commentField;
            }
            set
            {
                this.commentField = value;
            }
        }
    }
}
