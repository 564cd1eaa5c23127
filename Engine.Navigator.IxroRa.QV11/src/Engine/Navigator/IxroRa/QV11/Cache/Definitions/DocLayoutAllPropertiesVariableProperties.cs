using Garvovex.IxroRa11;

namespace Engine.Navigator.IxroRa.QV11.Cache.Definitions
{
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true)]
    public class DocLayoutAllPropertiesVariableProperties : BaseElement, IVariableProperties, IVariableDescription
    {

        private string nameField;

        /// <remarks/>
        public string Name
        {
            get
            {
                return this.nameField;
            }
            set
            {
                this.nameField = value;
            }
        }

        private DocLayoutNumberPresentation numberPresentationField;

        /// <remarks/>
        public DocLayoutNumberPresentation NumberPresentation
        {
            get
            {
                return this.numberPresentationField;
            }
            set
            {
                this.numberPresentationField = value;
            }
        }

        private bool isReservedField;

        /// <remarks/>
        public bool IsReserved
        {
            get
            {
                return this.isReservedField;
            }
            set
            {
                this.isReservedField = value;
            }
        }

        private bool isConfigField;

        /// <remarks/>
        public bool IsConfig
        {
            get
            {
                return this.isConfigField;
            }
            set
            {
                this.isConfigField = value;
            }
        }

        #region IVariableDescription

        #region Properties

        object IVariableDescription.Default
        {
            get
            {
                throw new System.NotImplementedException();
            }
        }

        bool IVariableDescription.IsConfig
        {
            get
            {
                return this.IsConfig;
            }
            set
            {
                this.IsConfig = value;
            }
        }

        bool IVariableDescription.IsReserved
        {
            get
            {
                return this.IsReserved;
            }
            set
            {
                this.IsReserved = value;
            }
        }

        string IVariableDescription.RawValue
        {
            get
            {
                throw new System.NotImplementedException();
            }
            set
            {
                throw new System.NotImplementedException();
            }
        }

        IAlfaNumString IVariableDescription.ShownValue
        {
            get
            {
                throw new System.NotImplementedException();
            }
        }

        #endregion // Properties

        #endregion // IVariableDescription

        #region IVariableProperties

        #region Properties

        string IVariableProperties.Comment
        {
            get
            {
                throw new System.NotImplementedException();
            }
            set
            {
                throw new System.NotImplementedException();
            }
        }

        short IVariableProperties.ConstraintsFlag
        {
            get
            {
                throw new System.NotImplementedException();
            }
            set
            {
                throw new System.NotImplementedException();
            }
        }

        object IVariableProperties.Default
        {
            get
            {
                throw new System.NotImplementedException();
            }
        }

        bool IVariableProperties.EnableExpressionEditDlg
        {
            get
            {
                throw new System.NotImplementedException();
            }
            set
            {
                throw new System.NotImplementedException();
            }
        }

        IStringExpr IVariableProperties.ErrorMessage
        {
            get
            {
                throw new System.NotImplementedException();
            }
        }

        short IVariableProperties.IconType
        {
            get
            {
                throw new System.NotImplementedException();
            }
            set
            {
                throw new System.NotImplementedException();
            }
        }

        bool IVariableProperties.IncludeInBookmark
        {
            get
            {
                throw new System.NotImplementedException();
            }
            set
            {
                throw new System.NotImplementedException();
            }
        }

        string IVariableProperties.InputConstraint
        {
            get
            {
                throw new System.NotImplementedException();
            }
            set
            {
                throw new System.NotImplementedException();
            }
        }

        short IVariableProperties.MRUCount
        {
            get
            {
                throw new System.NotImplementedException();
            }
            set
            {
                throw new System.NotImplementedException();
            }
        }

        string IVariableProperties.Name
        {
            get
            {
                throw new System.NotImplementedException();
            }
            set
            {
                throw new System.NotImplementedException();
            }
        }

        IFieldAttributes IVariableProperties.NumberPresentation
        {
            get
            {
                return this.NumberPresentation;
            }
        }

        IArrayOfActionItemDef IVariableProperties.OnChangeActionItems
        {
            get
            {
                throw new System.NotImplementedException();
            }
        }

        string IVariableProperties.OnChangeMacro_OBSOLETE
        {
            get
            {
                throw new System.NotImplementedException();
            }
            set
            {
                throw new System.NotImplementedException();
            }
        }

        IArrayOfActionItemDef IVariableProperties.OnInputActionItems
        {
            get
            {
                throw new System.NotImplementedException();
            }
        }

        string IVariableProperties.OnInputMacro_OBSOLETE
        {
            get
            {
                throw new System.NotImplementedException();
            }
            set
            {
                throw new System.NotImplementedException();
            }
        }

        object IVariableProperties.PreDefinedList
        {
            get
            {
                throw new System.NotImplementedException();
            }
            set
            {
                throw new System.NotImplementedException();
            }
        }

        short IVariableProperties.StandardType
        {
            get
            {
                throw new System.NotImplementedException();
            }
            set
            {
                throw new System.NotImplementedException();
            }
        }

        bool IVariableProperties.UseCalendarControl_OBSOLETE
        {
            get
            {
                throw new System.NotImplementedException();
            }
            set
            {
                throw new System.NotImplementedException();
            }
        }

        bool IVariableProperties.UseMRU
        {
            get
            {
                throw new System.NotImplementedException();
            }
            set
            {
                throw new System.NotImplementedException();
            }
        }

        bool IVariableProperties.UseMsgOnError
        {
            get
            {
                throw new System.NotImplementedException();
            }
            set
            {
                throw new System.NotImplementedException();
            }
        }

        bool IVariableProperties.UsePredefListedValues
        {
            get
            {
                throw new System.NotImplementedException();
            }
            set
            {
                throw new System.NotImplementedException();
            }
        }

        bool IVariableProperties.UsePredefNumberSeries
        {
            get
            {
                throw new System.NotImplementedException();
            }
            set
            {
                throw new System.NotImplementedException();
            }
        }

        bool IVariableProperties.UseScroll
        {
            get
            {
                throw new System.NotImplementedException();
            }
            set
            {
                throw new System.NotImplementedException();
            }
        }

        bool IVariableProperties.UseSoundOnError
        {
            get
            {
                throw new System.NotImplementedException();
            }
            set
            {
                throw new System.NotImplementedException();
            }
        }

        double IVariableProperties.dFrom
        {
            get
            {
                throw new System.NotImplementedException();
            }
            set
            {
                throw new System.NotImplementedException();
            }
        }

        double IVariableProperties.dStep
        {
            get
            {
                throw new System.NotImplementedException();
            }
            set
            {
                throw new System.NotImplementedException();
            }
        }

        double IVariableProperties.dTo
        {
            get
            {
                throw new System.NotImplementedException();
            }
            set
            {
                throw new System.NotImplementedException();
            }
        }

        #endregion // Properties

        #region Methods

        void IVariableProperties.CopyFrom(IVariableProperties _From)
        {
            throw new System.NotImplementedException();
        }

        #endregion // Methods

        #endregion // IVariableProperties
    }
}
